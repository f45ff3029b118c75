/*
 * Captures a filler image for later rebuilding. The base class records its hidden state and local
 * position, and this class adds the sprite name.
 */
using UnityEngine;

using System;

[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class FillerImageDescriptor : ContentDescriptor
{
 	#region Fields
    /// <summary>
    /// Serializable member.
    /// </summary>
    [SerializeThis]
    private string spriteName;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the sprite description name.
    /// </summary>
    public string SpriteName
    {
        get { return spriteName; }
        set { spriteName = value; }
    }
    #endregion
    #region At_initialize
    public FillerImageDescriptor() : base()
    {
        this.spriteName = String.Empty;
    }
    #endregion
    #region Main methods
	public override void Initialize(Transform root)
    {
        this.BaseInitialize(root);
        
        // The sprite is read from the root itself, whereas the base lookup of ContentAnimation
        // searches its children.
        UIFreeSprite sprite = root.GetComponent<UIFreeSprite>();
        
        this.spriteName = sprite.spriteName;
    }
    #endregion
}
