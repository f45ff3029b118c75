using UnityEngine;

using System;

/// <summary>
/// Descriptor for minigame buttons. Its button type depends on the minigame, so the type is only
/// final after Initialize.
/// </summary>
[Serializable]
[DoNotSerializePublic] // Using superclass logic
public class MinigameButtonDescriptor : ButtonDescriptor
{
 	#region Fields
    /// <summary>
    /// See <see cref="IsPlayed"/>.
    /// </summary>
    [SerializeThis]
    private bool isPlayed;
    /// <summary>
    /// See <see cref="IsWon"/>.
    /// </summary>
    [SerializeThis]
    private bool isWon;
    /// <summary>
    /// Type of minigame of this button.
    /// </summary>
    [SerializeThis]
    private StorySchema.MinigameType gameType;
    #endregion
    #region Properties
    /// <summary>
    /// Gets or sets a value indicating whether this instance is played.
    /// </summary>
    public bool IsPlayed
    {
        get { return isPlayed; }
        set { isPlayed = value; }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is won.
    /// </summary>
    public bool IsWon
    {
        get { return isWon; }
        set { isWon = value; }
    }
    /// <summary>
    /// Gets or sets the type of the game.
    /// </summary>
    public StorySchema.MinigameType GameType
    {
        get { return gameType; }
        set { gameType = value; }
    }
    #endregion
    #region At_initialize
    /// <summary>
    /// Type starts as CombatButton until Initialize replaces it with a lockpicking or ShantiCube
    /// type. gameType keeps its enum default until then.
    /// </summary>
    public MinigameButtonDescriptor() : base(ButtonTypeEnum.CombatButton)
    {
        this.isPlayed = false;
        this.isWon = false;
    }
    #endregion
    #region Main methods
	public override void Initialize(Transform root)
    {
        MinigameButtonController gbc = this.BaseInitialize<MinigameButtonController>(root);
        
        this.SourceNode = LWApplication.GetInstance().GetOwnerNode(gbc.minigameOutcome);
        
        // Only Lockpicking and ShiantiCube map to a button type. Any other value throws after
        // position, visibility and SourceNode are already written, leaving the instance partly
        // filled.
        switch(gbc.minigameType)
        {
        	case StorySchema.MinigameType.Lockpicking:
                this.type = ButtonTypeEnum.LockpickingButton;
                break;
        	case StorySchema.MinigameType.ShiantiCube:
                this.type = ButtonTypeEnum.ShantiCubeButton;
                break;
            default:
                throw new Exception(String.Format("Unsupported minigame type: {0}", gbc.minigameType.ToString()));
        }
        
        this.isPlayed = gbc.IsPlayed;
        this.isWon = gbc.IsWon;
        // gameType is written only after the switch has accepted the minigame type.
        this.gameType = gbc.minigameType;
    }
    #endregion
}
