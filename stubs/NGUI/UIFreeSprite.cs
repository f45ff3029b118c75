// Stand-in for the project's UIFreeSprite (an NGUI-style sprite drawn by its own renderer; absent): holds its state; nothing is drawn.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class UIFreeSprite : UISprite
{
    /// <summary>Gives the sprite (and its renderer) its own copy of its material, so that changes to it stay its own.</summary>
    public void CloneMaterial()
    {
        if (material == null)
            return;
        material = new Material(material);
        Renderer own = GetComponent<Renderer>();
        if (own != null)
            own.sharedMaterial = material;
    }
}
