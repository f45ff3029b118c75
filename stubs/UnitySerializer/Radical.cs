// Stand-in for UnitySerializer's Radical helpers (the plug-in is absent): child look-up and reparenting.
using UnityEngine;

public static class Radical
{
    /// <summary>The first transform named so in the subtree (itself included), inactive ones too; null if none.</summary>
    public static Transform FindChildIncludingDeactivated(Transform t, string name)
    {
        foreach (Transform child in t.GetComponentsInChildren<Transform>(true))
            if (child.name == name)
                return child;
        return null;
    }

    public static void SetParent(GameObject child, GameObject parent)
    {
        child.transform.parent = parent != null ? parent.transform : null;
    }
}
