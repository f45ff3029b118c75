using UnityEngine;

using System;

/// <summary>
/// Descriptor of a story end button. It records the node that owns its end outcome and whether the
/// button was never clicked.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class StoryEndButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="NeverClicked"/>.
    /// </summary>
    [SerializeThis]
    private bool neverClicked;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="StoryEndButtonDescriptor"/> was never clicked.
    /// </summary>
    public bool NeverClicked
    {
        get { return neverClicked; }
        set { neverClicked = value; }
    }
    #endregion
    #region At_initialize
    public StoryEndButtonDescriptor() : base(ButtonTypeEnum.StoryEndButton)
    {
        this.neverClicked = false;
    }
    #endregion
    #region Main methods
	/// <summary>
	/// Copies NeverClicked from the StoryEndButtonController under root. The constructor sets it
	/// false, so a descriptor that was never initialized reads as clicked.
	/// </summary>
	public override void Initialize(Transform root)
    {
        StoryEndButtonController gbc = this.BaseInitialize<StoryEndButtonController>(root);
        
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.endOutcome);
        this.type = ButtonTypeEnum.StoryEndButton;
        this.neverClicked = gbc.NeverClicked;
    }
    #endregion
}
