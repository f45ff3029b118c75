using UnityEngine;

using System;

/// <summary>
/// Descriptor of a loot button. It stores the node that owns its loot outcome and whether the loot
/// was claimed.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class LootButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="IsClaimed"/>.
    /// </summary>
    [SerializeThis]
    private bool isClaimed;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether this instance is claimed.
    /// </summary>
    public bool IsClaimed
    {
        get { return isClaimed; }
        set { isClaimed = value; }
    }
    #endregion

    #region At_initialize
    public LootButtonDescriptor() : base(ButtonTypeEnum.LootButton)
    {
        this.isClaimed = false;
    }
    #endregion
    #region Main methods
	/// <summary>
	/// Fills position and visibility from the LootButtonController under root, then copies its
	/// claimed flag. The owner node comes from lootOutcome.
	/// </summary>
	public override void Initialize(Transform root)
    {
        LootButtonController gbc = this.BaseInitialize<LootButtonController>(root);
        
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.lootOutcome);
        this.type = ButtonTypeEnum.LootButton;
        this.isClaimed = gbc.IsClaimed;
    }
    #endregion
}
