// Stand-in for NGUI's UIAtlas (NGUI is absent): a list of named sprites with their pixel rectangles, so that look-ups by name work; no texture.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
    [Serializable]
    public class Sprite
    {
        public string name = "Unity Bug";
        public Rect outer = new Rect(0f, 0f, 1f, 1f);
        public Rect inner = new Rect(0f, 0f, 1f, 1f);
        public float paddingLeft;
        public float paddingRight;
        public float paddingTop;
        public float paddingBottom;
    }

    [SerializeField]
    List<Sprite> sprites = new List<Sprite>();

    public List<Sprite> spriteList
    {
        get { return sprites; }
        set { sprites = value ?? new List<Sprite>(); }
    }

    public Sprite GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name))
            return null;
        foreach (Sprite sprite in sprites)
            if (sprite != null && sprite.name == name)
                return sprite;
        return null;
    }

    /// <summary>The project's addition to NGUI: the scale that shows the sprite pixel for pixel (its outer size, with
    /// its padding if asked); one for a sprite the atlas does not hold.</summary>
    public Vector3 GetPixelSize(string spriteName, bool includePadding)
    {
        Sprite sprite = GetSprite(spriteName);
        if (sprite == null)
            return Vector3.one;
        float width = sprite.outer.width;
        float height = sprite.outer.height;
        if (includePadding)
        {
            width *= 1f + sprite.paddingLeft + sprite.paddingRight;
            height *= 1f + sprite.paddingTop + sprite.paddingBottom;
        }
        return new Vector3(width, height, 1f);
    }
}
