using System;
using UnityEngine;

/// <summary>
/// Object set to active or inactive depending on the result of evaluating its script condition.
/// Object needs to be active at lookup time to be found.
/// </summary>
public class ConditionalObject : MonoBehaviour
{
    public string condition;

    void Awake()
    {
        CheckCondition();
    }

    public void CheckCondition()
    {
        gameObject.SetActive(ScriptEvaluator.GetInstance().EvaluateCondition(condition));
    }

    public static void CheckRecursively(GameObject root)
    {
        ConditionalObject[] children = root.GetComponentsInChildren<ConditionalObject>(true);
        foreach (ConditionalObject child in children)
        {
            child.CheckCondition();
        }
    }
}
