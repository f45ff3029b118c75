// Stand-in for NGUI's UIPanel (NGUI is absent): holds its alpha and the project's material property block; nothing is drawn.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
    [SerializeField]
    float mAlpha = 1f;

    MaterialPropertyBlock propertyBlock;

    public float alpha
    {
        get { return mAlpha; }
        set { mAlpha = Mathf.Clamp01(value); }
    }

    /// <summary>NGUI rebuilds its draw calls here; with nothing drawn there is nothing to rebuild.</summary>
    public void Refresh()
    {
    }

    /// <summary>The project's addition to NGUI: the block is applied to the panel's draw calls; here it is kept.</summary>
    public void SetPropertyBlock(MaterialPropertyBlock properties)
    {
        propertyBlock = new MaterialPropertyBlock();
        propertyBlock.CopyFrom(properties);
    }
}
