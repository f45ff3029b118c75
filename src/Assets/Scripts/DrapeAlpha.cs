/*
 * Pushes color into the shared material's _InkColor every frame, affecting every renderer that
 * shares it.
 */
using UnityEngine;

public class DrapeAlpha : MonoBehaviour
{
    public Color color;
    private Material drapeMaterial;

    void Awake()
    {
        drapeMaterial = renderer.sharedMaterial;
    }

    void Update()
    {
        drapeMaterial.SetColor("_InkColor", color);
    }
}
