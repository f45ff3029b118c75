using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LWDarkLoneWolfHandlers : LWEnemyHandlers
{
	/// ********** STATS VARIATIONS ********** ///
	public float enemyHealthVariation = 0.5f;		// These values determine how much the enemy
	public float playerHealthVariation = 0.5f;		// health is linked with the player health.

	public float enemyKaiVariation = 0.5f;			// These values determine how much the enemy
	public float playerKaiVariation = 0.5f;			// kai is linked with the player kai.
	
	public float enemyEnduranceVariation = 0.5f;	// These values determine how much the enemy
	public float playerEnduranceVariation = 0.5f;	// endurance is linked with the player endurance.
	///////////////////////////////////////////////

	/// ******** SPECIAL SKILLS VALUES ********* ///
	public float minHealthThreshold = 500f;		// Minimum health threshold for certain techniques.
	/// <summary>
	/// Compared against Health.Amount in CanDoHealing and CanDrinkElixirOede, whereas
	/// minHealthThreshold is compared against Health.Value.
	/// </summary>
	public float healingThreshold = 0.3f;			// Healing threshold to activate healing technique.
	///////////////////////////////////////////////
	
	/// ********** WEAPON SKILL********** ///
	public Color weaponsColor;
	public LWModifierSet weaponSkillModifierSet;
	///////////////////////////////////////////////

	/// ********** WEAPONS AND EQUIPMENT ********** ///
	public LWDarkLoneWolfRangedWeaponType rangedWeaponType = LWDarkLoneWolfRangedWeaponType.KNIVES;
	public GameObject rangedWeaponPrefab;				// Ranged weapon prefab.
	public Transform rangedWeaponMountPoint;			// Ranged weapon mount point in the body.
	private LWInteractiveRangedWeapon rangedWeapon;		// Ranged weapon instance.

	/*** OTHER EQUIPMENT ***/
	public Transform scabbard;			// Scabbard GameObject, just so it's easy to match the dissolve animator sync.
	public Transform quiver;			// Quiver GameObject, just so it's easy to match the dissolve animator sync.
	///////////////////////////////////////////////

	/// ******** SWORD OF THE SUN ********* ///
	
	/*** SWORD OF THE SUN MODEL ***/
	public GameObject swordOfTheSunPrefab;				// Sword of the Sun prefab.
	public Renderer swordOfTheSunRenderer;				// Sword of the Sun renderer.
	public Transform swordOfTheSunMountPoint;			// Sword of the Sun mount point in the body.
	private Transform swordOfTheSun;					// Sword of the Sun instance.
	private Material swordOfTheSunMaterial;				// Sword of the Sun material.
	
	/*** FORGOTTEN KAI EYES ***/
	public Renderer eyesRenderer;						// Renderer for forgotten kai eyes.
	private Material eyesMaterial;						// Forgotten Kai eyes material.

	/*** SWORD EMISSION ***/
	[HideInInspector]
	public float swordOfTheSunEmission;					// Sword emission value.
	private float lastSwordOfTheSunEmission;			// Helps to avoid emission unneeded color value updates.
	
	/*** SUN STORM ***/
	public GameObject swordOfTheSunStormFxPrefab;		// Sword of the Sun fx prefab.
	public GameObject swordOfTheSunStormExplosionFxPrefab;		// Sword of the Sun fx prefab.
	public string swordOfTheSunStormExplosionFxLocator;		// Sword of the Sun fx prefab.
	///////////////////////////////////////////////

	/// **************** ELIXIRS ***************** ///
	public Color elixirOedeColor;				// Oede color.
	public Color elixirAdganaColor;				// Adgana color.
	///////////////////////////////////////////////

	/// *************** PARTICLES **************** ///
	private ParticleSystem[] swordOfTheSunFireFx;		// Sword of the Sun attack particles.
	private LWGfx swordOfTheSunStormFx;					// Sword of the Sun fx when using special technique.
	private LWGfx swordOfTheSunStormExplosionFx;		// Sword of the Sun fx when using special technique.
	///////////////////////////////////////////////

	private bool isIllusion = false;				// Determines if is the real enemy or an illusion created with create illusions technique.

	/// <summary>
	/// Stays true until EndGoToMindBlast. While it is true, CanDoMindBlast skips the target's mind
	/// blast immunity check.
	/// </summary>
	private bool firstMindBlastExecution = true;
	private int numDamages = 0;						// Indicate damages received by the enemy.

	private Color elixirColor;

	/// <summary>
	/// NONE and KNIVES both hide the quiver in Awake. Only CROSSBOW hides the scabbard.
	/// </summary>
	public enum LWDarkLoneWolfRangedWeaponType
	{
		NONE,
		KNIVES,
		CROSSBOW
	}

	/// ************** TIMELINE EVENTS ************** ///

	private void StartCameraCrossfade ()
	{
	}

	private void ActivatePlayerCameraFromTimeLine ()
	{
	}

	private void ActivateQTEFromTimeLine ()
	{
	}

	private void PostDamageEnemy ()
	{
	}

	private void ForceLookAtMiddleEnemy ()
	{
	}

	private void ForceLookAtTargetFromTimeLine ()
	{
	}

	/// <summary>
	/// OnEnemyDamageEvent is static and keeps a reference to this handler, so removing it here
	/// stops a destroyed illusion from still being called. Removing a handler that was never added
	/// does nothing, so this also holds for the real enemy, which never subscribes.
	/// </summary>
	void OnDestroy ()
	{
		// Unsubscribe event.
		LWEnemy.OnEnemyDamageEvent -= new EnemyEvent(OnIllusionDamage);
	}

	/// <summary>
	/// Exactly one of the two enemy-count branches runs. With no enemy counted yet, this instance
	/// links its stats with the player. Otherwise it is treated as an illusion arriving, which
	/// skips the intro and scales up.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake ();

		// The first Dark Lone Wolf to enter combat will instantiate the 
		// health, kai and endurance modifiers on the player and enemy.
		if (LWArenaManager.combatManager.GetEnemyCount() < 1) {
			// Enemy.
			enemy.GetHealth().SetLinked(LWArenaManager.combatManager.GetPlayer().GetHealth(), enemyHealthVariation, 1f);
			((LWPlayer)LWArenaManager.combatManager.GetPlayer()).GetHealth().SetLinked(enemy.GetHealth(), playerHealthVariation, 0f);
			// Only the enemy health link passes 1f as the last argument. The kai and endurance
			// links and all player links pass 0f.
			enemy.GetKai().SetLinked(LWArenaManager.combatManager.GetPlayer().GetKai(), enemyKaiVariation, 0f);
			((LWPlayer)LWArenaManager.combatManager.GetPlayer()).GetKai().SetLinked(enemy.GetKai(), playerKaiVariation, 0f);
			enemy.GetEndurance().SetLinked(LWArenaManager.combatManager.GetPlayer().GetEndurance(), enemyEnduranceVariation, 0f);
			((LWPlayer)LWArenaManager.combatManager.GetPlayer()).GetEndurance().SetLinked(enemy.GetEndurance(), playerEnduranceVariation, 0f);
		}

		// These camera events switch the scale between 1.1 (ScaleDimension) and 1
		// (ResetDimension).
		LWArenaManager.cameraManager.playerCamera.StartCinematicEvent += ResetDimension;
		LWArenaManager.cameraManager.playerCamera.OnControlledEnter += ScaleDimension;
		LWArenaManager.cameraManager.ActivateRandomCameraEvent += ResetDimension;
		LWArenaManager.cameraManager.ActivatePlayerCameraEvent += ScaleDimension;

		// Instantiate ranged weapon.
		if (rangedWeaponPrefab != null)
		{
			GameObject rangedWeaponInstance = Instantiate(rangedWeaponPrefab) as GameObject;
			rangedWeapon = rangedWeaponInstance.GetComponent<LWInteractiveRangedWeapon>();
			rangedWeapon.transform.parent = rangedWeaponMountPoint;
			rangedWeapon.transform.localPosition = Vector3.zero;
			rangedWeapon.transform.localRotation = Quaternion.identity;
		}

		// Manages the scabbard and quiver behaviours.
		if (rangedWeaponType == LWDarkLoneWolfRangedWeaponType.KNIVES || rangedWeaponType == LWDarkLoneWolfRangedWeaponType.NONE)
		{
			// Disables quiver.
			quiver.gameObject.SetActive(false);
		}
		else if (rangedWeaponType == LWDarkLoneWolfRangedWeaponType.CROSSBOW)
		{
			// Disables scabbard.
			scabbard.gameObject.SetActive(false);
		}

		if (swordOfTheSunPrefab != null)
		{
			GameObject swordOfTheSunInstance = Instantiate(swordOfTheSunPrefab) as GameObject;
			swordOfTheSun = swordOfTheSunInstance.transform;
			swordOfTheSun.parent = swordOfTheSunMountPoint;			// Sword of the Sun gameObject follows the weapon transforms.
			swordOfTheSun.localPosition = Vector3.zero;
			swordOfTheSun.localRotation = Quaternion.identity;

			Color initialColor = new Color(1f, 1f, 1f, 0f);			// Alpha to 0 for weapon skill initial setting.

			// Renderer.material gives this renderer its own material instance, so the color and
			// emission set here affect only this sword and not the shared asset.
			swordOfTheSunMaterial = swordOfTheSun.GetComponentInChildren<MeshRenderer>().material;
			swordOfTheSunMaterial.SetColor("_Color", initialColor);			// Alpha to 0 for weapon skill initial setting.
			swordOfTheSunMaterial.SetFloat("_Emission", swordOfTheSunEmission);

			// Gets references for Sword Of The Sun particles.
			swordOfTheSunFireFx = swordOfTheSun.transform.FindChild("Sword_SmrSwrd_Fx").GetComponentsInChildren<ParticleSystem>();

			// Sword of the sun storm fx instance.
			GameObject swordOfTheSunStormFxInstance = Instantiate(swordOfTheSunStormFxPrefab) as GameObject;
			swordOfTheSunStormFx = swordOfTheSunStormFxInstance.GetComponent<LWGfx>();
			// The storm fx follows the enemy. The explosion fx below stays unparented and is moved
			// onto the target locator each time it plays.
			swordOfTheSunStormFx.transform.parent = enemy.transform;

			// Sword of the sun storm fx instance.
			GameObject swordOfTheSunStormExplosionFxInstance = Instantiate(swordOfTheSunStormExplosionFxPrefab) as GameObject;
			swordOfTheSunStormExplosionFx = swordOfTheSunStormExplosionFxInstance.GetComponent<LWGfx>();
		}

		// When there is a real Dark Lone Wolf in scene, set clones as illusions.
		foreach (LWFighter combatLoneWolf in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Every enemy in combat must carry this component, or GetComponent returns null here.
			// This enemy takes Health, Endurance and Kai from the first non-illusion found and
			// freezes its own updaters.
			if (combatLoneWolf.GetComponent<LWDarkLoneWolfHandlers>().isIllusion == false)
			{
				enemy.enemyState.Health = combatLoneWolf.GetHealth();
				enemy.enemyState.Endurance = combatLoneWolf.GetEndurance();
				enemy.enemyState.Kai = combatLoneWolf.GetKai();

				// Freeze updaters.
				enemy.healthUpdater.Freeze();
				enemy.enduranceUpdater.Freeze();
				enemy.kaiUpdater.Freeze();

				break;
			}
		}
		
		// When the enemy entry combat as an illusion of another Dark Lone Wolf.
		if (LWArenaManager.combatManager.GetEnemyCount() >= 1)
		{
			// Overrive introIdle.
			enemy.skipIntro = true;
			// Later arrivals start at ScaleDimension's 1.1 scale.
			ScaleDimension();
		}
		
		// Set weapons color.
		enemy.mainWeapon.GetComponentInChildren<Renderer>().material.SetColor("_Color", weaponsColor);
		
		if (enemy.secondaryWeapon != null)
			enemy.secondaryWeapon.GetComponentInChildren<Renderer>().material.SetColor("_Color", weaponsColor);
		
		// After the ranged type check only one of the quiver and scabbard is still active, so only
		// that one is tinted.
		if (quiver.gameObject.activeSelf)
			quiver.GetComponentInChildren<Renderer>().material.SetColor("_Color", weaponsColor);
		
		if (scabbard.gameObject.activeSelf)
			scabbard.GetComponentInChildren<Renderer>().material.SetColor("_Color", weaponsColor);
		
		if (rangedWeapon != null)
			rangedWeapon.GetComponentInChildren<Renderer>().material.SetColor("_Color", weaponsColor);

		// Pass to LoneWolfFX the materials affected by the FX.
		GetComponent<LoneWolfFX>().Init(null, swordOfTheSunMaterial);

		// Obtains the renderers to be dissolved, excluding the particles ones. 
		Renderer[] renderers = enemy.GetComponentsInChildren<Renderer>();
		List<Renderer> renderersToDissolve = new List<Renderer>();
		
		foreach (Renderer currentRender in renderers)
		{
			// Particle renderers are left out so the dissolve animator never receives them.
			if (currentRender.GetComponent<ParticleSystem>() == null)
			{
				renderersToDissolve.Add(currentRender);
			}	
		}

		enemy.dissolveAnimator.SetRenderers(renderersToDissolve);
	}
	
	void Start ()
	{
		// Enables the rim glow.
		StartCoroutine(StartRimFxNextFrame());
		LWArenaManager.combatManager.NotifyTarget(enemy, "BlockFinishing");

		// Overrides Health OnFinished event.
		if (isIllusion == false)
		{
			// This assigns rather than adds, replacing whatever OnFinished held, and it does so
			// only on the real enemy, whose death then dissolves every ally.
			enemy.enemyState.Health.OnFinished = new System.Action(OnDarkLoneWolfHealthFinished);
		}
		// Ilussions are not visible during spawn animation.
		else
		{
			// isIllusion is set only in OnIllusionSet, so this branch needs that to have run
			// before Start. IllusionAnimation makes the illusion visible again.
			enemy.SetVisible(false);
		}
	}

	private void OnDarkLoneWolfHealthFinished ()
	{
		enemy.OnHealthFinished();

		// Dissolve animation for all illusions.
		List<LWFighter> enemyAllies = LWArenaManager.combatManager.GetEnemyAllies(enemy);

		foreach (LWFighter enemyAlly in enemyAllies)
		{
			// Every ally must carry this component, or GetComponent returns null here.
			enemyAlly.GetComponent<LWDarkLoneWolfHandlers>().Dissolve();
		}
	}

	/*** GO TO MIND BLAST ***/
	private void DarkLoneWolfEndGoToMindBlast ()
	{
		// Stop technique fx.
		if (enemy.currentTechnique.GfxDescs.Length > 0)
		{
			enemy.StopAllGfx(enemy.currentTechnique.GfxDescs[0].gfx);
		}
		
		LWArenaManager.combatManager.NotifyTarget(enemy, "BeginMindBlastDefense");

		// Immunity is checked again here because CanDoMindBlast skips it on the first execution.
		// An immune target ends the technique without starting the child technique.
		if (enemy.Target.MindBlastImmune() == false)
		{
			// Dark lone wolf deploys mind blast.
			enemy.StartTechnique(enemy.currentTechnique.ChildTechniques[0], true, true);
		}
		else
		{
			// Show equipment and finish technique without deploy the mind blast.
			enemy.ShowStandardEquipment();
			enemy.FinishTechnique();
		}
	}

	/// ******************** RIM FX ******************** ///
	
	/*** ENABLE RIM GLOW ***/
	protected IEnumerator StartRimFxNextFrame ()
	{
		// Defers StartFrenzyFx by one frame past Start.
		yield return null;
		GetComponent<FrenzyFx>().StartFrenzyFx(0);
	}

	/// *************** BUFFS ******************* ///

	void ActivateBuffsFromTimeLine ()
	{
		// Activates the buff.
		if (enemy.currentTechnique.Debuff != BuffId.NONE)
		{
			enemy.AddBuff(enemy.GetBuffByType(enemy.currentTechnique.Debuff), true);
		}
	}

	/// **************** CAMERAS ******************** ///

	void ScaleDimension ()
	{
		transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);	
	}

	void ResetDimension()
	{
		transform.localScale = new Vector3(1f, 1f, 1f);
	}

	/// **************** DAMAGE ******************** ///

	void DamageEnemy ()
	{
		enemy.DamagePlayer();
	}

	void DamageAll ()
	{
		enemy.DamagePlayer();
	}

	/// ********************* RANGED WEAPON ********************* ///

	void Shoot ()
	{
		rangedWeapon.AddShotDescriptor(enemy.Target, 1f, 0f, enemy.currentTechnique.Debuff == BuffId.BURNING);
		rangedWeapon.Shoot(new ProjectileEvent(OnProjectileHit));
	}

	void OnProjectileHit (LWProjectile projectile)
	{
		// A projectile landing on a dead target does nothing, not even damage.
		if (projectile.Target.IsDead() == false)
		{
			enemy.NotifyAttack();

			if (projectile.IsExplosive)
			{
				enemy.ActivateGfxInPosition(enemy.currentTechnique.GfxDescs[0].gfx, projectile.transform.position);
			}

			// A parry is reported only when the shot is not a mortal attack. Damage is dealt
			// either way.
			if (projectile.Target.skirmishData.defenseData.responseType == AttackResponseType.PARRY &&
			    !projectile.Target.skirmishData.defenseData.isMortalAttack)
			{
				NotifyParryToFighter(projectile.Target);
			}	
			
			enemy.DamagePlayer();
		}
	}

	/*
	 * Set the transform's mount point.
	 * For example: set the objectTransform of a weapon to weaponMountPoint.
	 * The resetTransform argument allows you to back the position and rotation 
	 * values of the objectTransform to zero and identity respectively.  
	 */
	private void SetMountPoint (Transform objectTransform, Transform mountPoint, bool resetTransform = true)
	{
		objectTransform.parent = mountPoint;
		if (resetTransform)
		{
			objectTransform.localPosition = Vector3.zero;
			objectTransform.localRotation = Quaternion.identity;
		}
	}
	
	/// <summary>
	/// rangedWeapon exists only when rangedWeaponPrefab was set in Awake. The ranged attack methods
	/// use it without a check.
	/// </summary>
	void StartRangedAttack ()
	{
		EquipRangedWeapon();
		rangedWeapon.PrepareShoot();
	}

	/// <summary>
	/// Reverses StartRangedAttack by restoring equipment and remounting the weapon at
	/// rangedWeaponMountPoint before finishing.
	/// </summary>
	void EndRangedAttack ()
	{
		enemy.ShowStandardEquipment();

		// Reset the ranged weapon mount point.
		SetMountPoint(rangedWeapon.transform, rangedWeaponMountPoint);
		rangedWeapon.Unset();
		enemy.FinishTechnique();
	}

	void EquipRangedWeapon ()
	{
		enemy.HideStandardEquipment();
		SetMountPoint(rangedWeapon.transform, enemy.mainHandSlot);
	}

	/// ************************ PARRY ************************ ///
	
	private void NotifyParryToFighter (LWFighter fighter)
	{
		fighter.OnParryNotification();
	}

	/// ***************** LOOP FX ******************* ///

	void ActivateHealing ()
	{
		// Cure and deactivate gfx after a while.
		enemy.ActivateGfx(enemy.currentTechnique.GfxDescs[0].gfx);
		
		// Increases the health to enemy.
		int healthToHeal = Mathf.RoundToInt(enemy.enemyState.Health.MaxValueMod - enemy.enemyState.Health.Value);
		// Heals back to MaxValueMod. With MaxValueMod 1200 and Value 734.6, the difference 465.4
		// rounds to 465. Mathf.RoundToInt sends halves to the even integer, so 464.5 gives 464.
		enemy.enemyState.Health.Increase(healthToHeal);
		LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(enemy.headTransform, enemy.headTransform.position.y, Mathf.RoundToInt(healthToHeal)); // Shows the gui label-text with the healed amount.
		
		// Increases the endurance to enemy.
		int enduranceToHeal = Mathf.RoundToInt(enemy.enemyState.Endurance.MaxValueMod - enemy.enemyState.Endurance.Value);
		enemy.enemyState.Endurance.Increase(enduranceToHeal);
	}

	void DeactivateHealing ()
	{
		// Stop gfx.
		enemy.StopLoopingGfx(enemy.currentTechnique.GfxDescs[0].gfx);
	}

	void StartHealing ()
	{
		enemy.HideStandardEquipment();
		enemy.PauseActiveBuffs();
	}

	void EndHealing ()
	{
		enemy.ShowStandardEquipment();
		enemy.ResumeActiveBuffs();
		enemy.FinishTechnique();
	}

	/// ***************** WEAPON SKILL ******************* ///

	/*
	 * Called when the weapon skill buff is set.
	 */
	private void OnWeaponSkillSet (LWFighter.OnSetHandlerArgs args)
	{
		// Set and Unset must come in pairs. A second Set without an Unset would attach these
		// handlers twice.
		enemy.OnShowStandardEquipment += new System.Action(OnWeaponSkillShowStandardEquipment);
		enemy.OnHideStandardEquipment += new System.Action(OnWeaponSkillHideStandardEquipment);

		enemy.AddModifierSet("WeaponSkill", weaponSkillModifierSet);

		// Check enemy techniques to add weapon skill modifier set.
		foreach (LWEnemySpecialTechnique enemyTechnique in enemy.enemyState.SpecialTechniques)
		{
			// Weapon skill modifiers will only be added to techniques tagged as main-hand attack.
			if (enemyTechnique.technique.HasTag(LWItemTechniqueTags.Attack) &&
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.MainHand_Attack))
			{
				AddWeaponSkillModifiersToTechnique(enemyTechnique.technique);
			}

			// Weapon skill vs. traps.
			if (enemyTechnique.technique.HasTag(LWItemTechniqueTags.Offhand_Attack) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Ranged_Attack) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Mind_Blast) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Healing))
			{
				// While the skill is on, these techniques can't be picked. Unset makes them
				// selectable again whatever they were before Set.
				enemyTechnique.selectable = false;
			}
		}

		// Weapon skill vs. clash.
		AddWeaponSkillModifiersToTechnique(enemy.enemyState.CounterAttackFromClashTechnique);
		// Weapon skill vs. dodge.
		AddWeaponSkillModifiersToTechnique(enemy.enemyState.CounterAttackFromDodgeTechnique);
		
		TurnOnWeaponSkill();

		LWBuff weaponSkillBuff = args.buff;

		enemy.ActivateGfx(weaponSkillBuff.gfxDescriptors[0].gfx);
		enemy.buffImmunities.Add(BuffId.DISARMED);
	}

	/*
	 * Called when the weapon skill buff is unset.
	 */
	private void OnWeaponSkillUnset ()
	{
		// A fresh delegate for the same method and target compares equal, so these removals detach
		// the handlers added in Set.
		enemy.OnShowStandardEquipment -= new Action(OnWeaponSkillShowStandardEquipment);
		enemy.OnHideStandardEquipment -= new Action(OnWeaponSkillHideStandardEquipment);

		enemy.RemoveModifierSet("WeaponSkill");
		
		foreach (LWEnemySpecialTechnique enemyTechnique in enemy.enemyState.SpecialTechniques)
		{
			if (enemyTechnique.technique.HasTag(LWItemTechniqueTags.Attack) &&
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.MainHand_Attack))
			{
				RemoveWeaponSkillModifiersFromTechnique(enemyTechnique.technique);
			}

			if (enemyTechnique.technique.HasTag(LWItemTechniqueTags.Offhand_Attack) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Ranged_Attack) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Mind_Blast) ||
			    enemyTechnique.technique.HasTag(LWItemTechniqueTags.Healing))
			{
				enemyTechnique.selectable = true;
			}
		}

		// Weapon skill vs. clash.
		RemoveWeaponSkillModifiersFromTechnique(enemy.enemyState.CounterAttackFromClashTechnique);
		// Weapon skill vs. dodge.
		RemoveWeaponSkillModifiersFromTechnique(enemy.enemyState.CounterAttackFromDodgeTechnique);

		// The handler was unsubscribed above, so it is called directly to fade the shading off and
		// stop the buff gfx. It expects GetActiveBuffByType to still find the WEAPON_SKILL buff at
		// this point.
		OnWeaponSkillHideStandardEquipment();

		enemy.buffImmunities.Remove(BuffId.DISARMED);
	}

	private void AddWeaponSkillModifiersToTechnique (LWItemTechnique technique)
	{
		// The set is keyed by "WeaponSkill" and child techniques are walked recursively, so
		// removal must use the same key and the same walk.
		technique.ModifierManager.AddModifierSet("WeaponSkill", weaponSkillModifierSet);
		
		// Recursive function.
		foreach (LWItemTechnique currentTechnique in technique.ChildTechniques)
		{
			AddWeaponSkillModifiersToTechnique(currentTechnique);
		}
	}

	private void RemoveWeaponSkillModifiersFromTechnique (LWItemTechnique technique)
	{
		technique.ModifierManager.RemoveModifierSet("WeaponSkill");

		// Recursive function.
		foreach (LWItemTechnique currentTechnique in technique.ChildTechniques)
		{
			RemoveWeaponSkillModifiersFromTechnique(currentTechnique);
		}
	}

	private void OnWeaponSkillShowStandardEquipment ()
	{
		TurnOnWeaponSkill();

		LWBuff weaponSkillBuff = enemy.GetActiveBuffByType(BuffId.WEAPON_SKILL);

		enemy.ActivateGfx(weaponSkillBuff.gfxDescriptors[0].gfx);
	}

	/*
	 * Called when the standard equipment is hidden.
	 */
	private void OnWeaponSkillHideStandardEquipment ()
	{
		TurnOffWeaponSkill();

		LWBuff weaponSkillBuff = enemy.GetActiveBuffByType(BuffId.WEAPON_SKILL);
		
		enemy.StopLoopingGfx(weaponSkillBuff.gfxDescriptors[0].gfx);
	}

	private void OnWeaponSkillResume ()
	{
		TurnOnWeaponSkill();
		
		LWBuff weaponSkillBuff = enemy.GetActiveBuffByType(BuffId.WEAPON_SKILL);
		
		enemy.ActivateGfx(weaponSkillBuff.gfxDescriptors[0].gfx);
	}

	private void OnWeaponSkillPause ()
	{
		TurnOffWeaponSkill();
		
		LWBuff weaponSkillBuff = enemy.GetActiveBuffByType(BuffId.WEAPON_SKILL);
		
		enemy.StopLoopingGfx(weaponSkillBuff.gfxDescriptors[0].gfx);
	}

	public void TurnOnWeaponSkill ()
	{
		// Turn on weapon skill shading.
		enemy.mainWeapon.GetComponent<LWWeaponSkillFx>().FadeToWeaponskillSettings(1f);
	}

	public void TurnOffWeaponSkill ()
	{
		// Turn off weapon skill shading.
		enemy.mainWeapon.GetComponent<LWWeaponSkillFx>().FadeToDefaultShaderSettings(1f);
	}

	/// ***************** MIND BLAST ******************* ///

	private void CanDoMindBlast ()
	{
		// Check if the enemy has enough health and the target is not stunned.
		enemy.canExecuteSpecialTechnique = (EnoughHealthToAttack() && enemy.Target.HasBehaviour(BuffId.STUNNED) == false);

		// First mind blast doesn't have mind blast immunity check.
		if (enemy.canExecuteSpecialTechnique && !firstMindBlastExecution)
		{
			// Check mind blast immunity.
			enemy.canExecuteSpecialTechnique = (enemy.Target.MindBlastImmune() == false);
		}
	}

	/* 
	 * Start goto mind blast animation.
	 */
	private void StartToMindBlast ()
	{
		enemy.HideStandardEquipment();
		enemy.PauseActiveBuffs();

		// Set other enemies in cooldown.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Excludes the initiator.
			if (combatantEnemy != enemy)
			{
				LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;
				// Every other enemy must have a Mind_Blast special technique, because this lookup
				// is not null-checked.
				combatantEnemyReference.PlayTechniqueCooldown(combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Mind_Blast).technique, true);
			}
		}
	}
	
	/*
	 * End goto mind blast animation.
	 */
	private void EndGoToMindBlast ()
	{
		// First mind blast execution.
		firstMindBlastExecution = false;
	}

	/// <summary>
	/// resetTransform arrives as an int. 0 keeps the sword's current local offset under the hand
	/// slot, and any other value zeroes it.
	/// </summary>
	private void EquipSwordOfTheSun (int resetTransform)
	{
		// Reset the sword of the sun mount point if resetTransform is not 0.
		SetMountPoint(swordOfTheSun, enemy.mainHandSlot, resetTransform != 0);
	}

	/* 
	 * Start sword of the sun attack.
	 */
	private void SwordOfTheSunAttackStart ()
	{
		enemy.HideStandardEquipment();
		enemy.PauseActiveBuffs();

		// Set other enemies in cooldown.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Excludes the initiator.
			if (combatantEnemy != enemy)
			{
				LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;
				// Every other enemy must have a DarkLoneWolf_WindBlade special technique, because
				// this lookup is not null-checked.
				combatantEnemyReference.PlayTechniqueCooldown(combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DarkLoneWolf_WindBlade).technique, true);
			}
		}
	}

	/*
	 * End sword of the sun attack.
	 */
	private void SwordOfTheSunAttackEnd ()
	{
		enemy.ResumeActiveBuffs();
		enemy.ShowStandardEquipment();

		// Reset the sword mount point.
		SetMountPoint(swordOfTheSun, swordOfTheSunMountPoint);
	}

	public void PlaySwordOfTheSunFireFx ()
	{
		foreach (ParticleSystem fireFx in swordOfTheSunFireFx)
		{
			fireFx.Play();
		}
	}

	public void StopSwordOfTheSunFireFx ()
	{
		foreach (ParticleSystem fireFx in swordOfTheSunFireFx)
		{
			fireFx.Stop();
		}
	}

	public void PlaySwordOfTheSunSunStormFx()
	{
		GoToTargetFX[] targetFX = swordOfTheSunStormFx.GetComponentsInChildren<GoToTargetFX>();

		foreach (GoToTargetFX currentFX in targetFX)
		{
			currentFX.Play(enemy.Target.GetGfxLocator(currentFX.targetLocator));
		}

		swordOfTheSunStormFx.Execute();
	}

	public void PlaySwordOfTheSunStormExplosionFx()
	{
		// Moves the unparented explosion fx onto the target's named locator before each play.
		swordOfTheSunStormExplosionFx.transform.position = enemy.Target.GetGfxLocator(swordOfTheSunStormExplosionFxLocator).position;

		swordOfTheSunStormExplosionFx.Execute();
	}
	
	/// ***************** ELIXIRS ******************* ///
	
	private void OnElixirPaused (LWBuff buff)
	{
		OnElixirUnset();
	}
	
	private void OnElixirResumed (LWBuff buff)
	{
		ActivateLoopElixirGfx();
	}
	
	/// ***************** CREATE ILLUSIONS ******************* ///

	private void CanCreateIllusions ()
	{
		// Only the real enemy, fighting alone with every enemy instantiated, may create illusions.
		// Once illusions exist the count is above 1, so this stays false.
		enemy.canExecuteSpecialTechnique = (!isIllusion && LWArenaManager.combatManager.GetEnemyCount() == 1 && LWArenaManager.combatManager.AllEnemiesInstantiated());
	}

	private void CreateIllusions ()
	{
		// Makes all illusions appear in the map.
		LWArenaManager.combatManager.AddSpecialCombatSession(GetComponent<LWSpecialSession>().GetCombatSession(), BuffId.ILLUSION);
		enemy.ActivatePlayerCamera();
		
		// The Player defensive system will use the lowest enemy cooldown, so
		// it will have a more longer duration when is attacking.
		enemy.PlayIdleAnimation(true);

		// Reset tactical time.
		// Player can fall in a nasty loop.
		enemy.tacticalTime.ResetCooldown(true);

		StartCoroutine(IllusionAnimation());
	}

	public void StartIllusionDissolve ()
	{
		enemy.PlaySound("sfx_dark_lonewolf_create_illusions_02");
		enemy.dissolveAnimator.FadeOut();
		StopDarkAuraGfxs();
	}

	// Since this technique is also "executed" by the illusions, do not call this method directly.
	public void StopDarkAuraGfxs ()
	{
		enemy.StopLoopingGfx("DarkEnergyAura_left_foot_fx");
		enemy.StopLoopingGfx("DarkEnergyAura_left_knee_fx");
		enemy.StopLoopingGfx("DarkEnergyAura_pelvis_fx");
		enemy.StopLoopingGfx("DarkEnergyAura_right_foot_fx");
		enemy.StopLoopingGfx("DarkEnergyAura_right_knee_fx");
		enemy.StopLoopingGfx("DarkLonewolf_Eyes_Fx");
		enemy.PauseActiveBuffs();
	}

	public void PlayDarkAuraGfxs ()
	{
		enemy.ActivateGfx("DarkEnergyAura_left_foot_fx");
		enemy.ActivateGfx("DarkEnergyAura_left_knee_fx");
		enemy.ActivateGfx("DarkEnergyAura_pelvis_fx");
		enemy.ActivateGfx("DarkEnergyAura_right_foot_fx");
		enemy.ActivateGfx("DarkEnergyAura_right_knee_fx");
		enemy.ActivateGfx("DarkLonewolf_Eyes_Fx");
	}

	IEnumerator IllusionAnimation ()
	{
		// The enemy list below is read one frame after AddSpecialCombatSession in CreateIllusions.
		yield return null;
		
		// Create a list to store DissolveAnimator references.
		List<DissolveAnimator> dissolveAnimators = new List<DissolveAnimator>(3);

		// Makes all enemies in the fight appear.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Makes fighter visible.
			(combatantEnemy as LWEnemy).SetVisible(true);

			dissolveAnimators.Add((combatantEnemy as LWEnemy).dissolveAnimator);
			(combatantEnemy as LWEnemy).dissolveAnimator.FadeIn();
		}

		enemy.PlaySound("sfx_dark_lonewolf_create_illusions_03");
		enemy.PlaySound("sfx_dark_lonewolf_create_illusions_04");

		enemy.ShowGui();
		if (LWArenaManager.combatManager.GetPlayer().HasSixthSense())
			enemy.gui.ShowCooldownAnimation();

		// Wait until appear animation is finished.
		bool dissolveAnimationFinished = false;

		// All fighters are visible?
		while (!dissolveAnimationFinished)
		{
			// This polls every frame until every animator reports Done. If one never does, the
			// coroutine never reaches ResumeActiveBuffs and FinishTechnique.
			dissolveAnimationFinished = true;

			foreach (DissolveAnimator dissolveAnimator in dissolveAnimators)
			{
				if (dissolveAnimator.state != DissolveAnimator.State.Done)
					dissolveAnimationFinished = false;
			}

			if (!dissolveAnimationFinished)
				yield return null;
		}

		// Activate dark aura in all enemies when appear animation is finished.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			combatantEnemy.GetComponent<LWDarkLoneWolfHandlers>().PlayDarkAuraGfxs();
		}

		// Restore all behaviours.
		enemy.ResumeActiveBuffs();
		enemy.FinishTechnique();
	}

	private void OnIllusionSet ()
	{
		isIllusion = true;
		enemy.invulnerableToDebuffs = true;

		// Subscribe event.
		LWEnemy.OnEnemyDamageEvent += new EnemyEvent(OnIllusionDamage);

		// In the case that the Dark Lone Wolf is an illusion and
		// there are 3 enemies in combat, mix up enemies to be the real.
		if (LWArenaManager.combatManager.GetEnemyCount() == 3)
		{
			// MixUpEnemies runs only when the count is exactly 3.
			MixUpEnemies();
		}

		// Shares cooldowns with fighters references.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;

			// Cooldowns are copied only from real enemies. For each tagged technique a real enemy
			// has in cooldown, the same technique starts its cooldown on this illusion. The
			// illusion must have that technique too, since its own lookup is not null-checked.
			if (!combatantEnemyReference.GetComponent<LWDarkLoneWolfHandlers>().isIllusion)
			{
				LWEnemySpecialTechnique enemySpecialTechnique;

				// Loops all special enemy techniques to start cooldowns.
				enemySpecialTechnique = combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Weapon_Skill);

				// Check if the current enemy had this special attack.
				if (enemySpecialTechnique != null)
				{
					// Activate Weapon skill cooldown in illusions.
					if (combatantEnemyReference.IsTechniqueInCooldown(enemySpecialTechnique.technique))
					{
						enemy.PlayTechniqueCooldown(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Weapon_Skill).technique, true);
					}
				}

				enemySpecialTechnique = combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Mind_Blast);

				// Check if the current enemy had this special attack.
				if (enemySpecialTechnique != null)
				{
					// Activate Mind blast cooldown in illusions.
					if (combatantEnemyReference.IsTechniqueInCooldown(enemySpecialTechnique.technique))
					{
						enemy.PlayTechniqueCooldown(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Mind_Blast).technique, true);
					}
				}

				enemySpecialTechnique = combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DarkLoneWolf_WindBlade);

				// Check if the current enemy had this special attack.
				if (enemySpecialTechnique != null)
				{
					// Activate Sword of the Sun attack in illusions.
					if (combatantEnemyReference.IsTechniqueInCooldown(enemySpecialTechnique.technique))
					{
						enemy.PlayTechniqueCooldown(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DarkLoneWolf_WindBlade).technique, true);
					}
				}

				enemySpecialTechnique = combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Offhand_Attack);

				// Check if the current enemy had this special attack.
				if (enemySpecialTechnique != null)
				{
					// Activate Offhand attack in illusions.
					if (combatantEnemyReference.IsTechniqueInCooldown(enemySpecialTechnique.technique))
					{
						enemy.PlayTechniqueCooldown(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Offhand_Attack).technique, true);
					}
				}
			}
		}
		
		// Hides dark aura activated in previous setup.
		StopDarkAuraGfxs();
	}
	
	private void OnIllusionUnset ()
	{
	}

	private void MixUpEnemies ()
	{
		LWArenaManager.combatManager.MixUpEnemies(false);
	}

	/// <summary>
	/// OnEnemyDamageEvent is static, so every subscribed illusion runs this for damage to any
	/// enemy. It reacts only when the damaged fighter is this illusion or the real Dark Lone Wolf,
	/// so a hit on another illusion does nothing here.
	/// </summary>
	private void OnIllusionDamage (LWFighter enemyDamaged)
	{
		// Checks if the damaged enemy is this illusion or the real dark lone wolf.
		if (enemyDamaged == enemy || !enemyDamaged.GetComponent<LWDarkLoneWolfHandlers>().isIllusion)
		{
			// Each qualifying hit counts toward numDamages and clears this enemy's
			// damagePointsTaken, even when the hit landed on the real Dark Lone Wolf. Removing
			// Dissolve from OnIdleEnter before adding it keeps a single subscription however many
			// hits arrive.
			numDamages++;
			enemy.skirmishData.defenseData.damagePointsTaken = 0f;

			// When the wolf deals first attack.
			if (numDamages == 1 && LWArenaManager.combatManager.IsAttackerWolf())
			{
				(LWArenaManager.combatManager.GetWolf() as LWWolf).OnAttackFinished += new Action(Dissolve);
			}
			// Otherwise, dissolve when the player returns to idle.
			else 
			{
				(enemy.Target as LWPlayer).OnIdleEnter -= new System.Action(Dissolve);
				(enemy.Target as LWPlayer).OnIdleEnter += new System.Action(Dissolve);
			}
		}
	}

	/// <summary>
	/// Ends one illusion. It silences and locks the illusion, detaches every Dissolve and damage
	/// subscription whichever path added them, and starts the Create Illusions cooldown on the real
	/// enemies.
	/// </summary>
	private void Dissolve ()
	{
		enemy.PlaySound("sfx_dark_lonewolf_create_illusions_02");
		enemy.DeactivateActiveBuffsDebuffs();
		StopDarkAuraGfxs();
		enemy.skeletonCollider.enabled = false;
		
		LWArenaManager.combatManager.Lock(enemy);

		// Unsubscribe events.
		(enemy.Target as LWPlayer).OnIdleEnter -= new System.Action(Dissolve);
		(LWArenaManager.combatManager.GetWolf() as LWWolf).OnAttackFinished -= new System.Action(Dissolve);
		LWEnemy.OnEnemyDamageEvent -= new EnemyEvent(OnIllusionDamage);
		enemy.StartDissolve();

		// Disables create illusions technique.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			if (!combatantEnemy.GetComponent<LWDarkLoneWolfHandlers>().isIllusion)
			{
				LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;
				combatantEnemyReference.PlayTechniqueCooldown(combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DarkLoneWolf_CreateIllusions).technique, true);
			}
		}
	}

	/// ***************** DRINK ELIXIR ******************* ///
	
	/*
	 * Show the elixir that the enemy drinks.
	 */
	public void ShowElixir (string name)
	{
		EnemyItem enemyItem = enemy.GetEnemyItem(name);
		BeltItemFX beltItemFX = enemyItem.item.GetComponent<BeltItemFX>();

		// Any name other than "elixir_oede" gets the Adgana color.
		elixirColor = (name == "elixir_oede") ? elixirOedeColor : elixirAdganaColor;

		beltItemFX.OnShow(elixirColor);
		
		enemyItem.item.gameObject.SetActive(true);
	}
	
	/*
	 * Hide the elixir that the enemy drinks.
	 */
	public void HideElixir (string name)
	{
		EnemyItem enemyItem = enemy.GetEnemyItem(name);
		BeltItemFX beltItemFX = enemyItem.item.GetComponent<BeltItemFX>();
		
		if (beltItemFX != null)
		{
			beltItemFX.OnHide();
		}
		
		enemyItem.item.gameObject.SetActive(false);
	}
	
	// Call this method instead the default ActivateGfx for the elixir effects.
	private void ActivateElixirGfx (string gfx)
	{
		// Creates the drink gfx.
		LWColorizeDrinkGfx drinkGfxReference = enemy.GetGfx(gfx).GetComponent<LWColorizeDrinkGfx>();
		
		if (drinkGfxReference != null)
		{
			drinkGfxReference.SetColor(elixirColor);
		}
		
		enemy.ActivateGfx(gfx);
	}
	
	private void ActivateLoopElixirGfx ()
	{
		ActivateElixirGfx("DarkLonewolf_Refill_Elixir_Fx");

		enemy.GetGfx("DarkLonewolf_Refill_Elixir_Fx").GetComponent<EnableOnIdleFx>().enabled = true;
	}
	
	private void OnElixir02Set (LWFighter.OnSetHandlerArgs args)
	{
		// Removes poisoned debuff and the elixir has no effect and not set.
		foreach (LWBuff currentBuff in enemy.ActiveDebuffs)
		{
			if (currentBuff.id == BuffId.POISONED)
			{	
				enemy.RemoveDebuff(currentBuff, true);
				// Only the first POISONED debuff is removed. Returning right away means the loop
				// never continues over ActiveDebuffs after it changes, and in that case the refill
				// gfx is not started.
				return;
			}
		}
		
		ActivateLoopElixirGfx();
	}
	
	private void OnElixir03Set (LWFighter.OnSetHandlerArgs args)
	{
		// Removes hemorrhage debuff and the elixir has no effect and not set.
		for (int i = 0; i < enemy.ActiveDebuffs.Count; i++)
		{
			LWBuff currentBuff = enemy.ActiveDebuffs[i];
			
			// Same rule as OnElixir02Set: only the first BLEEDING or HEMORRHAGE debuff is removed,
			// and the gfx is then skipped.
			if (currentBuff.id == BuffId.BLEEDING || currentBuff.id == BuffId.HEMORRHAGE)
			{
				enemy.RemoveDebuff(currentBuff, true);
				return;
			}
		}
		
		ActivateLoopElixirGfx();
	}
	
	private void OnElixirUnset ()
	{
		enemy.StopLoopingGfx("DarkLonewolf_Refill_Elixir_Fx");

		enemy.GetGfx("DarkLonewolf_Refill_Elixir_Fx").GetComponent<EnableOnIdleFx>().enabled = false;
	}
	
	private void EndDrinkElixir ()
	{
		enemy.ShowMainWeapon();
		enemy.FinishTechnique();
	}

	/// ***************** SPECIAL CONDITIONS ******************* ///

	private void CanDoHealing ()
	{
		// Check conditions to use healing.
		enemy.canExecuteSpecialTechnique = (enemy.GetHealth().Amount < healingThreshold);
	}

	/// <summary>
	/// Illusions never drink Oede. The real enemy may drink it when poisoned or below
	/// healingThreshold, but not while any ally already has ELIXIR_02 active.
	/// </summary>
	private void CanDrinkElixirOede ()
	{
		// Check conditions to use elixir oede.
		enemy.canExecuteSpecialTechnique = (!isIllusion && ((enemy.HasActiveDebuff(BuffId.POISONED)) || (enemy.GetHealth().Amount < healingThreshold)));

		// Exits if the technique is not executable.
		if (!enemy.canExecuteSpecialTechnique)
		{
			return;
		}

		// Check if any ally (including illusions) has elixir 02 active.
		List<LWFighter> enemyAllies = LWArenaManager.combatManager.GetEnemyAllies(enemy);

		foreach (LWFighter enemyAlly in enemyAllies)
		{
			if (enemyAlly.HasActiveBuff(BuffId.ELIXIR_02))
			{
				enemy.canExecuteSpecialTechnique = false;
				return;
			}
		}

		enemy.canExecuteSpecialTechnique = true;
	}

	private void CanDrinkElixirAdgana ()
	{
		// Check conditions to use elixir adgana.
		enemy.canExecuteSpecialTechnique = (enemy.HasActiveDebuff(BuffId.BLEEDING) || enemy.HasActiveDebuff(BuffId.HEMORRHAGE));
	}

	private void CanExecuteOffhandTechnique ()
	{
		// Check if the player is not in defensive stance or has camouflage.
		enemy.canExecuteSpecialTechnique = (!enemy.Target.isInDefensiveStance && !enemy.Target.HasActiveBuff(BuffId.CAMOUFLAGE) && EnoughHealthToAttack());
	}

	private void CanDoWeaponSkill ()
	{
		// Check if any special tecnique related to the main weapon is in cooldown.
		foreach (LWEnemySpecialTechnique enemyTechnique in enemy.enemyState.SpecialTechniques)
		{
			// Exit main-weapon cooldown check if technique is not tagged as main-hand attack.
			if (!enemyTechnique.technique.HasTag(LWItemTechniqueTags.MainHand_Attack))
			{
				continue;
			}

			// Check if this technique is active in the current enemy being checked.
			if (enemy.IsTechniqueInCooldown(enemyTechnique.technique))
			{
				// Not executable because any main-weapon related attack is in cooldown.
				enemy.canExecuteSpecialTechnique = false;
				return;
			} 
		}

		// Requires tactical time above 0.75, so exactly 0.75 fails, and no main-hand technique may
		// be in cooldown, which the loop above checks.
		enemy.canExecuteSpecialTechnique = (enemy.tacticalTime.Amount > 0.75f && EnoughHealthToAttack() &&
		                                    !enemy.HasActiveDebuff(BuffId.DISARMED));
	}

	private void WeaponSkillStart ()
	{
		// Set other enemies in cooldown.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Excludes the initiator.
			if (combatantEnemy != enemy)
			{
				LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;
				// Every other enemy must have a Weapon_Skill special technique, because this
				// lookup is not null-checked.
				combatantEnemyReference.PlayTechniqueCooldown(combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Weapon_Skill).technique, true);
			}
		}
	}

	private void CanAttackSafeley ()
	{
		enemy.canExecuteSpecialTechnique = EnoughHealthToAttack();
	}

	/// ******************* MAIN ATTACK ******************* ///

	private void CanExecuteMainAttack ()
	{
		enemy.canExecuteSpecialTechnique = (EnoughHealthToAttack() && !enemy.Target.isInDefensiveStance);
	}

	private bool EnoughHealthToAttack ()
	{
		// Strictly greater, so at exactly minHealthThreshold (500 by default) every check gated on
		// this fails.
		return (enemy.enemyState.Health.Value > minHealthThreshold);
	}

	/// ******************* OFFHAND ATTACK ******************* ///

	/* 
	 * Start offhand attack animation.
	 */
	private void OffhandAttackStart ()
	{
		// Set other enemies in cooldown.
		foreach (LWFighter combatantEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			// Excludes the initiator.
			if (combatantEnemy != enemy)
			{
				LWEnemy combatantEnemyReference = combatantEnemy as LWEnemy;
				// Every other enemy must have an Offhand_Attack special technique, because this
				// lookup is not null-checked.
				combatantEnemyReference.PlayTechniqueCooldown(combatantEnemyReference.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Offhand_Attack).technique, true);
			}
		}
	}
}
