using UnityEngine;

using System;

/// <summary>
/// Descriptor of a map button with decided and looting flags. Both are false until Initialize
/// copies them from the MapButtonController.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class MapButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="IsDecided"/>.
    /// </summary>
    [SerializeThis]
    private bool isDecided;
    /// <summary>
    /// See <see cref="IsLooting"/>.
    /// </summary>
    [SerializeThis]
    private bool isLooting;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether this instance is decided.
    /// </summary>
    public bool IsDecided
    {
        get { return isDecided; }
        set { isDecided = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is looting.
    /// </summary>
    public bool IsLooting
    {
        get { return isLooting; }
        set { isLooting = value; }
    }
    #endregion
    #region At_initialize
    public MapButtonDescriptor() : base(ButtonTypeEnum.MapButton)
    {
        this.isDecided = false;
        this.isLooting = false;
    }
    #endregion
    #region Main methods
	public override void Initialize(Transform root)
    {
        MapButtonController gbc = this.BaseInitialize<MapButtonController>(root);
        
        // SourceNode is the node that owns mapOutcome, resolved through the LWApplication
        // singleton.
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.mapOutcome);
        this.type = ButtonTypeEnum.MapButton;
        this.isDecided = gbc.IsDecided;
        this.isLooting = gbc.IsLooting;
    }
    #endregion
}
