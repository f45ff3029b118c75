/*
 * Runs one enemy's special techniques, buff modes and visual effects; most private methods are not
 * called inside the class and act as gates or steps for techniques. Each Can* method only sets
 * enemy.canExecuteSpecialTechnique from health, Kai, enemy count or target state. Enhanced
 * defense, enhanced attack and sacrifice are entered through set handlers that turn off
 * conflicting special techniques and subscribe to fighter, player and static enemy events; the
 * matching unset handlers undo the same list, so the two must stay in sync. Damage the target
 * takes while this enemy attacks builds survivalRefillPointsCounter, which SurvivalRefill pays
 * back into health and Kai when the flow effect calls it. Glow, sphere and shock effects run as
 * per-frame coroutines driven by AnimationCurves.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LWGunzarHandlers : LWEnemyHandlers
{
	/// <summary>
	/// Compared with the enemy's health Amount, not Value; the protect dodge is only tried below
	/// it.
	/// </summary>
	public float protectThreshold = 0.5f;
	public float twinBladesManaThreshold = 0.5f;
	
	/// <summary>
	/// Enhanced defense is allowed when Kai Amount is strictly above the mana threshold and health
	/// Amount strictly below the health threshold. Enhanced attack is allowed when both Amounts are
	/// at or above their thresholds.
	/// </summary>
	public float enhancedDefenseManaThreshold = 0.5f;
	public float enhancedDefenseHealthThreshold = 0.6f;
	public float enhancedAttackManaThreshold = 0.5f;
	public float enhancedAttackHealthThreshold = 0.7f;
	/// <summary>
	/// Used both ways: in enhanced defense each damage taken adds factor * damage to Kai (30 damage
	/// * 0.5 = +15), while a survival refill removes counter * factor from Kai.
	/// </summary>
	public float manaRefillFactor = 0.5f;
	/// <summary>
	/// Scales each damage amount the target takes before it is added to
	/// survivalRefillPointsCounter.
	/// </summary>
	public float survivalRefillMultiplier = 1f;
	
	[HideInInspector]
	public SurvivalFlowFx survivalFlowFx;
	public GameObject survivalFlowPrefab;
	
	/// <summary>
	/// While enhanced attack is active, these gate the attacks against Kai Value, and each damaging
	/// hit charges half of them (a cost of 20 deducts 10).
	/// </summary>
	public float quickManaCost;
	public float heavyManaCost;
	
	/// <summary>
	/// Compared with the target's health Value (not Amount); impale is allowed only strictly above
	/// it.
	/// </summary>
	public float impaleHealthThreshold = 1000f;
	
	/// <summary>
	/// Sacrifice is allowed only while Kai Amount is below this and more than one enemy is present.
	/// </summary>
	public float sacrificeThreshold = 0.35f;
	
	public Renderer armorRenderer;
	public AnimationCurve armorGlowAnimation;
	public float armorGlowSeconds;
	public float armorGlowEndValue;
	/// <summary>
	/// Read from the material in Awake and used as the unlit end of GlowArmor's lerp.
	/// </summary>
	private float armorGlowStartValue;
	/// <summary>
	/// Renderer.material gives this renderer its own material instance, so emission changes here
	/// stay on this object.
	/// </summary>
	private Material armorMaterial;
	
	public AnimationCurve weaponGlowAnimation;
	public float weaponGlowSeconds;
	public float weaponGlowEndValue;
	/// <summary>
	/// Read from the main weapon only, but GlowWeapon writes the resulting value to both weapon
	/// materials.
	/// </summary>
	private float weaponGlowStartValue;
	private Material mainWeaponMaterial;
    private Material secondaryWeaponMaterial;
	
	public AnimationCurve armorGlowPulseAnimation;
	public float armorGlowPulseSeconds;
	public float armorGlowPulseEndValue;
	private float armorGlowPulseStartValue;
	
	public AnimationCurve magicSphereAnimation;
	public float maxSphereRadius;
	public float magicSphereExplosionTime = 0.5f;
	public GameObject magicSpherePrefab;
	/// <summary>
	/// Created inactive in Awake only when magicSpherePrefab is set; ExplodeSphere turns it on for
	/// the explosion.
	/// </summary>
	private GameObject magicSphere;
	
	public LWGfx armorElectricFx;
	public LWGfx[] amuletFxs;  // Mandatory;
	
	/// <summary>
	/// Found by GameObject name in Awake, and only assigned when armorElectricFx is set.
	/// </summary>
	private LWGfx mainWeaponElectricFx;
    private LWGfx secondaryWeaponElectricFx;
    
    private LWGfx mainWeaponBloodGfx;
	
	private GunzarSacrificeFx gunzarSacrificeFx;
	
	private LWPlayer player;
	
	/// <summary>
	/// Builds up over SurvivalDamage calls and is reset to 0 only in SurvivalRefill when the enemy
	/// is alive.
	/// </summary>
	private float survivalRefillPointsCounter;
	/// <summary>
	/// Everything after base.Awake reads enemy, so that call comes first.
	/// </summary>
	private void Awake()
	{
		base.Awake();
		enemy.OnAttackNotificationHandler += OnAttackNotification;
		
		// The as-cast leaves player null if the combat manager's player is not an LWPlayer.
		player = LWArenaManager.combatManager.GetPlayer() as LWPlayer;
		
		// Takes the first SurvivalFlowFx found in the spawned prefab's hierarchy; indexing [0]
		// throws if there is none.
		survivalFlowFx = (Instantiate(survivalFlowPrefab) as GameObject).GetAllComponentsInChildren<SurvivalFlowFx>()[0];
		
		armorMaterial = armorRenderer.material;
		armorGlowStartValue = armorMaterial.GetFloat("_Emission");
		
		mainWeaponMaterial = enemy.mainWeapon.GetComponentInChildren<Renderer>().material;
        secondaryWeaponMaterial = enemy.secondaryWeapon.GetComponentInChildren<Renderer>().material;
		weaponGlowStartValue = mainWeaponMaterial.GetFloat("_Emission");
		
		LWGfx[] mainWeaponGfxs = enemy.mainWeapon.GetComponentsInChildren<LWGfx>();
		LWGfx[] secondaryWeaponGfxs = enemy.secondaryWeapon.GetComponentsInChildren<LWGfx>();
		
        // Looked up by exact GameObject name; stays null if no child gfx has that name.
        mainWeaponBloodGfx = GetWeaponGfx("BloodFx", mainWeaponGfxs);

		if (armorElectricFx != null)
		{
			mainWeaponElectricFx = GetWeaponGfx("Electric_Fx_Group", mainWeaponGfxs);
			secondaryWeaponElectricFx = GetWeaponGfx("Electric_Fx_Group", secondaryWeaponGfxs);
			StartCoroutine(PlayElectricFx());
		}
		
		if (magicSpherePrefab != null)
		{
			magicSphere = Instantiate(magicSpherePrefab) as GameObject;
			magicSphere.gameObject.SetActive(false);	
		}
	}
    
    /// <summary>
    /// Linear search returning the first gfx whose GameObject name equals name exactly, or null
    /// when none matches or the array is empty.
    /// </summary>
    private LWGfx GetWeaponGfx(string name, LWGfx[] gfxs)
    {
        foreach (var gfx in gfxs)
        {
            if (gfx.gameObject.name == name)
            {
                return gfx;
            }
        }
        return null;
    }
	
	private void Start()
	{
		base.Start();
		
		// The sphere is spawned without a parent, so it is placed here once and does not follow
		// this enemy afterwards.
		if (magicSphere != null)
		{
			magicSphere.transform.position = transform.position;
		}
		// Resolves the sacrifice effect through the first gfx descriptor of the SACRIFICE buff;
		// TryToUnsetSacrifice uses it later.
		gunzarSacrificeFx = enemy.GetGfx(enemy.GetBuffByType(BuffId.SACRIFICE).gfxDescriptors[0].gfx).GetComponentInChildren<GunzarSacrificeFx>();
	}
	
	/// <summary>
	/// Loops until the coroutine is stopped, because timer is reset to 0 each time it reaches
	/// seconds. When idle it waits 5 to 10 seconds, then starts the armor effect and checks again
	/// after 2 seconds. If the effect is still playing, it is stopped unless enhanced defense is
	/// active; in that case seconds stays at 2 and it rechecks every 2 seconds. If it has already
	/// finished, it is started again.
	/// </summary>
	private IEnumerator PlayElectricFx()
	{
		float timer = 0f;
		float seconds = Random.Range(5f, 10f);
		
		while (timer < seconds)
		{										
			yield return null;
			timer += Time.deltaTime;
			
			if (timer >= seconds)
			{
                if (armorElectricFx.IsPlaying())
                {
                    if (!enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_DEFENSE))
					{
                        armorElectricFx.StopLooping();
						seconds = Random.Range(5f, 10f);
					}
                }
                else
                {
                    armorElectricFx.Execute();
					seconds = 2;
                }	
						
				timer = 0f;
			}	
		}		
	}
    
    /// <summary>
    /// The handlers on these static events would otherwise keep a reference to this instance after
    /// it is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        LWEnemy.OnEnemyDeathEvent -= TryToUnsetSacrifice;
		LWEnemy.OnEnemyDamageEvent -= EnhancedDefenseDamage;
    }
    
    /// <summary>
    /// Applies the current technique's Debuff to this enemy itself; BuffId.NONE means nothing is
    /// applied.
    /// </summary>
    private void ActivateBuffsFromTimeLine()
    {
        if (enemy.currentTechnique.Debuff != BuffId.NONE)
        {
            enemy.AddBuff(enemy.GetBuffByType(enemy.currentTechnique.Debuff), true);
        }
    }
			
	/// <summary>
	/// Only main-hand attacks, while health Amount is below protectThreshold and at least one other
	/// non-stunned DOOM_WOLF is present, start the protect dodge and return true. The loop returns
	/// on the first wolf it finds, so this happens at most once per notification. Note that
	/// enemy.Target is notified, not the wolf.
	/// </summary>
	private bool OnAttackNotification(AttackData attackData)
	{
		if (attackData.attackTechnique != null && attackData.attackTechnique.HasTag(LWItemTechniqueTags.MainHand_Attack)
			&& enemy.GetHealth().Amount < protectThreshold)
		{
			List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
			foreach (var fighter in enemies)
			{
				if (fighter != enemy && fighter.GetType() == EnemyType.DOOM_WOLF && !fighter.HasBehaviour(BuffId.STUNNED))
				{
					LWArenaManager.combatManager.NotifyFighter(enemy.Target, "InvokeWolfProtection");
					enemy.StartTechnique(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Protect_Dodge).technique);
					return true;
				}	
			}
		}
		return false;
	}
	
	private bool OnEnhancedDefenseAttackNotification(AttackData attackData)
	{
		// Flips the sign of the incoming damage, so a hit of 30 becomes -30, and forces it to be
		// applied.
		attackData.damagePoints *= -1;				
		attackData.forceDamage = true;
		return false;
	}
	
	private void CanDoDefensiveRupture()
	{
		enemy.canExecuteSpecialTechnique = enemy.Target.isInDefensiveStance;
	}
	
	private void CanUseHorn()
	{
		// True only with fewer than 3 enemies and after every enemy has been instantiated.
		enemy.canExecuteSpecialTechnique = (LWArenaManager.combatManager.GetEnemyCount() < 3 && LWArenaManager.combatManager.AllEnemiesInstantiated());
	}
	
	private void UseHorn()
	{
		// Needs an LWSpecialSession component on this same GameObject; CallGiaks makes the
		// identical call.
		LWArenaManager.combatManager.AddSpecialCombatSession(GetComponent<LWSpecialSession>().GetCombatSession(), enemy.GetActiveAmbientBuff());
	}
	
	/// <summary>
	/// True when some other DOOM_WOLF is neither stunned nor already howling.
	/// </summary>
	private void CanEnrageWolf()
	{
		List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
		foreach (var fighter in enemies)
		{
			if (fighter != enemy && fighter.GetType() == EnemyType.DOOM_WOLF && !fighter.HasBehaviour(BuffId.STUNNED)
				&& !fighter.HasActiveBuff(BuffId.HOWL))
			{
				enemy.canExecuteSpecialTechnique = true;
				return;
			}	
		}
		enemy.canExecuteSpecialTechnique = false;
	}
	
	/// <summary>
	/// Pairs with ForceAttack. Every other non-stunned DOOM_WOLF gets RAGE (HOWL is not checked
	/// here). After that, only Force_Attack specials stay selectable, the cooldown and action timer
	/// are reset, and this enemy is set as the block.
	/// </summary>
	private void EnrageWolf()
	{
		List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
		foreach (var fighter in enemies)
		{
			if (fighter != enemy && fighter.GetType() == EnemyType.DOOM_WOLF && !fighter.HasBehaviour(BuffId.STUNNED))
			{
				LWArenaManager.combatManager.ApplyDebuffToFighter(fighter, BuffId.RAGE);
			}	
		}
		
		foreach (var attack in enemy.enemyState.SpecialTechniques)
		{
			if (attack.technique.HasTag(LWItemTechniqueTags.Gunzar_Force_Attack))
			{
				attack.selectable = true;
			}
			else
			{
				attack.selectable = false;
			}
		}
		enemy.tacticalTime.ResetCooldown(true);
		enemy.actionRateTimer = enemy.actionRate;
		LWArenaManager.combatManager.SetBlock(enemy);
	}

	/// <summary>
	/// Reverses EnrageWolf: it releases the block, forces the enemies to attack, and marks every
	/// special except Force_Attack as selectable, whatever each one was before.
	/// </summary>
	private void ForceAttack()
	{
		LWArenaManager.combatManager.UnsetBlock();
		LWArenaManager.combatManager.ForceEnemiesAttack(enemy);
		foreach (var attack in enemy.enemyState.SpecialTechniques)
		{
			if (attack.technique.HasTag(LWItemTechniqueTags.Gunzar_Force_Attack))
			{
				attack.selectable = false;
			}
			else
			{
				attack.selectable = true;
			}
		}
	}
	
	private void CanSetEnhancedAttack()
	{
		enemy.canExecuteSpecialTechnique = enemy.enemyState.Kai.Amount >= enhancedAttackManaThreshold
			&& enemy.enemyState.Health.Amount >= enhancedAttackHealthThreshold;
	}

	private void EndSetEnhancedAttack()
	{
		enemy.ApplyBuff(BuffId.GUNZAR_ENHANCED_ATTACK);
		enemy.FinishTechnique();
	}
	
	private void EndSetEnhancedDefense()
	{
		enemy.ApplyBuff(BuffId.GUNZAR_ENHANCED_DEFENSE);
		enemy.FinishTechnique();
	}
	
	/// <summary>
	/// Mana only gates the attack while enhanced attack is active. The check uses Kai Value, while
	/// the thresholds elsewhere use Amount.
	/// </summary>
	private void CanExecuteQuickAttack()
	{
		if (enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_ATTACK))
		{
			enemy.canExecuteSpecialTechnique = quickManaCost <= enemy.GetKai().Value;
		}
		else
		{
			enemy.canExecuteSpecialTechnique = true;
		}
	}
	
	private void CanExecuteHeavyAttack()
	{
		if (enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_ATTACK))
		{
			enemy.canExecuteSpecialTechnique = heavyManaCost <= enemy.GetKai().Value;
		}
		else
		{
			enemy.canExecuteSpecialTechnique = true;
		}
	}
	
	private void CanGoToImpale()
	{
		enemy.canExecuteSpecialTechnique = enemy.Target.GetHealth().Value > impaleHealthThreshold;
	}
	
	/// <summary>
	/// The buff is removed only when Kai Value is exactly 0.
	/// </summary>
	private void EndExecuteEnhancedAttack()
	{
		if (enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_ATTACK) && enemy.GetKai().Value == 0)
		{
			enemy.RemoveBuff(enemy.GetActiveBuffByType(BuffId.GUNZAR_ENHANCED_ATTACK));
		}
	}
	
	private void GlowArmorFromTimeLine()
	{
		StartCoroutine(GlowArmor(true));
	}
	
	/// <summary>
	/// turnOn chooses the direction between the start and end glow values. Each frame the elapsed
	/// fraction is shaped by armorGlowAnimation. On the last frame timer/seconds may exceed 1. If
	/// armorGlowSeconds is 0 or less, the emission is never written.
	/// </summary>
	private IEnumerator GlowArmor(bool turnOn)
	{
		float timer = 0f;
		float startGlow = turnOn ? armorGlowStartValue : armorGlowEndValue;
		float endGlow = turnOn ? armorGlowEndValue : armorGlowStartValue;
		while (timer < armorGlowSeconds)
		{										
			yield return null;
			timer += Time.deltaTime;
			
			float glow = Mathf.Lerp(startGlow, endGlow, armorGlowAnimation.Evaluate(timer/armorGlowSeconds));
			armorMaterial.SetFloat("_Emission", glow);
		}
	}
	
	/// <summary>
	/// Pulses upward from the lit armor value armorGlowEndValue toward armorGlowPulseEndValue.
	/// Afterwards the emission stays at whatever the curve gives at its end.
	/// </summary>
	private IEnumerator PulseGlowArmor()
	{
		float timer = 0f;
		while (timer < armorGlowPulseSeconds)
		{										
			yield return null;
			timer += Time.deltaTime;
			
			float glow = Mathf.Lerp(armorGlowEndValue, armorGlowPulseEndValue, armorGlowPulseAnimation.Evaluate(timer/armorGlowPulseSeconds));
			armorMaterial.SetFloat("_Emission", glow);
		}
	}

	private void CanSetEnhancedDefense()
	{
		enemy.canExecuteSpecialTechnique = enemy.GetKai().Amount > enhancedDefenseManaThreshold
			&& enemy.GetHealth().Amount < enhancedDefenseHealthThreshold;
	}

	/// <summary>
	/// Turns off the specials that conflict with enhanced defense and makes the enemy immune to
	/// debuffs. It then starts the armor glow and the health-bar pulse. OnEnhancedDefenseUnset must
	/// undo exactly these five subscriptions.
	/// </summary>
	private void OnEnhancedDefenseSet(LWFighter.OnSetHandlerArgs args)
	{
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Set_Enhanced_Attack).selectable = false;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Sacrifice).selectable = false;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Defense).selectable = false;
		enemy.invulnerableToDebuffs = true;
		
		// Starts again at index 0 after each removal because the list shrinks, and skips
		// persistent debuffs. For example, [persistent A, B, C] removes B, then C, and keeps A.
		int i = 0;
		while (i < enemy.ActiveDebuffs.Count)
		{
			if (!enemy.ActiveDebuffs[i].persistent)
			{
				enemy.RemoveDebuff(enemy.ActiveDebuffs[i]);
				i = 0;
			}
			else
			{
				i++;
			}
		}
		
		enemy.OnAttackNotificationHandler += OnEnhancedDefenseAttackNotification;
		// Player idle, Kai running out or a health refill each run TryToEndEnhancedDefense, which
		// decides whether the mode ends.
		player.OnIdleEnter += TryToEndEnhancedDefense;
		LWEnemy.OnEnemyDamageEvent += EnhancedDefenseDamage;
		enemy.GetKai().OnFinished += TryToEndEnhancedDefense;
		enemy.GetHealth().OnRefill += TryToEndEnhancedDefense;
		
		enemy.ActivateGfx("Gunzar_Amulet_Shock_Fx");
		if (enemy.HasSunderArmor())
		{
			enemy.RemoveSunderArmor();
			enemy.ShowBuffRemoval(BuffId.SUNDER_ARMOR);
		}
		
		enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
		// EnableOnIdleFx on the buff's first gfx is turned on only during this mode; the unset
		// handler turns it off again.
		enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = true;
		StartCoroutine(TurnOffEnergy(2f));
		
		StartCoroutine(GlowArmor(true));
		LWArenaManager.guiManager.playerGui.enemyHealthBar.SetPulseState(true);
	}
	
	/// <summary>
	/// Waits the given seconds of frame time, then stops the amulet shock loop. Each trigger starts
	/// its own coroutine, so overlapping triggers each stop the loop 2 seconds after they began.
	/// </summary>
	private IEnumerator TurnOffEnergy(float seconds)
	{
		float timer = 0f;
		while (timer < seconds)
		{										
			yield return null;
			timer += Time.deltaTime;
		}
		enemy.StopLoopingGfx("Gunzar_Amulet_Shock_Fx");	
	}
	
	private void OnEnhancedDefenseUnset(LWBuff buff)
	{
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Set_Enhanced_Attack).selectable = true;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Sacrifice).selectable = true;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Defense).selectable = true;
		enemy.invulnerableToDebuffs = false;
		enemy.OnAttackNotificationHandler -= OnEnhancedDefenseAttackNotification;
		player.OnIdleEnter -= TryToEndEnhancedDefense;
		LWEnemy.OnEnemyDamageEvent -= EnhancedDefenseDamage;
		enemy.GetKai().OnFinished -= TryToEndEnhancedDefense;
		enemy.GetHealth().OnRefill -= TryToEndEnhancedDefense;
		
		enemy.StopLoopingGfx(buff.gfxDescriptors[0].gfx);
		enemy.GetGfx(buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = false;
		StartCoroutine(GlowArmor(false));
		LWArenaManager.guiManager.playerGui.enemyHealthBar.SetPulseState(false);
	}
	
	/// <summary>
	/// Adds to the counter only when this enemy is the attacker, the target did not dodge and is
	/// still alive. With damage 40 and multiplier 1, the counter grows by 40. The flow effect then
	/// calls SurvivalRefill when it arrives.
	/// </summary>
	private void SurvivalDamage()
	{
		if (LWArenaManager.combatManager.GetAttackingEnemy() == enemy
			&& enemy.Target.skirmishData.defenseData.responseType != AttackResponseType.DODGE
				&& !enemy.Target.IsDead())
		{
			survivalRefillPointsCounter += enemy.Target.skirmishData.defenseData.damagePointsTaken * survivalRefillMultiplier;
			survivalFlowFx.Init(enemy.Target.bodyTransform, enemy.bodyTransform, SurvivalRefill, SurvivalFlowStarted);
			LWArenaManager.cameraManager.ActivatePlayerCameraEvent += survivalFlowFx.StartFollow;
			player.OnDeathEvent += DestroySurvivalFlow;
		}
	}
	
	/// <summary>
	/// Unsubscribes itself and hides the flow when the player dies.
	/// </summary>
	private void DestroySurvivalFlow()
	{
		player.OnDeathEvent -= DestroySurvivalFlow;
		survivalFlowFx.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// A counter of 40 with manaRefillFactor 0.5 gives +40 health, -20 Kai and shows 40. When the
	/// enemy is dead nothing is paid and the counter is kept, but the flow gfx is still stopped.
	/// </summary>
	private void SurvivalRefill()
	{
		if (!enemy.IsDead())
		{
			enemy.enemyState.Health.Increase(survivalRefillPointsCounter);
			enemy.enemyState.Kai.Increase(-survivalRefillPointsCounter * manaRefillFactor);
			LWArenaManager.guiManager.playerGui.ShowEnemyCurePoints(enemy.headTransform, enemy.headTransform.position.y, Mathf.RoundToInt(survivalRefillPointsCounter));
			survivalRefillPointsCounter = 0;
			LWArenaManager.cameraManager.ActivatePlayerCameraEvent -= survivalFlowFx.StartFollow;
			enemy.ActivateGfx("Gunzar_Amulet_Shock_Fx");
			StartCoroutine(TurnOffEnergy(2f));
			if (enemy.GetKai().Amount > 0)
			{
				StartCoroutine(PulseGlowArmor());
			}
		}
		survivalFlowFx.GetComponent<LWGfx>().StopAll();
	}
	
	private void SurvivalFlowStarted()
	{
	}
	
	/// <summary>
	/// The static damage event fires for every enemy, so only damage to this enemy refills Kai.
	/// </summary>
	private void EnhancedDefenseDamage(LWFighter fighterDamaged)
	{
		if (fighterDamaged == enemy)
		{
			enemy.GetKai().Increase(manaRefillFactor * enemy.skirmishData.defenseData.damagePointsTaken);
			enemy.ActivateGfx("Gunzar_Amulet_Shock_Fx");
			StartCoroutine(TurnOffEnergy(2f));
			
			if (enemy.GetKai().Amount > 0)
			{
				StartCoroutine(PulseGlowArmor());
			}
			
		}			
	}
	
	private void TryToEndEnhancedDefense()
	{
		// Health must equal exactly 1 here, so any value just below it does not end the mode.
		if (enemy.GetKai().Amount == 0 || enemy.GetHealth().Amount == 1)
		{
			enemy.RemoveBuff(enemy.GetActiveBuffByType(BuffId.GUNZAR_ENHANCED_DEFENSE));
		}
	}

	/// <summary>
	/// The same value goes to both weapon materials. The fraction is shaped by armorGlowAnimation
	/// over weaponGlowSeconds.
	/// </summary>
	private IEnumerator GlowWeapon(bool turnOn)
	{
		float timer = 0f;
		float startGlow = turnOn ? weaponGlowStartValue : weaponGlowEndValue;
		float endGlow = turnOn ? weaponGlowEndValue : weaponGlowStartValue;
		while (timer < weaponGlowSeconds)
		{										
			yield return null;
			timer += Time.deltaTime;
			
			float glowValue = Mathf.Lerp(startGlow, endGlow, armorGlowAnimation.Evaluate(timer/weaponGlowSeconds));
			mainWeaponMaterial.SetFloat("_Emission", glowValue);
			secondaryWeaponMaterial.SetFloat("_Emission", glowValue);
		}
	}
	
	/// <summary>
	/// Turns off the four specials that conflict with enhanced attack, starts both weapon electric
	/// loops, and subscribes the damage and Kai-finished handlers. OnEnhancedAttackUnset mirrors
	/// each step.
	/// </summary>
	private void OnEnhancedAttackSet()
	{
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Set_Enhanced_Defense).selectable = false;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Defense).selectable = false;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Sacrifice).selectable = false;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Impale_GoTo).selectable = false;
		
		mainWeaponElectricFx.Execute();
        secondaryWeaponElectricFx.Execute();
		enemy.OnDamagePlayer += OnEnhancedAttackApplyDamage;
		enemy.GetKai().OnFinished += OnManaFinishedInEnhancedAttack;
		
		enemy.ActivateGfx("Gunzar_Amulet_Shock_Fx");
		StartCoroutine(TurnOffEnergy(2f));
		StartCoroutine(GlowWeapon(true));
	}

	private void OnEnhancedAttackApplyDamage()
	{
		// Charges half the matching attack cost per damaging hit. Techniques tagged as neither
		// quick nor heavy cost nothing but still show the shock.
		if (enemy.currentTechnique.HasTag(LWItemTechniqueTags.Quick_Attack))
		{
			enemy.GetKai().Increase(-quickManaCost * 0.5f);
		}
		else if (enemy.currentTechnique.HasTag(LWItemTechniqueTags.Heavy_Attack))
		{
			enemy.GetKai().Increase(-heavyManaCost * 0.5f);
		}
		enemy.ActivateGfx("Gunzar_Amulet_Shock_Fx");
		StartCoroutine(TurnOffEnergy(2f));
	}

	private void OnEnhancedAttackUnset()
	{
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Set_Enhanced_Defense).selectable = true;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Defense).selectable = true;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Sacrifice).selectable = true;
		enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Impale_GoTo).selectable = true;
		
		mainWeaponElectricFx.StopLooping();	
        secondaryWeaponElectricFx.StopLooping();
		enemy.OnDamagePlayer -= OnEnhancedAttackApplyDamage;
		enemy.GetKai().OnFinished -= OnManaFinishedInEnhancedAttack;
		StartCoroutine(GlowWeapon(false));
	}

	private void CanExecuteTwinBlades()
	{
		// Requires enhanced attack to be active and Kai Amount strictly above
		// twinBladesManaThreshold.
		enemy.canExecuteSpecialTechnique = enemy.HasActiveBuff(BuffId.GUNZAR_ENHANCED_ATTACK)
										&& enemy.GetKai().Amount > twinBladesManaThreshold;
	}
	
	private void StartTwinBlades()
	{
		// The handler that removes the enhanced-attack buff is detached before Kai is drained
		// below.
		enemy.GetKai().OnFinished -= OnManaFinishedInEnhancedAttack;
		
		LWValueModifier modifier = new LWValueModifier();	
		modifier.targetAttribute = LWTargetAttribute.TECHNIQUE_DAMAGE_MULTIPLIER;
		modifier.blendMode = LWBlendMode.ADD;
		// Reads Amount before the drain on the next lines, so the one-shot damage multiplier bonus
		// equals the Kai Amount held when the technique starts (for example 0.8 adds 0.8).
		// Reordering these lines would make the bonus come from the drained Kai.
		modifier.value = enemy.GetKai().Amount;
		modifier.oneShot = true;
		enemy.GetKai().Increase(-enemy.GetKai().Value);
		
		LWItemTechnique technique = enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.Gunzar_Twin_Blades).technique;
		technique.ModifierManager.AddModifier("TwinBlades", modifier);
		
		// Uses the second gfx descriptor of the current technique, so it needs at least two.
		enemy.ActivateGfx(enemy.currentTechnique.GfxDescs[1].gfx);
	}

	private void ActivateSphereEnergy()
	{
		StartCoroutine(ExplodeSphere());
	}
	
	/// <summary>
	/// Only works when magicSphere exists, that is when magicSpherePrefab was set. The sphere grows
	/// from 0 to maxSphereRadius along magicSphereAnimation, then is hidden again.
	/// </summary>
	private IEnumerator ExplodeSphere()
	{		
		float timer = 0f;
		magicSphere.gameObject.SetActive(true);
		while (timer < magicSphereExplosionTime)
		{										
			yield return null;
			timer += Time.deltaTime;
			
			float magicSphereRadius = Mathf.Lerp(0, maxSphereRadius, magicSphereAnimation.Evaluate(timer/magicSphereExplosionTime));
			magicSphere.transform.localScale = new Vector3(magicSphereRadius, magicSphereRadius, magicSphereRadius);		
		}
		
		magicSphere.gameObject.SetActive(false);
	}
	
	private void OnManaFinishedInEnhancedAttack()
	{
		enemy.RemoveBuff(enemy.GetActiveBuffByType(BuffId.GUNZAR_ENHANCED_ATTACK));
	}
	
	private void StartGoToSacrifice()
	{
		enemy.HideStandardEquipment();
	}
	
	/// <summary>
	/// Every enemy gets SACRIFICE. With exactly two enemies, the sacrifice flow is stopped based on
	/// whether the first ally's spawn point index is not 2.
	/// </summary>
	private void ApplySacrifice()
	{
		LWArenaManager.combatManager.ApplyDebuffToAllEnemies(BuffId.SACRIFICE);
		if (LWArenaManager.combatManager.GetEnemyCount() == 2)
		{
			LWFighter enemyToSacrifice = LWArenaManager.combatManager.GetEnemyAllies(enemy)[0];
			enemy.GetGfx(enemy.Behaviour.gfxDescriptors[0].gfx).GetComponentInChildren<GunzarSacrificeFx>().StopFlow(LWArenaManager.combatManager.GetEnemySpawnPointIndex(enemyToSacrifice) != 2);
		}
	}
	
	/// <summary>
	/// Reacts to the death of any other enemy. Sacrifice continues while any ally is alive, and
	/// ends once none is alive or the ally list is empty.
	/// </summary>
	private void TryToUnsetSacrifice(LWFighter enemyKilled, bool finishingDeath)
	{
		if (enemyKilled != enemy)
		{
			gunzarSacrificeFx.StopFlow(LWArenaManager.combatManager.GetEnemySpawnPointIndex(enemyKilled) == 2);
			List<LWFighter> allies = LWArenaManager.combatManager.GetEnemyAllies(enemy);
			foreach (var ally in allies)
			{
				if (!ally.IsDead())
				{
					return;
				}
			}
			enemy.UnsetBehaviour(enemy.Behaviour);
		}
	}
	
	/// <summary>
	/// All specials become unselectable while sacrificing. Death of an ally or a Kai refill can end
	/// it, and UnsetSacrifice removes both subscriptions.
	/// </summary>
	private void SetSacrifice(LWFighter.OnSetHandlerArgs args)
	{
		enemy.canBeSixthSenseTarget = false;
		enemy.HeavyDamageImmune = true;
		LWEnemy.OnEnemyDeathEvent += TryToUnsetSacrifice;
		enemy.GetKai().OnRefill += UnsetSacrificeOnRefill;
		foreach (LWEnemySpecialTechnique attack in enemy.enemyState.SpecialTechniques)
		{
			attack.selectable = false;
		}
		
		enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);	
		LWArenaManager.guiManager.playerGui.enemyManaBar.SetPulseState(true);
	}
	
	/// <summary>
	/// A full Kai refill ends the sacrifice and sets actionRateTimer to 0.
	/// </summary>
	private void UnsetSacrificeOnRefill()
	{
		enemy.UnsetBehaviour(enemy.Behaviour);
		enemy.actionRateTimer = 0;
	}
	
	/// <summary>
	/// Also unsets the behaviour of every other active enemy that has one, then restores equipment
	/// and idle animation.
	/// </summary>
	private void UnsetSacrifice()
	{
		enemy.canBeSixthSenseTarget = true;
		enemy.HeavyDamageImmune = false;
		LWEnemy.OnEnemyDeathEvent -= TryToUnsetSacrifice;
		enemy.GetKai().OnRefill -= UnsetSacrificeOnRefill;
		foreach (LWEnemySpecialTechnique attack in enemy.enemyState.SpecialTechniques)
		{
			attack.selectable = true;
		}
		
		foreach (LWFighter otherEnemy in LWArenaManager.combatManager.GetAllEnemies())
		{
			if (otherEnemy != enemy && otherEnemy.Behaviour != null && otherEnemy.gameObject.activeSelf)
			{
				otherEnemy.UnsetBehaviour(otherEnemy.Behaviour);
			}
		}
		
		enemy.StopLoopingGfx(enemy.Behaviour.gfxDescriptors[0].gfx);
		enemy.ShowStandardEquipment();
		StartCoroutine(PlayStandardIdleAnimation());
		LWArenaManager.guiManager.playerGui.enemyManaBar.SetPulseState(false);
	}
	
	private void CanExecuteSacrifice(){
		// Both comparisons are strict: Kai below the threshold and at least two enemies.
		enemy.canExecuteSpecialTechnique = enemy.GetKai().Amount < sacrificeThreshold && LWArenaManager.combatManager.GetEnemyCount() > 1;
	}
	
	private void CanCallGiaks()
	{
		// Only when this enemy is alone and every enemy has been instantiated.
		enemy.canExecuteSpecialTechnique = (LWArenaManager.combatManager.GetEnemyCount() == 1 && LWArenaManager.combatManager.AllEnemiesInstantiated());
	}
	
	private void CallGiaks()
	{
		LWArenaManager.combatManager.AddSpecialCombatSession(GetComponent<LWSpecialSession>().GetCombatSession(), enemy.GetActiveAmbientBuff());
	}
	
	/// <summary>
	/// Weapon visibility pairs: each Start or Hide step here is undone by its matching End step
	/// below.
	/// </summary>
	private void DrinkPotionStart()
	{
		enemy.ShowMainWeapon();
		enemy.HideSecondaryWeapon();
	}

	private void DrinkPotionEnd()
	{
		enemy.ShowSecondaryWeapon();
	}
	
	private void HornCallStart()
	{
		enemy.HideSecondaryWeapon();
	}

	private void HornCallEnd()
	{
		enemy.ShowSecondaryWeapon();
		enemy.FinishTechnique();
	}
	
	private void ActivateImpaleRandomQTE()
	{
		LWArenaManager.combatManager.NotifyTarget(enemy, "ActivateRandomQTE");
	}
	
	private void ImpaleGoToStart()
	{
		enemy.HideSecondaryWeapon();
		LWArenaManager.combatManager.NotifyTarget(enemy, "GoToImpale");
	}
	
	/// <summary>
	/// Starts the first child technique; ExecuteChildTechnique makes the same call.
	/// </summary>
	private void ImpaleGoToEnd()
	{
		enemy.StartTechnique(enemy.currentTechnique.ChildTechniques[0], false, true);
	}
	
	/// <summary>
	/// Returns to position first, then tells the target it won the impale.
	/// </summary>
	private void ImpaleIdleEnd()
	{
		enemy.StartTechnique(enemy.currentTechnique.BackInPositionTechnique, false, true);
		
		LWArenaManager.combatManager.NotifyTarget(enemy, "ImpaleWin");
	}
	
	private void ExecuteChildTechnique()
	{
		enemy.StartTechnique(enemy.currentTechnique.ChildTechniques[0], false, true);
	}
	
	/// <summary>
	/// Also shows the secondary weapon again, which ImpaleGoToStart hid.
	/// </summary>
	private void EndImpaleLose()
	{
		ExecuteChildTechnique();
		enemy.ShowSecondaryWeapon();
	}
    
    private void PlayMainWeaponBloogGfx()
    {
        mainWeaponBloodGfx.Execute();
	}
	
	private void WolfProtectionEnd()
	{
		LWArenaManager.combatManager.NotifyTarget(enemy, "DoomWolfProtectionEnd");
		enemy.FinishTechnique();
	}
	
	private void MusicFadeOut()
	{
		AudioManager.instance.StopMusic();
		LightningFX.Pause();
	}
	
	/// <summary>
	/// Uses the first GunzarAmuletFracture found in the scene, and does nothing if there is none.
	/// </summary>
	private void StartFractureFX()
	{
		GunzarAmuletFracture fx = FindObjectOfType<GunzarAmuletFracture>();
	    if (fx != null)
    	{
    	    fx.StartAnimation();
    	}
	}
	
	public void LightningBolt(string name)
    {
        LightningFX.Flash(name);
    }

    /// <summary>
    /// Sets armor emission to 0 and stops every amulet effect.
    /// </summary>
    public void TurnOffGunzarAmulet()
    {
        armorMaterial.SetFloat("_Emission", 0);
		foreach (LWGfx amuletFx in amuletFxs)
		{
			amuletFx.StopAll();
		}	
    }
}
