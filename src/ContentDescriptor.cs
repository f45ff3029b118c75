using UnityEngine;
using System;

/// <summary>
/// Base for every serializable piece of page content. It holds only what all content shares, local
/// position and visibility; each subclass adds its own fields and fills them in Initialize.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public abstract class ContentDescriptor
{
 	#region Fields
    /// <summary>
    /// Axis-aligned position of this content relatively to its origin.
    /// </summary>
    [SerializeThis]
    private Vector3 localPosition;
    
    /// <summary>
    /// True when this content object isn't visible to the player.
    /// </summary>
    [SerializeThis]
    private bool isHidden;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets the local position.
    /// </summary>
    public Vector3 LocalPosition
    {
        get { return localPosition; }
        set { localPosition = value; }
    }
    
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ContentDescriptor"/> is hidden from player.
    /// </summary>
    public bool IsHidden
    {
        get { return isHidden; }
        set { isHidden = value; }
    }
    #endregion

    #region At_initialize
    public ContentDescriptor()
    {
        this.localPosition = Vector3.zero;
        this.isHidden = false;
    }
    #endregion
    
    #region Main methods
    #region Abstract methods
    /// <summary>
    /// Initializes this content object with all information to enable its
    /// reconstruction on the game.
    /// </summary>
    /// <param name="root">Transform root of this GameObject.</param>
    public abstract void Initialize(Transform root);
    #endregion
    
    #region Protected methods
    /// <summary>
    /// When ca is null, the first ContentAnimation on root or its children is used. If there is
    /// none, ca.IsHidden() throws.
    /// </summary>
    protected void BaseInitialize(Transform root, ContentAnimation ca = null)
    {
        if(ca == null)
        {
            ca = root.GetComponentInChildren<ContentAnimation>();
        }
        
        this.isHidden = ca.IsHidden();
        // The position is relative to root's parent, so rebuilt content must go under an
        // equivalent parent to land in the same place.
        this.localPosition = root.localPosition;
    }
    #endregion
    #endregion
}
