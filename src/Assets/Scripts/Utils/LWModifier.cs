/*
 * Serializable holder for one target attribute, savable by Unity serialization.
 */
using System;
using UnityEngine;

[Serializable]
public class LWModifier
{
	public LWTargetAttribute targetAttribute;
}
