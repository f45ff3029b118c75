/*
 * Holds the runtime state of one technique built from a prototype asset: skill points, an upgrade
 * flag, child and back-in-position techniques, a cooldown, modifiers and sounds. The public
 * constructor copies the prototype and builds child techniques from their prototypes. After a
 * load, OnDeserialization finds the prototype again by its persisted id, rebuilds the upgrade
 * modifiers and queues the child techniques. Most properties read the prototype directly, while
 * the Mod properties pass a base value through the modifier manager. InitSoundBank must run before
 * PlaySound or StopSound can succeed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

//---------------------------------------------------------------------------

///
/// Runtime technique (attack, defense, belt action...) instantiated from its prototype
///
[DoNotSerializePublic]
public class LWItemTechnique : IDeserializationCallback {

	///
	/// Attributes persisted
	///
	[SerializeThis]
	protected string prototypeId; // pointer to its prototype in resources
	/// <summary>
	/// Kept within 0 to MaxSkillPoints by the SkillPoints setter.
	/// </summary>
	[SerializeThis]
	protected int skillPoints; // skill gained by using the technique
	/// <summary>
	/// Only this flag is saved, not the modifiers it adds, so OnDeserialization rebuilds the
	/// upgrade set from it.
	/// </summary>
	[SerializeThis]
	protected bool upgraded; // upgrade modifier set applied
	[SerializeThis]
	protected List<LWItemTechnique> childTechniques;
	[SerializeThis]
	protected LWItemTechnique backInPositionTechnique;

	//
	// Attributes not persisted
	//
	protected LWItemTechniquePrototype techniquePrototype;
	/// <summary>
	/// Created empty by Init_ in both constructors, so after a load it holds only what
	/// OnDeserialization adds back.
	/// </summary>
	protected LWModifierManager modifierManager;
	/// <summary>
	/// Set from the prototype at construction and again on load, so a value given through the
	/// CooldownTime setter does not survive a reload.
	/// </summary>
	protected float cooldownTime;
	/// <summary>
	/// Stays null until InitSoundBank finds a sound bank description on the prototype.
	/// </summary>
	protected SoundBank soundBank;

	//
	// Constructor for deserialization only
	//
	protected LWItemTechnique() {
		// Runs before the fields are restored, so the modifier manager exists when
		// OnDeserialization adds to it.
		Init_();
	}

	//
	// Constructor
	//
	public LWItemTechnique(LWItemTechniquePrototype proto) {
		Init_();

		techniquePrototype = proto;
		prototypeId = proto.id;
		skillPoints = 0;
		upgraded = false;
		cooldownTime = proto.cooldownTime;

		childTechniques = new List<LWItemTechnique>();
		if (proto.childTechniques != null) {
			foreach (LWItemTechniquePrototype child in proto.childTechniques) {
				// Each child prototype gets its own runtime technique here, and the saved list is
				// what is restored on load.
				childTechniques.Add(child.Instantiate());
			}
		}
		backInPositionTechnique = (proto.backInPositionTechnique != null) ? proto.backInPositionTechnique.Instantiate() : null;
	}

	//
	// Deserialization
	//
	public virtual void OnDeserialization(System.Object sender) {
		// The prototype is found again by the saved id, and the following lines read it, so an id
		// with no matching resource fails here.
		techniquePrototype = Resources.Load(prototypeId) as LWItemTechniquePrototype;
		cooldownTime = techniquePrototype.cooldownTime;
		// A save without the list leaves it null, and an empty list keeps ChildTechniques from
		// returning null.
		if (childTechniques == null) {
			childTechniques = new List<LWItemTechnique>();
		}
		// Adds the upgrade set again under the same name as ApplyUpgrade, because modifiers are
		// not saved.
		if (upgraded && techniquePrototype.upgrade != null) {
			modifierManager.AddModifierSet(UpgradeModifierSetName, techniquePrototype.upgrade);
		}
		// The children are queued with the same sender so their own deserialization runs as part
		// of this load.
		DeserializationQueue.Append(sender, childTechniques);
		DeserializationQueue.Append(sender, backInPositionTechnique);
	}

	/// <summary>
	/// Key of the upgrade modifier set, shared by ApplyUpgrade and OnDeserialization.
	/// </summary>
	private const string UpgradeModifierSetName = "Upgrade";

	// Prototype and names
	public LWItemTechniquePrototype Prototype { get { return techniquePrototype; } }
	public string Name { get { return techniquePrototype.id; } }
	public string FriendlyName { get { return techniquePrototype.name; } }
	public bool Selectable { get { return techniquePrototype.selectable; } }

	// Tags
	public List<LWItemTechniqueTags> Tags { get { return techniquePrototype.tags; } }

	public bool HasTag(LWItemTechniqueTags tag) {
		return techniquePrototype.tags.Contains(tag);
	}

	public LWAttackTargetType TargetType { get { return techniquePrototype.targetType; } }

	// Atlas and icon
	public UIAtlas IconAtlasCombat { get { return techniquePrototype.IconAtlasCombat; } }
	public UIAtlas IconAtlasBook { get { return techniquePrototype.IconAtlasBook; } }
	public string IconName { get { return techniquePrototype.iconName; } }

	// Messages sent on technique start and end
	public string OnStart { get { return techniquePrototype.onStart; } }
	public string OnEnd { get { return techniquePrototype.onEnd; } }

	// Animation
	public AnimationClip[] AnimationClips { get { return techniquePrototype.animationClips; } }
	public bool Crossfade { get { return techniquePrototype.crossfade; } }
	public bool Loop { get { return techniquePrototype.loop; } }
	public bool PostponeDeath { get { return techniquePrototype.postponeDeath; } }
	public bool ForceCombo { get { return techniquePrototype.forceCombo; } }

	public List<LWItemTechnique> ChildTechniques { get { return childTechniques; } }
	public LWItemTechnique BackInPositionTechnique { get { return backInPositionTechnique; } }
	public bool BackInPosition { get { return techniquePrototype.backInPosition; } }

	// Camera
	public LWCameraType CameraType { get { return techniquePrototype.cameraType; } }
	public AnimationClip[] CameraAnimationClips { get { return techniquePrototype.cameraAnimationClips; } }
	public bool SynchCamera { get { return techniquePrototype.synchCamera; } }
	public bool ShowDamageFx { get { return techniquePrototype.showDamageFx; } }
	public bool PostponeAttackNotification { get { return techniquePrototype.postponeAttackNotification; } }

	///
	/// Time of the named clip event, -1 when the technique has no such event
	///
	public float TimeOfEvent(string eventName) {
		// clipEventsNames and clipEventsTimes are parallel lists, so a name found at index 2
		// returns the time stored at index 2.
		int index = techniquePrototype.clipEventsNames.IndexOf(eventName);
		if (index < 0) {
			return -1f;
		}
		return techniquePrototype.clipEventsTimes[index];
	}

	// Modifiers
	public LWModifierManager ModifierManager { get { return modifierManager; } }

	public float DamageMultiplier { get { return techniquePrototype.damageMultiplier; } }

	public float DamageMultiplierMod {
		// The base value comes from the prototype, and the modifier manager applies the sets
		// registered for the named attribute, such as the upgrade set.
		get { return modifierManager.ApplyValueModifiersInStandardOrder(techniquePrototype.damageMultiplier, LWTargetAttribute.TECHNIQUE_DAMAGE_MULTIPLIER, true); }
	}

	public float EnduranceMod {
		get { return modifierManager.ApplyValueModifiersInStandardOrder(techniquePrototype.endurance, LWTargetAttribute.ENDURANCE_COST, true); }
	}

	public float KaiMod {
		get { return modifierManager.ApplyValueModifiersInStandardOrder(techniquePrototype.kai, LWTargetAttribute.KAI_COST, true); }
	}

	public float LifeRefillPts { get { return techniquePrototype.lifeRefillPts; } }
	public float KaiRefillPts { get { return techniquePrototype.kaiRefillPts; } }
	public float EnduranceRefillPts { get { return techniquePrototype.enduranceRefillPts; } }

	public float CooldownTime {
		get { return cooldownTime; }
		set { cooldownTime = value; }
	}

	public float CooldownTimeMod {
		// Starts from the cooldownTime field, not from the prototype, so a value set through
		// CooldownTime is modified here.
		get { return modifierManager.ApplyValueModifiersInStandardOrder(cooldownTime, LWTargetAttribute.TECHNIQUE_COOLDOWN, true); }
	}

	public float CriticProbabilityMod {
		get { return modifierManager.ApplyValueModifiersInStandardOrder(techniquePrototype.criticProbability, LWTargetAttribute.TECHNIQUE_CRITIC_PROBABILITY, true); }
	}

	public bool ForceHeavyDamage { get { return techniquePrototype.forceHeavyDamage; } }
	public float HeavyDamageProbability { get { return techniquePrototype.heavyDamageProbability; } }

	// Debuffs
	public bool NotApplySpecificDebuff { get { return techniquePrototype.notApplySpecificDebuff; } }
	public BuffId Debuff { get { return techniquePrototype.debuff; } }
	public float DebuffProbability { get { return techniquePrototype.debuffProbability; } }

	public float DebuffProbabilityMod {
		get { return modifierManager.ApplyValueModifiersInStandardOrder(techniquePrototype.debuffProbability, LWTargetAttribute.TECHNIQUE_DEBUFF_PROBABILITY, true); }
	}

	public float SunderArmorProbability { get { return techniquePrototype.sunderArmorProbability; } }

	// Defense permissions
	public bool AllowDodge { get { return techniquePrototype.allowDodge; } }
	public bool AllowParry { get { return techniquePrototype.allowParry; } }
	public bool AllowClash { get { return techniquePrototype.allowClash; } }
	public bool AllowCounterAttack { get { return techniquePrototype.allowCounterAttack; } }
	public LWDodgeDifficulty DodgeDifficulty { get { return techniquePrototype.dodgeDifficulty; } }

	// Fx and QTE
	public GfxDescriptor[] GfxDescs { get { return techniquePrototype.gfxDescs; } }
	public LWQTEDescriptor QTEDescriptor { get { return techniquePrototype.qteDescriptor; } }

	///
	/// Skill points and upgrade
	///
	public static int MaxSkillPoints {
		// Read from the settings on every access, with 100 passed as the default.
		get { return LWApplication.GetInstance().Settings.GetInt("Combat/Techniques/MaxSkillPoints", 100); }
	}

	public int SkillPoints {
		get { return skillPoints; }
		// For example, with a maximum of 100, a value of 130 is stored as 100 and -5 is stored as
		// 0.
		set { skillPoints = Mathf.Clamp(value, 0, MaxSkillPoints); }
	}

	public bool Upgraded { get { return upgraded; } }

	///
	/// Adds skill points; returns true when the technique has just reached its maximum skill
	///
	public bool UpdateSkillPoints(int increment) {
		// Once at the maximum this returns false, so reaching the maximum is reported only once.
		// For example, at 95 with an increment of 10, the total is clamped to 100 and the call
		// returns true, and the next call stops here.
		if (skillPoints >= MaxSkillPoints) {
			return false;
		}
		SkillPoints = skillPoints + increment;
		return skillPoints >= MaxSkillPoints;
	}

	///
	/// Applies the upgrade modifier set of the prototype
	///
	public void ApplyUpgrade() {
		// A second call does nothing, so the upgrade set is never added twice.
		if (upgraded) {
			return;
		}
		// The flag is set even when the prototype has no upgrade set.
		upgraded = true;
		if (techniquePrototype.upgrade != null) {
			modifierManager.AddModifierSet(UpgradeModifierSetName, techniquePrototype.upgrade);
		}
	}

	///
	/// Sounds
	///
	public void InitSoundBank(Transform parent) {
		// A bank is built only once and only when the prototype describes one.
		if (techniquePrototype.soundBankDesc != null && soundBank == null) {
			soundBank = new SoundBank();
			soundBank.LoadCues(techniquePrototype.soundBankDesc, parent);
		}
	}

	public void DisposeSoundBank() {
		if (soundBank != null) {
			soundBank.RemoveFromAudioChannelAndDispose();
			// Clearing the field lets a later InitSoundBank build a new bank.
			soundBank = null;
		}
	}

	public bool PlaySound(string key) {
		// Returns false when no bank exists or when the bank reports that the cue did not play.
		return soundBank != null && soundBank.PlayCue(key);
	}

	public bool StopSound(string key) {
		return soundBank != null && soundBank.StopCue(key);
	}

	///
	/// Initialisation - all object data here
	///
	protected void Init_() {
		modifierManager = new LWModifierManager();
	}
}
