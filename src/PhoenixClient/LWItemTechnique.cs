using System;
using System.Collections.Generic    ;
using System.Xml.Serialization;
using P31RestKit;
using UnityEngine;


/// <summary>
/// Prototype for LWItemTechnique item.
/// </summary>
public class LWItemTechniquePrototype : ScriptableObject {
	
    public string id;

    /// <summary>
    /// If set to <c>true</c> this technique can be selected by user.
    /// </summary>
    public bool selectable;

    /// <summary>
    /// The tags associated to this technique. Tags are used by the required technique item.
    /// </summary>
    public List<LWItemTechniqueTags> tags;

    /// <summary>
    /// Gets or sets the target type of this technique (party, enemy).
    /// Default is enemy.
    /// </summary>
    /// <value>The target type.</value>
    public LWAttackTargetType targetType;

    public string iconAtlasNameCombat;
    /// <summary>
    /// Combat icon atlas name
    /// </summary>
    /// <value>The combat icon atlas.</value>
    public UIAtlas IconAtlasCombat {
        get {
            AtlasPointer atlasPointer = Resources.Load<AtlasPointer>( iconAtlasNameCombat );
            if(atlasPointer!=null) {
                return atlasPointer.atlas;
            } else {
                return null;
            }
        }
    }

    public string iconAtlasNameBook;
    /// <summary>
    /// Book icon atlas name
    /// </summary>
    /// <value>The book icon atlas.</value>
    public UIAtlas IconAtlasBook {
        get {
            AtlasPointer atlasPointer = Resources.Load<AtlasPointer>( iconAtlasNameBook );
            if(atlasPointer!=null) {
                return atlasPointer.atlas;
            } else {
                return null;
            }
        }
    }

    /// <summary>
    /// Icon sprite name
    /// </summary>
    public string iconName;

    public string onStart;
	public string onEnd;

    public AnimationClip[] animationClips;
    public bool crossfade;
    public bool loop;
    public bool postponeDeath;
    public bool forceCombo;

    /// <summary>
    /// Gets the child techniques available after this technique has been executed.
    /// </summary>
    /// <value>The child techniques.</value>
    public List<LWItemTechniquePrototype> childTechniques;

    /// <summary>
    /// The back in position animation (ie: player move back to its original position after the attack has been executed)
    /// </summary>
    public LWItemTechniquePrototype backInPositionTechnique;
    public bool backInPosition = true;

    [HideInInspector]
    public LWItemTechniquePrototype finishingTechnique;
	
    public LWCameraType cameraType;

    public AnimationClip[] cameraAnimationClips;

    public bool showDamageFx = true;

    public bool playDamageSfx = true;
    public bool synchCamera = true;

    /// <summary>
    /// Damage multiplier.
    /// Use 1 for no damage.
    /// </summary>
    public float damageMultiplier;

    public float endurance;

    public float kai;

    public float lifeRefillPts;

    public float kaiRefillPts;

    public float enduranceRefillPts;

    public float cooldownTime;

    public float criticProbability;

    public bool forceHeavyDamage;

    public float heavyDamageProbability;

    public bool notApplySpecificDebuff;

    public float debuffProbability;

    public BuffId debuff = BuffId.NONE;

    /// <summary>
    /// Determines if this attack applies a SunderArmor debuff
    /// </summary>
    public float sunderArmorProbability;

    public bool allowDodge = true;

    public bool allowParry = true;

    public bool allowClash = true;

    public bool allowCounterAttack = true;



    /// <summary>
    /// The difficulty of dodging this technique
    /// </summary>
	public LWDodgeDifficulty dodgeDifficulty;

    public LWModifierSet upgrade;


    public GfxDescriptor[] gfxDescs;
   
    
    // sound banks
    public SoundBankDesc soundBankDesc;


    /// <summary>
    /// List of all the technique's clip events names
    /// </summary>
    [HideInInspector]
    public List<string> clipEventsNames;

    /// <summary>
    /// List of all the technique's clip events times matching the clip events names
    /// </summary>		
    [HideInInspector]
    public List<float> clipEventsTimes;


    /// <summary>
    /// Attack notification should be postponed until the end of camera transitions.
    /// ie: make the monster cast slash before it's visible by the player (attack from behind).
    /// </summary>
    public bool postponeAttackNotification;

    /// <summary>
    /// The QTE descriptor.
    /// </summary>
    public LWQTEDescriptor qteDescriptor;


    /// <summary>
    /// Instantiate an instance LWItemTechnique for this prototype.
    /// </summary>
    public virtual LWItemTechnique Instantiate() {
        return new LWItemTechnique(this);
    }

}


public class LWItemTooltip : MonoBehaviour {
	
}


/// <summary>
/// Item descriptor.
/// </summary>
[Serializable]
public class LWItemUpgrade : ScriptableObject {

    /// <summary>
    /// To be applied whenever player equips the crafted item
    /// </summary>
    public LWModifierSet playerUpgradeSet;

    /// <summary>
    /// Weapon upgrade set
    /// </summary>
    public LWModifierSet weaponUpgradeSet;

    public List<ItemCount> craftItems;
    
}

public class LWJewelPrototype : LWItemPrototype {
    
    public LWModifierSet modifierSet;

    public override LWItem Instantiate() {
        return new LWJewel( this );
    }
    
}

[Serializable]
[DoNotSerializePublic]
public class LWJewel : LWItem {
    /// <summary>
    /// Initializes a new instance of the <see cref="LWJewel"/> class.
    /// Use this for deserialization
    /// </summary>
    public LWJewel() {
        Init_();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="LWJewel"/> class.
    /// Use this when you instantiating LWJewel from a given prototype.
    /// </summary>
    /// <param name='proto'>The jewel prototype.</param>
    public LWJewel(LWJewelPrototype proto) : base(proto) {
        Init_();
        jewelPrototype = proto;
    }

    /// <summary>
    /// Our friend the serializer calls this after deserialization
    /// </summary>
    public override void OnDeserialization(System.Object sender) {
        base.OnDeserialization(sender);
        // recreate the reference to the dynamically created prototype
        jewelPrototype = itemPrototype as LWJewelPrototype;
    }

    protected LWJewelPrototype jewelPrototype;

    public LWModifierSet ModifierSet { get { return jewelPrototype.modifierSet; } }


    private void Init_() {
        base.Init_();
    }

}
