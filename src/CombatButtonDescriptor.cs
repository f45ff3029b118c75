using UnityEngine;

using System;

/// <summary>
/// Descriptor of a combat button. It records the node that owns its combat and whether that combat
/// is done or looting.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class CombatButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="IsDone"/>.
    /// </summary>
    [SerializeThis]
    private bool isDone;
    /// <summary>
    /// See <see cref="IsLooting"/>.
    /// </summary>
    [SerializeThis]
    private bool isLooting;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether this instance is done.
    /// </summary>
    public bool IsDone
    {
        get { return isDone; }
        set { isDone = value; }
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
    public CombatButtonDescriptor() : base(ButtonTypeEnum.CombatButton)
    {
        this.isDone = false;
        this.isLooting = false;
    }
    #endregion
    #region Main methods
	/// <summary>
	/// Fills position and visibility, then copies both flags from the CombatButtonController. Both
	/// flags read false on a descriptor that was only constructed.
	/// </summary>
	public override void Initialize(Transform root)
    {
        CombatButtonController gbc = this.BaseInitialize<CombatButtonController>(root);
        
        // The owner of combatToStart is looked up through the LWApplication singleton.
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.combatToStart);
        this.type = ButtonTypeEnum.CombatButton;
        this.isDone = gbc.IsDone;
        this.isLooting = gbc.IsLooting;
    }
    #endregion
}
