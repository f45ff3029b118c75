/*
 * Modifier that adds one serializable animation curve to LWModifier.
 */
using System;

using UnityEngine;

[Serializable]
public class LWCurveModifier : LWModifier
{
    public AnimationCurve curve;
}
