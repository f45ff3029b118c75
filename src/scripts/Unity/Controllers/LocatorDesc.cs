using System;
using UnityEngine;

/// <summary>
/// A gfx locator of a fighter (by name) and the placement of the gfx relative to it.
/// </summary>
[Serializable]
public class LocatorDesc
{
    public string name;
    public Vector3 offset;
    public Vector3 rotation;
    public float scale = 1.0f;
}
