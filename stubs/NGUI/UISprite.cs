// Stand-in for NGUI's UISprite (NGUI is absent): holds its atlas, sprite name, type and fill state; nothing is drawn.
using UnityEngine;

public class UISprite : UIWidget
{
    public enum Type
    {
        Simple,
        Sliced,
        Tiled,
        Filled
    }

    public enum FillDirection
    {
        Horizontal,
        Vertical,
        Radial90,
        Radial180,
        Radial360
    }

    [SerializeField]
    UIAtlas mAtlas;

    [SerializeField]
    string mSpriteName;

    [SerializeField]
    Type mType = Type.Simple;

    [SerializeField]
    FillDirection mFillDirection = FillDirection.Radial360;

    [SerializeField]
    float mFillAmount = 1f;

    [SerializeField]
    bool mInvert;

    public UIAtlas atlas
    {
        get { return mAtlas; }
        set { mAtlas = value; }
    }

    public string spriteName
    {
        get { return mSpriteName; }
        set { mSpriteName = value; }
    }

    public virtual Type type
    {
        get { return mType; }
        set { mType = value; }
    }

    public FillDirection fillDirection
    {
        get { return mFillDirection; }
        set { mFillDirection = value; }
    }

    public float fillAmount
    {
        get { return mFillAmount; }
        set { mFillAmount = Mathf.Clamp01(value); }
    }

    public bool invert
    {
        get { return mInvert; }
        set { mInvert = value; }
    }

    /// <summary>The atlas's sprite of this name; with no name, the atlas's first sprite, whose name it takes, as NGUI does.</summary>
    public UIAtlas.Sprite GetAtlasSprite()
    {
        if (mAtlas == null)
            return null;
        if (!string.IsNullOrEmpty(mSpriteName))
            return mAtlas.GetSprite(mSpriteName);
        if (mAtlas.spriteList.Count == 0 || mAtlas.spriteList[0] == null)
            return null;
        mSpriteName = mAtlas.spriteList[0].name;
        return mAtlas.spriteList[0];
    }
}
