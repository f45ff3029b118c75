/*
 * Changes a float by a stored amount according to the blend mode.
 */
using System;

[Serializable]
public class LWValueModifier : LWModifier
{
	[UnityEngine.HideInInspector]
	public bool oneShot = false;
	public LWBlendMode blendMode;
	public float value;

	/// <summary>
	/// With ADD 5 or MULTIPLY 1.5, an input of 10 becomes 15; any other mode returns the input
	/// unchanged.
	/// </summary>
	public float Apply(float value) {
		switch(blendMode) {
		case LWBlendMode.ADD:
			value += this.value;
			break;
		case LWBlendMode.MULTIPLY:
			value *= this.value;
			break;
		default:
			break;
		}
		return value;
	}
}
