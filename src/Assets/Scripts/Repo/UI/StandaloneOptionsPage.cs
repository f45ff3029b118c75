/*
 * A scroll page reporting the Options type; its initialization ignores the input data and output
 * delegate.
 */
using System;
using UnityEngine;


public class StandaloneOptionsPage : ScrollPage
{
    public override ScrollPageType GetPageType() {
        return ScrollPageType.Options;
    }
    public override void InitializePage(object inputData, System.Action<object> outputDelegate) {
    }
}
