using UnityEngine;
using System;

/// <summary>
/// The scroll with no content, shown while nothing else is.
/// </summary>
public class EmptyScrollPage : ScrollPage
{
	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.EmptyScroll;
	}

	public override void InitializePage(object inputData, Action<object> outputDelegate)
	{
	}
}
