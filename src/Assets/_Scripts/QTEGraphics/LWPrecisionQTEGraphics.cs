/*
 * Empty graphics hooks for the precision QTE. These base methods never invoke the ended delegate,
 * so subclasses must override them to show anything or call back.
 */
using System;

using UnityEngine;

public class LWPrecisionQTEGraphics : MonoBehaviour {
    public virtual void Initialize() { }
    public virtual void SetScaleAmount(float scaleAmount) { }
    public virtual void SetHealthConsuming(bool healthConsumingQte) { }
    public virtual void HideButton() { }
    public virtual void ShowButton() { }
    public virtual void PlayFailAnimation(System.Action endedDelegate = null) { }
    public virtual void PlaySuccessAnimation(System.Action endedDelegate = null) { }
}
