using UnityEngine;

using System;

/// <summary>
/// Base of all button descriptors. Subclasses pass their ButtonTypeEnum to this constructor.
/// SourceNode stays empty until a subclass sets it in Initialize.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public abstract class ButtonDescriptor : ContentDescriptor
{
	#region Fields
	/// See <see cref="Type"/>.
    /// Types should be set by the subclasses!
    [SerializeThis]
    protected ButtonTypeEnum type;
    /// <summary>
    /// See <see cref="SourceNode"/>.
    /// </summary>
    [SerializeThis]
    private string sourceNode;
    #endregion
    #region Properties
    /// <summary>
    /// Gets the type.
    /// </summary>
    public ButtonTypeEnum Type
    {
        get { return type; }
    }
	
    /// <summary>
    /// Gets or sets the source node where the button is placed.
    /// </summary>
    public string SourceNode
    {
        get { return sourceNode; }
        set { sourceNode = value; }
    }
    #endregion

    #region At_initialize
    protected ButtonDescriptor(ButtonTypeEnum typ) : base()
    {
        this.type = typ;
        this.sourceNode = String.Empty;
    }
    #endregion
    
    #region Main methods
    #region Protected methods
    /// <summary>
    /// Takes the first Controller on root or its children and reuses its animation, so the base
    /// lookup is skipped. If no Controller exists, gbc is null and the next call throws.
    /// </summary>
    protected Controller BaseInitialize<Controller>(Transform root) where Controller : GenericButtonController
    {
        Controller gbc = root.GetComponentInChildren<Controller>();
        
        this.BaseInitialize(root, gbc.GetContentAnimation());
        
        return gbc;
    }
    #endregion
    #endregion
}
