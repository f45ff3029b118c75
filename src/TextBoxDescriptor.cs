using UnityEngine;

using System;

/// <summary>
/// Text box content. It stores the style by name, the raw text, the anchor and the box type, which
/// is everything Initialize reads to describe the box.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class TextBoxDescriptor : ContentDescriptor
{
    #region Fields
    /// <summary>
    /// Serializer-aided member.
    /// </summary>
    [SerializeThis]
    private string style;
    /// <summary>
    /// See <see cref="Text"/>.
    /// </summary>
    [SerializeThis]
    private string text;
    /// <summary>
    /// Serializer-aided member.
    /// </summary>
    [SerializeThis]
    private UniTextBox.AnchorType anchorType;
    
    /// <summary>
    /// Type of text box to which this instance is descriptor.
    /// </summary>
    [SerializeThis]
    private DynamicPage.TextBoxType boxType;
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets the box style.
    /// </summary>
    public string Style
    {
        get { return style; }
        set { style = value; }
    }
    /// <summary>
    /// Gets or sets the box text.
    /// </summary>
    public string Text
    {
        get { return text; }
        set { text = value; }
    }
    /// <summary>
    /// Gets or sets the box anchor type.
    /// </summary>
    public UniTextBox.AnchorType AnchorType
    {
        get { return anchorType; }
        set { anchorType = value; }
    }

    /// <summary>
    /// Gets or sets the type of the box.
    /// </summary>
    public DynamicPage.TextBoxType BoxType
    {
        get { return boxType; }
        set { boxType = value; }
    }
    #endregion

    #region At_initialize
    /// <summary>
    /// boxType is not set here and keeps its enum default until Initialize parses it from the tag.
    /// </summary>
    public TextBoxDescriptor() : base()
    {
        this.style = String.Empty;
        this.text = String.Empty;
        this.anchorType = UniTextBox.AnchorType.TopLeft;
    }
    #endregion

    #region Main methods
	public override void Initialize(Transform root)
    {
        this.BaseInitialize(root);
        
        // The UniTextBox must sit on root itself, not on a child.
        UniTextBox box = root.GetComponent<UniTextBox>();
        
        // Only the style's name is kept, and box.style must be non-null here.
        this.style = box.style.name;
        this.text = box.text;
        this.anchorType = box.anchor;
        // root.tag must exactly match a TextBoxType name, case included, or Enum.Parse throws
        // ArgumentException after the fields above are already set. A numeric tag string is also
        // accepted.
        this.boxType = (DynamicPage.TextBoxType) Enum.Parse(typeof(DynamicPage.TextBoxType), root.tag);
    }
    #endregion
}
