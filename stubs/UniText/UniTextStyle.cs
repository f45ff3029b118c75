// Stand-in for UniText's UniTextStyle and UniTextStyleDesc (the UniText plug-in is absent): a style asset listing the fonts it may be drawn with, each with its material and size; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UniTextStyleDesc
{
    public Font FontAsset;
    public Material SharedMaterial;
    public float fontSize = com.lilly.uni.text.UniTextLayout.DefaultFontSize;
}

public class UniTextStyle : ScriptableObject
{
    public List<UniTextStyleDesc> descriptions = new List<UniTextStyleDesc>();

    /// <summary>The description whose font has this name; the first one for no name or an unknown one.</summary>
    public UniTextStyleDesc GetDescription(string fontName)
    {
        if (!string.IsNullOrEmpty(fontName))
            foreach (UniTextStyleDesc desc in descriptions)
                if (desc != null && desc.FontAsset != null && desc.FontAsset.name == fontName)
                    return desc;
        return descriptions.Count > 0 ? descriptions[0] : null;
    }
}
