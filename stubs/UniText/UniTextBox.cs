// Stand-in for UniText's UniTextBox (the UniText plug-in is absent): keeps its text and style, lays the text out in lines (explicit newlines, and wrapping at a fixed number of characters for its width) and measures its height from the line count; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.lilly.uni.text;

public class UniTextBox : MonoBehaviour
{
    public enum AnchorType
    {
        TopLeft,
        Left
    }

    /// <summary>Where the styles that LoadStyle finds are, under Resources.</summary>
    const string StylesPath = "Common/Fonts/";

    static bool renderingEnabled = true;

    public string text = "";
    public UniTextStyle style;
    public AnchorType anchor = AnchorType.TopLeft;

    /// <summary>The width the text wraps at; it does not wrap when zero.</summary>
    public float width;

    public bool deferRender;
    public bool purgeOnDisable;

    /// <summary>Adds the box's own values to the property block it is drawn with.</summary>
    public Action<MaterialPropertyBlock> CustomizePropertyBlock;

    string fontName;
    bool formatted;
    Color? textColor;
    MaterialPropertyBlock propertyBlock;
    string laidOutText = "";
    List<UniTextLine> lines = new List<UniTextLine>();
    int shownLines;

    /// <summary>Stand-in only: whether the plug-in draws text boxes at all (DisableRendering while pages are built).</summary>
    public static bool RenderingEnabled
    {
        get { return renderingEnabled; }
    }

    /// <summary>Stand-in only: the text as formatted and truncated, which is what the box shows.</summary>
    public string DisplayedText
    {
        get
        {
            return string.Join("\n", lines.Take(shownLines).Select(l => laidOutText.Substring(l.Start, l.Length)));
        }
    }

    /// <summary>The colour the text is drawn in: the one set, else its material's.</summary>
    public Color TextColor
    {
        get
        {
            if (textColor.HasValue)
                return textColor.Value;
            UniTextStyleDesc desc = Description;
            return desc != null && desc.SharedMaterial != null ? desc.SharedMaterial.color : Color.black;
        }
        set { textColor = value; }
    }

    /// <summary>Places the laid-out text in the box: the centre of its shown lines, scaled to their size.</summary>
    public Matrix4x4 contentMatrix
    {
        get
        {
            float w = MaxLineWidth();
            float h = GetHeight();
            var centre = new Vector3(w * 0.5f, anchor == AnchorType.TopLeft ? -h * 0.5f : 0f, 0f);
            return Matrix4x4.TRS(centre, Quaternion.identity, new Vector3(w, h, 1f));
        }
    }

    UniTextStyleDesc Description
    {
        get { return style != null ? style.GetDescription(fontName) : null; }
    }

    float FontSize
    {
        get
        {
            UniTextStyleDesc desc = Description;
            return desc != null ? desc.fontSize : UniTextLayout.DefaultFontSize;
        }
    }

    float LineHeight
    {
        get { return UniTextLayout.LineHeight(FontSize); }
    }

    public static void DisableRendering()
    {
        renderingEnabled = false;
    }

    public static void EnableRendering()
    {
        renderingEnabled = true;
    }

    /// <summary>Sets and formats the text of the object's text box, if it has one.</summary>
    public static void SetText(GameObject go, string text)
    {
        UniTextBox box = go != null ? go.GetComponent<UniTextBox>() : null;
        if (box == null)
            return;
        box.text = text;
        box.FormatText();
    }

    void Start()
    {
        if (!formatted)
            FormatText();
    }

    /// <summary>Lays the text out again. Symbols are not drawn, so they are neither given nor extracted.</summary>
    public void FormatText(string[] symbols = null, bool extractSymbols = true, bool suppressInitialAnimation = false)
    {
        formatted = true;
        laidOutText = text ?? "";
        lines = UniTextLayout.Lines(laidOutText, width, FontSize);
        shownLines = lines.Count;
    }

    /// <summary>Formats the text in the style's description whose font has this name (the first one for null).</summary>
    public void FormatText(string fontName)
    {
        FormatText(fontName, true);
    }

    public void FormatText(string fontName, bool extractSymbols)
    {
        this.fontName = fontName;
        FormatText((string[])null, extractSymbols);
    }

    /// <summary>Takes the style of this name from Resources/Common/Fonts; keeps the current one if there is none.</summary>
    public void LoadStyle(string styleName)
    {
        UniTextStyle loaded = Resources.Load(StylesPath + styleName, typeof(UniTextStyle)) as UniTextStyle;
        if (loaded == null)
        {
            Debug.LogWarning("UniTextBox " + name + ": no text style " + styleName);
            return;
        }
        style = loaded;
    }

    /// <summary>Applies the style in the description whose font has this name (the first one for null) and formats again.</summary>
    public void SetStyle(string fontName)
    {
        FormatText(fontName, true);
    }

    /// <summary>The lines the formatted text has (after truncation).</summary>
    public int GetLinesCount()
    {
        return shownLines;
    }

    /// <summary>Where each line of the formatted text starts in the text.</summary>
    public int[] StringOffsets()
    {
        return lines.Take(shownLines).Select(l => l.Start).ToArray();
    }

    /// <summary>Keeps the first lines; returns where the cut-off text starts, or 0 if all of it fits.</summary>
    public int TruncateToLines(int lineCount)
    {
        if (lineCount < 0 || lineCount >= shownLines)
            return 0;
        shownLines = lineCount;
        return lines[lineCount].Start;
    }

    public float GetHeight()
    {
        return GetHeightWithRows(shownLines);
    }

    public float GetHeightWithRows(int rows)
    {
        return rows * LineHeight;
    }

    /// <summary>The lines that fit in the height.</summary>
    public int GetMaxRows(float height)
    {
        return Mathf.FloorToInt(height / LineHeight);
    }

    /// <summary>The width of the longest shown line.</summary>
    public float MaxLineWidth()
    {
        int longest = lines.Take(shownLines).Select(l => l.Length).DefaultIfEmpty(0).Max();
        return longest * UniTextLayout.CharacterAdvance(FontSize);
    }

    /// <summary>Draws the text with these values (and the box's own, from CustomizePropertyBlock); they are kept.</summary>
    public void SetPropertyBlock(MaterialPropertyBlock properties)
    {
        propertyBlock = new MaterialPropertyBlock();
        propertyBlock.CopyFrom(properties);
        if (CustomizePropertyBlock != null)
            CustomizePropertyBlock(propertyBlock);
    }
}
