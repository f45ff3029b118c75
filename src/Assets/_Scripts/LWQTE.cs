using System;
using UnityEngine;

/// <summary>
/// Base class of the QTEs. A QTE sends its result (0..1) to the handler named
/// OutputHandler on the resultTarget object.
/// </summary>
public class LWQTE : MonoBehaviour
{
    /// <summary>
    /// Object that receives the result message.
    /// </summary>
    [HideInInspector]
    public GameObject resultTarget;

    /// <summary>
    /// Name of the method called on resultTarget with the result.
    /// </summary>
    [HideInInspector]
    public string OutputHandler = "OnAttackQTEResult";

    /// <summary>
    /// True if the QTE runs in combat, false if it runs in the book.
    /// </summary>
    protected bool combat;

    /// <summary>
    /// Sends the success percentage to the result target and logs it.
    /// </summary>
    protected void SendResult(float successPercentage)
    {
        if (LWApplication.GetInstance().Settings.GetBool("Common/Debug/QTE/AutoWin", false))
        {
            successPercentage = 1.0f;
        }

        resultTarget.SendMessage(OutputHandler, successPercentage, SendMessageOptions.DontRequireReceiver);

        LogFlurryEvent(successPercentage.ToString());
    }

    protected virtual void LogFlurryEvent(string success)
    {
    }
}
