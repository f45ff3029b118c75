using UnityEngine;

using System;

/// <summary>
/// Descriptor of a branch button. It keeps the node that owns the branch and whether that branch is
/// decided and successful.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class BranchButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="IsDecided"/>.
    /// </summary>
    [SerializeThis]
    private bool isDecided;
    /// See <see cref="SuccessStatus"/>.
    [SerializeThis]
    private bool successStatus;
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
    /// Gets or sets a value indicating whether this instance is a success.
    /// </summary>
    public bool SuccessStatus
    {
        get { return successStatus; }
        set { successStatus = value; }
    }
    #endregion
    #region At_initialize
    public BranchButtonDescriptor() : base(ButtonTypeEnum.BranchButton)
    {
        this.isDecided = false;
        this.successStatus = false;
    }
    #endregion
    #region Main methods
	/// <summary>
	/// Both flags stay false until this copies them from the BranchButtonController found under
	/// root.
	/// </summary>
	public override void Initialize(Transform root)
    {
        BranchButtonController gbc = this.BaseInitialize<BranchButtonController>(root);
        
        // SourceNode is the node that owns branchToShow, resolved through the LWApplication
        // singleton.
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.branchToShow);
        this.type = ButtonTypeEnum.BranchButton;
        this.isDecided = gbc.IsDecided;
        this.successStatus = gbc.SuccessStatus;
    }
    #endregion
}
