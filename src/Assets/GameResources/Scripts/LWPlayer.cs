/*
 * Drives the player's side of combat. It rolls critical and heavy hits, and when a weapon is
 * selected it locks the tactical timer and opens the matching action wheel. Its overrides pass
 * health, attributes, buffs and behaviour straight through to playerState, and it registers the
 * animations, sound cues and gfx its techniques and buffs need. It pauses or restarts every timer
 * it owns as one group, and in debug mode it draws a status box. Start subscribes to the wolf's
 * attack-finished event before entering the INIT state, and OnDestroy removes RefillKai from the
 * enemy-death event and disposes every sound cue it knows of.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class LWPlayer : LWFighter {

	/// <summary>
	/// A target that forces critics skips the roll entirely. Otherwise the player's crit modifier
	/// is summed with the weapon's and technique's, each added only when present, and compared with
	/// Random.value in [0,1]. Example: 0.10 + 0.15 + 0.05 = 0.30, so a roll of 0.25 is critical and
	/// 0.31 is not. Any sum of 1 or more always passes.
	/// </summary>
	bool ComputeAttackCriticalness (LWFighter target) {
		if (target.ForceCriticAttack ()) {
			return true;				
		}
		else {
			float criticProbability = playerState.CriticProbabilityMod;
			if (attackingWeapon != null) {
				criticProbability += attackingWeapon.weaponData.CriticProbabilityMod;	
			}
			if (currentTechnique != null) {
				criticProbability += currentTechnique.CriticProbabilityMod;
			}
			return (UnityEngine.Random.value <= criticProbability);						
		}		
	}

	/// <summary>
	/// Heavy damage can only follow a critical. Its chance is the technique's probability times the
	/// target's multiplier; for example, 0.5 × 0.4 gives 0.2. Because &amp;&amp; short-circuits,
	/// currentTechnique is read only when isCritic is true, so callers passing true need a current
	/// technique.
	/// </summary>
	bool AttackCauseHeavyDamage (bool isCritic, LWFighter target) {
		
		if (isCritic && (UnityEngine.Random.value < (currentTechnique.HeavyDamageProbability * target.GetHeavyDamageProbability()))) {
			return true;
		}
		else {
			return false;
		}
	}
	
	void ActivateAnimalKinship() {
		// The wolf is told to summon before the timeline buffs are applied.
		LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetWolf(), "Summon", null);
		ActivateBuffsFromTimeLine();
	}
	
	public override bool ForceCriticAttack () {
		return forceCriticAttack;
	}
	
	void StartCameraCrossfade () {
		playerCamera.StartCrossfade ();
	}
	
	public void ResetCooldown () {
		// Besides resetting the tactical cooldown, the progress bar is returned to normal fill
		// with no glow.
		tacticalTime.ResetCooldown (true);
		gui.tacticalProgressBar.InvertFill (false);
		gui.tacticalProgressBar.SetGlowState (false);
	}

	void NotifyParry () {
		NotifyParryToTarget ();
	}

	void OnItemSelected () {
		UnselectAllItems ();
	}

	/// <summary>
	/// The GUI is hidden and, below Hard difficulty, combat is locked while a wheel is open. The
	/// wheel is then chosen from the sender's tags. Main or secondary tags are tested first, so a
	/// weapon carrying several tags opens the main wheel.
	/// </summary>
	public void OnWeaponSelected (System.Object sender, EventArgs args) {
		
		GameState.DifficultyLevel difficultyLevel = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;

		// Disable Gui
		DisableGui (null);

		if (difficultyLevel != GameState.DifficultyLevel.Hard) { // Lock only if it is not set to Hard difficulty
			// Lock Tactical Timer
			lockedByPowersWheel = true;
			LWArenaManager.combatManager.Lock (this);
		}

		// Display Enemies Gui
		LWArenaManager.combatManager.ShowEnemiesGui ();
		
		// A sender that is not an LWInteractiveWeapon becomes null here.
		selectedWeapon = sender as LWInteractiveWeapon;
		
		if (selectedWeapon.HasTag (LWInteractiveWeapon.mainWeaponTag) || selectedWeapon.HasTag (LWInteractiveWeapon.secondaryWeaponTag)) {
			OpenMainWeaponWheel ();
		} else if (selectedWeapon.HasTag (LWInteractiveWeapon.swordOfTheSunTag)) {
			OpenSwordOfTheSunWheel ();
		} else if (selectedWeapon.HasTag (LWInteractiveWeapon.rangedWeaponTag)) {
			// The ranged branch checks the equipped rangedWeapon field, not selectedWeapon. A
			// ranged weapon with neither the crossbow nor the scabbard tag opens no wheel.
			if (rangedWeapon.weaponData.HasTag (ItemTag.CrossBow)) {
				OpenCrossbowWheel ();
			} else if (rangedWeapon.weaponData.HasTag (ItemTag.Scabbard)) {
				OpenKnivesWheel ();
			}  
		}    	
	}

	public override LWConsumablePower GetHealth () {
		return playerState.Health;
	}

	public override LWConsumablePower GetEndurance () {
		return playerState.Endurance;
	}

	public override LWConsumablePower GetKai () {
		return playerState.KaiPower;
	}

	/// <summary>
	/// Its signature matches the enemy-death event that OnDestroy detaches. Finishing deaths add
	/// nothing here; RefillKaiOnFinishing adds its own KaiRefillOnEnemyFinishing amount.
	/// </summary>
	void RefillKai (LWFighter enemy, bool isFinishingDeath) {
		if (!isFinishingDeath) {
			playerState.KaiPower.Increase (playerState.KaiRefillOnEnemyDeath);
		}
	}

	void RefillKaiOnFinishing() {
		playerState.KaiPower.Increase(playerState.KaiRefillOnEnemyFinishing);	
	}

	public AchievementsInfo GetAchievementsInfo () {
		return LWArenaManager.combatManager.achievementsInfo;	
	}
	
	/// <summary>
	/// This detaches from enemy deaths and disposes sound cues for the default techniques, each
	/// equipped weapon, and the belt action of every occupied belt slot. Empty slots are skipped,
	/// and the slot count is read once before the loop.
	/// </summary>
	protected override void OnDestroy() {
		base.OnDestroy ();
		LWEnemy.OnEnemyDeathEvent -= RefillKai;

		DisposeDefaultSoundCues();
		DisposeWeaponSoundCues(playerState.Equipment.MainWeapon);
		DisposeWeaponSoundCues(playerState.Equipment.SecondaryWeapon);
		DisposeWeaponSoundCues(playerState.Equipment.SwordOfTheSun);
		DisposeWeaponSoundCues (playerState.Equipment.RangedWeapon);
		LWItemContainer belt = playerState.Equipment.Belt;
		for (int i = 0, slots = belt.Slots; i < slots; i++) {
			LWItem item = belt.GetSlotContent(i);
			if (item != null) {
				DisposeTechniqueSoundCues(item.BeltAction);
			}
		}		
	}

	
	/* *
	 *  XXX  PUBLIC INTERFACE  XXX
	 * */
	public override LWFighter Target {
		set {
			// The field is assigned even when the value is null, but the GUI and OnSetTarget run
			// only for a non-null target. Clearing the target therefore leaves the GUI untouched.
			target = value;	
			if (target != null) {
				gui.SetPlayerTarget (target);
				OnSetTarget ();
			}
		}
		
	}	
	
	public override LWFighter SelectedTarget {
		get {
			return selectedTarget;	
		}
		set {
			// Every assignment refreshes the player-target GUI, including an assignment of null.
			selectedTarget = value;
			LWArenaManager.combatManager.ShowPlayerTargetGui ();
		}
	}

	// PUBLIC INTERFACE
	public override bool IsInCooldown () {
		return tacticalTime.state == LWTacticalState.COOLDOWN;	
	}
	
	// PUBLIC INTERFACE
	public bool IsInCountdown () {
		return tacticalTime.state == LWTacticalState.COUNTDOWN;	
	}
	
	protected override void Start () {
		// The base Start runs first. The wolf must be an LWWolf, or the cast yields null before
		// the subscription. INIT is entered only after the subscription is in place.
		base.Start ();

		(LWArenaManager.combatManager.GetWolf() as LWWolf).OnAttackFinished += OnWolfAttackFinished;

		InitialTransition(INIT);
	}
	
	/* *
	 *  XXX PROPERTIES XXX
	 * */	
	
	public override float GetStrength () 
	{
		return playerState.Strength;
	}
	
	public override float GetStrengthMod () 
	{
		return playerState.StrengthMod;
	}	
	
	public override float GetIntelligenceMod () 
	{
		return playerState.IntelligenceMod;
	}	
	
	public override List<LWBuff> ActiveBuffs 
	{
		get
		{
			return playerState.ActiveBuffs;	
		}	
	}	
	
	public override List<LWBuff> ActiveDebuffs 
	{
		get
		{
			return playerState.ActiveDebuffs;	
		}
	}	
	
	protected override List<LWBuff> Buffs 
	{
		get
		{
			return playerState.Buffs;
		}
	}	
	
	public override LWCombatBehaviour Behaviour
	{
		get
		{
			return playerState.Behaviour;
		}
		set
		{
			playerState.Behaviour = value;
		}	
	}	
	
	protected override LWModifierManager ModifierManager 
	{
		get
		{
			return playerState.ModifierManager;
		}
	}
	
	protected override void HideBuffFromBar (BuffId buffId) 
	{
		gui.HidePlayerBuffFromBar (this, buffId);
	}

	protected override void ShowBuffOnBar (BuffId buffId) 
	{
		gui.ShowPlayerBuffOnBar (this, buffId);
	}
	
	public override void ShowBuff (BuffId buffId, bool immune) {
		gui.ShowPlayerBuff (headTransform, headTransform.position.y, buffId, immune);
	}

	public override void ShowBuffRemoval (BuffId buffId) {
		gui.ShowPlayerBuffRemoval (headTransform, headTransform.position.y, buffId);
	}
	
	public override bool IsDead ()
	{
		// Death is an exact comparison with 0f, so health just above zero still counts as alive.
		return playerState.Health.Value == 0f;
	}
	
	// Reset at start position		
	public override void ResetOrientation () {
		// The player faces the first enemy spawn point, index 0.
		transform.LookAt (LWArenaManager.combatManager.GetEnemySpawnPoint (0));
	}

	public override void ApplySunderArmor () {
		playerState.ApplySunderArmor ();
	}
	
	public override bool MindBlastImmune ()
	{
		// Immunity comes only from owning the Mind_Blast Kai technique.
		return playerState.HasKaiTechnique (LWItemTechniqueTags.Mind_Blast);
	}
	
	public override bool HasSixthSense ()
	{
		return playerState.HasKaiTechnique (LWItemTechniqueTags.Sixth_Sense);
	}

	public override bool HasCamouflage () {
		return playerState.HasKaiTechnique (LWItemTechniqueTags.Camouflage);	
	}


	/// <summary>
	/// Unity may call OnGUI several times per frame. The whole string is rebuilt on each call, and
	/// only while the combat manager's debug flag is on.
	/// </summary>
	void OnGUI()
	{
		if (LWArenaManager.combatManager.debugOn)
		{			
			GUI.contentColor = Color.green;
			
			LWApplication app = LWApplication.GetInstance ();
			
			Rect infoRect = new Rect(10f, 10f, 300f, app.ScreenHeight - 20f);
			string infoBox = "*** LONEWOLF ***\n";
			
			infoBox += "--------------Status---------------\n";
			infoBox += "-Health: " + playerState.Health.Value.ToString("0.0") + " / " + playerState.Health.MaxValueMod + "\n";
			infoBox += "-Kai: " + playerState.KaiPower.Value.ToString("0.0") + " / " + playerState.KaiPower.MaxValueMod + "\n";
			infoBox += "-Endurance: " + playerState.Endurance.Value.ToString("0.0") + " / " + playerState.Endurance.MaxValueMod + "\n";
			
			infoBox += "--------------Base Attributes---------------\n";
			infoBox += "-Strength: " + playerState.StrengthMod + "\n";
			infoBox += "-Dexterity: " + playerState.DexterityMod + "\n";
			infoBox += "-Intelligence: " + playerState.IntelligenceMod + "\n";
			infoBox += "--------------Derived Attributes---------------\n";
			infoBox += "-Damage: " + playerState.DamageMod + "\n";
			infoBox += "-Armor: " + playerState.ArmorMod + "\n";
			infoBox += "-Dodge Probability: " + playerState.DodgeProbabilityMod + "\n";
			infoBox += "-Critic Probability: " + playerState.CriticProbabilityMod + "\n";
			infoBox += "-Countdown Time: " + playerState.CountdownTimeMod + "\n";
			
			infoBox += "Selected Weapon: " + selectedWeapon + "\n";
			infoBox += "Attacking Weapon: " + attackingWeapon + "\n";
			
			infoBox += "--------------Turn---------------\n";
			if (tacticalTime.IsInCooldown())
			{
				infoBox += "COOLDOWN ";
				// The elapsed value is the timer's fraction scaled by its own mod, and it is shown
				// over the player's mod. Example: 0.5 × 4 gives "2.0 / 4.0" when both mods are 4.
				infoBox += "[" + (tacticalTime.Amount * tacticalTime.CooldownTimeMod).ToString("0.0") + " / ";
				infoBox += playerState.CooldownTimeMod.ToString("0.0") + "]\n";
			}
			else
			{
				infoBox += "COUNTDOWN ";
				infoBox += "[" + (tacticalTime.Amount * tacticalTime.CountdownTimeMod).ToString("0.0") + " / ";
				infoBox += playerState.CountdownTimeMod.ToString("0.0") + "]\n";
			}
			
			infoBox += "--------------Buffs--------------------\n";
			foreach (LWBuff each in ActiveBuffs)
			{
				infoBox += each.ToString();
				LWModifierSetTimer timer = GetBuffTimer(each);
				if (timer != null)
				{
					infoBox += ": " + timer.ToString();
				}
				infoBox += "\n";
			}
			
			infoBox += "--------------Debuffs------------------\n";
			foreach (LWBuff each in ActiveDebuffs)
			{
				infoBox += each.ToString();
				LWModifierSetTimer timer = GetBuffTimer(each);
				if (timer != null)
				{
					infoBox += ": " + timer.ToString();
				}
				infoBox += "\n";
			}
			
			infoBox += "--------------Behaviour----------------\n";
			if(playerState.Behaviour != null)
			{
				infoBox += playerState.Behaviour.ToString();
			}
			
			// The timer lookup runs even when Behaviour is null.
			LWModifierSetTimer timer3 = GetBuffTimer(playerState.Behaviour);
			if (timer3 != null)
			{
				infoBox += ": " + timer3.ToString();
			}
			infoBox += "\n";
			
			infoBox += "-------------Timers----------------\n";
			foreach(LWTimer each in timers)
			{
				infoBox += each.ToString() + "\n";
			}
			
			infoBox += "--------------Player Modifier Sets--------------\n";
			infoBox += playerState.ModifierManager.ToString();
			infoBox += "--------------Main Weapon Modifier Sets--------------\n";
			infoBox += playerState.Equipment.MainWeapon.ModifierManager.ToString();
			infoBox += "--------------Quick Attack Modifier Sets--------------\n";
			// Techniques are indexed directly as quick, heavy and combo, so the main weapon needs
			// at least three techniques. The Sword of the Sun's first technique needs a child
			// technique.
			infoBox += playerState.GetTechniques (playerState.Equipment.MainWeapon) [0].ModifierManager.ToString();
			infoBox += "--------------Heavy Attack Modifier Sets--------------\n";
			infoBox += playerState.GetTechniques (playerState.Equipment.MainWeapon) [1].ModifierManager.ToString();
			infoBox += "--------------Combo Attack Modifier Sets--------------\n";
			infoBox += playerState.GetTechniques (playerState.Equipment.MainWeapon) [2].ModifierManager.ToString();
			infoBox += "--------------Wind Blade Modifier Sets--------------\n";
			infoBox += playerState.GetTechniques (playerState.Equipment.SwordOfTheSun)[0].ChildTechniques[0].ModifierManager.ToString();
			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.alignment = TextAnchor.UpperLeft;
			style.wordWrap = true;
			GUI.Box(infoRect, infoBox, style);			
									
		}
	}

	/// <summary>
	/// This mirrors PauseTimers item for item; add any new timer to both. Weapon slots and belt
	/// entries are null-checked, but Kai cooldown entries and the updaters are not.
	/// </summary>
	void RestartTimers() {
		tacticalTime.Restart();
		if (mainWeapon != null) {
			mainWeapon.RestartTechniquesCooldown ();
		}
		if (secondaryWeapon != null) {
			secondaryWeapon.RestartTechniquesCooldown ();
		}
		if (rangedWeapon != null) {
			rangedWeapon.RestartTechniquesCooldown ();
		}
		if (swordOfTheSun != null) {
			swordOfTheSun.RestartTechniquesCooldown ();
		}
		// Kai techiques
		foreach(LWTacticalCooldown cooldown in kaiTechniquesCooldown) {
			cooldown.Restart(); 
		}
		// Belt techniques
		foreach(LWTacticalCooldown cooldown in beltTechniquesCooldown) {
			if (cooldown != null) {
				cooldown.Restart(); 
			}
		}
		kaiGlobalCooldown.Restart(); 
		RestartPlayerTimers ();
		healthUpdater.Restart ();
		enduranceUpdater.Restart ();
		kaiUpdater.Restart ();
		shadowUpdater.Restart ();
	}
	
	/// <summary>
	/// Pauses exactly the set that RestartTimers restarts, in the same order.
	/// </summary>
	void PauseTimers() {
		tacticalTime.Pause();
		if (mainWeapon != null) {
			mainWeapon.PauseTechniquesCooldown();
		}
		if (secondaryWeapon != null) {
			secondaryWeapon.PauseTechniquesCooldown();
		}
		if (rangedWeapon != null) {
			rangedWeapon.PauseTechniquesCooldown();
		}
		if (swordOfTheSun != null) {
			swordOfTheSun.PauseTechniquesCooldown();
		}
		// Kai techiques
		foreach(LWTacticalCooldown cooldown in kaiTechniquesCooldown) {
			cooldown.Pause(); 
		}
		// Belt techniques
		foreach(LWTacticalCooldown cooldown in beltTechniquesCooldown) {
			if (cooldown != null) {
				cooldown.Pause(); 
			}
		}
		kaiGlobalCooldown.Pause(); 
		PausePlayerTimers ();
		healthUpdater.Pause();
		enduranceUpdater.Pause();
		kaiUpdater.Pause ();
		shadowUpdater.Pause ();
	}
	
	/// <summary>
	/// The clip is looked up by name on the animation component but added to animationSequence. A
	/// clip whose name is already present is skipped, and its wrap mode is left unchanged. The wrap
	/// mode is written onto the clip object itself before it is added.
	/// </summary>
	void AddAnimation (AnimationClip animationClip, WrapMode wrapMode) {
		if (animation.GetClip (animationClip.name) == null) {
			animationClip.wrapMode = wrapMode;	
			animationSequence.AddClip(animationClip);	
		}
	}
	
	void AddAnimations (AnimationClip[] animationClips, WrapMode wrapMode) {
		// This loop variable shadows the animation component property inside the loop body.
		foreach (AnimationClip animation in animationClips)
		{
			AddAnimation(animation, wrapMode);
		}
	}

	/// <summary>
	/// Idle clips loop, and the fixed techniques, damage techniques and win techniques never loop.
	/// Damage overrides and Kai techniques take their own Loop flag. Only buffs that are combat
	/// behaviours with an idle clip add a looping idle.
	/// </summary>
	void AddDefaultAnimations() {
		foreach (AnimationClip animation in playerState.IdleAnimations) {
			AddAnimation(animation, WrapMode.Loop);
		}	
		
		AddTechniqueAnimations(playerState.MissTechnique, false);
		AddTechniqueAnimations(playerState.GetPushedTechnique, false);
		AddTechniqueAnimations(playerState.IdleToClashTechnique, false);
		AddTechniqueAnimations(playerState.AttackToClashTechnique, false);
		AddTechniqueAnimations(playerState.DeathTechnique, false);
		AddTechniqueAnimations(playerState.HeavyDeathTechnique, false);
		AddTechniqueAnimations(playerState.HeavyDamageTechnique, false);
		AddTechniqueAnimations(playerState.WakeUpTechnique, false);
		AddTechniqueAnimations(playerState.WakeUpWoundedTechnique, false);
		AddTechniqueAnimations(playerState.IntroTechnique, false);
		
		foreach(LWItemTechnique damageOverride in playerState.DamageOverrides.Values)
		{
			AddTechniqueAnimations(damageOverride, damageOverride.Loop);	
		}
		
		foreach(LWItemTechnique technique in playerState.KaiTechniques) {
			AddTechniqueAnimations(technique, technique.Loop);	
		}
		
		foreach(LWItemTechnique technique in playerState.DamageTechniques) {
			AddTechniqueAnimations(technique, false);	
		}
		
		foreach(LWItemTechnique technique in playerState.WinTechniques) {
			AddTechniqueAnimations(technique, false);	
		}
		
		foreach (LWBuff buff in playerState.Buffs)
		{
			if (buff is LWCombatBehaviour) {
				LWCombatBehaviour combatBehaviour = buff as LWCombatBehaviour;
				if (combatBehaviour.idleAnimation != null)
				{
					AddAnimation(combatBehaviour.idleAnimation, WrapMode.Loop);
				}
			}
		}
	}
	
	/// <summary>
	/// The same techniques, in the same groups, are released by DisposeDefaultSoundCues; keep the
	/// two lists in step.
	/// </summary>
	void AddDefaultSoundCues() {
		
		AddTechniqueSoundCues(playerState.MissTechnique);		
		AddTechniqueSoundCues(playerState.GetPushedTechnique);
		AddTechniqueSoundCues(playerState.IdleToClashTechnique);
		AddTechniqueSoundCues(playerState.AttackToClashTechnique);
		AddTechniqueSoundCues(playerState.DeathTechnique);
		AddTechniqueSoundCues(playerState.HeavyDeathTechnique);
		AddTechniqueSoundCues(playerState.HeavyDamageTechnique);		
		AddTechniqueSoundCues(playerState.WakeUpTechnique);
		AddTechniqueSoundCues(playerState.WakeUpWoundedTechnique);		
		AddTechniqueSoundCues(playerState.IntroTechnique);
		
		foreach (LWItemTechnique technique in playerState.KaiTechniques) {
			AddTechniqueSoundCues(technique);
		}
		
		foreach (LWItemTechnique technique in playerState.DamageTechniques) {
			AddTechniqueSoundCues(technique);
		}

		foreach(LWItemTechnique damageOverride in playerState.DamageOverrides.Values)
		{
			AddTechniqueSoundCues(damageOverride);	
		}		
		
		foreach (LWItemTechnique technique in playerState.WinTechniques) {
			AddTechniqueSoundCues(technique);
		}		
	}
	
	/// <summary>
	/// Weapon and belt cues are not released here; OnDestroy disposes those separately.
	/// </summary>
	void DisposeDefaultSoundCues() {
		DisposeTechniqueSoundCues(playerState.MissTechnique);		
		DisposeTechniqueSoundCues(playerState.GetPushedTechnique);
		DisposeTechniqueSoundCues(playerState.IdleToClashTechnique);
		DisposeTechniqueSoundCues(playerState.AttackToClashTechnique);
		DisposeTechniqueSoundCues(playerState.DeathTechnique);
		DisposeTechniqueSoundCues(playerState.HeavyDeathTechnique);
		DisposeTechniqueSoundCues(playerState.HeavyDamageTechnique);		
		DisposeTechniqueSoundCues(playerState.WakeUpTechnique);
		DisposeTechniqueSoundCues(playerState.WakeUpWoundedTechnique);		
		DisposeTechniqueSoundCues(playerState.IntroTechnique);
		
		foreach (LWItemTechnique technique in playerState.KaiTechniques) {
			DisposeTechniqueSoundCues(technique);
		}
		
		foreach (LWItemTechnique technique in playerState.DamageTechniques) {
			DisposeTechniqueSoundCues(technique);
		}

		foreach(LWItemTechnique damageOverride in playerState.DamageOverrides.Values)
		{
			DisposeTechniqueSoundCues(damageOverride);	
		}		
		
		foreach (LWItemTechnique technique in playerState.WinTechniques) {
			DisposeTechniqueSoundCues(technique);
		}
	}	
	
	void AddDefaultGfxs() {
		
		// Each descriptor's locator names are resolved into a Transform array of equal length and
		// matching index. That array is passed to AddGfx together with the descriptors under
		// EnemyType.LONEWOLF.
		foreach (GfxDescriptor gfxDesc in playerState.GfxDescs) {
			Log.LogDebug ("Adding gfx " + gfxDesc.gfx);
			Transform[] locators = new Transform[gfxDesc.locatorsDescs.Count];
			for (int i = 0; i < locators.Length; i++) {
				locators [i] = GetGfxLocator (gfxDesc.locatorsDescs [i].name);
			}
			gfxManager.AddGfx (gfxDesc.gfx, locators, gfxDesc.locatorsDescs, EnemyType.LONEWOLF);
		}

		AddTechniqueGfx (playerState.MissTechnique);
		AddTechniqueGfx (playerState.GetPushedTechnique);
		AddTechniqueGfx (playerState.IdleToClashTechnique);
		AddTechniqueGfx (playerState.AttackToClashTechnique);
		AddTechniqueGfx (playerState.DeathTechnique);
		AddTechniqueGfx (playerState.HeavyDeathTechnique);
		AddTechniqueGfx (playerState.HeavyDamageTechnique);
		AddTechniqueGfx (playerState.WakeUpTechnique);
		AddTechniqueGfx (playerState.WakeUpWoundedTechnique);
		AddTechniqueGfx (playerState.IntroTechnique);
		
		foreach (LWItemTechnique technique in playerState.KaiTechniques) {
			AddTechniqueGfx (technique);
		}
		
		foreach (LWItemTechnique technique in playerState.DamageTechniques) {
			AddTechniqueGfx (technique);
		}
		
		foreach(LWItemTechnique damageOverride in playerState.DamageOverrides.Values)
		{
			AddTechniqueGfx(damageOverride);	
		}
		
		foreach (LWItemTechnique technique in playerState.WinTechniques) {
			AddTechniqueGfx (technique);
		}
		
		// Buff gfx are registered for every buff in playerState.Buffs, resolved the same way as
		// the player's own descriptors.
		foreach (LWBuff buff in playerState.Buffs) {
			
			foreach(GfxDescriptor each in buff.gfxDescriptors) {
				Log.LogDebug ("Adding gfx " + each.gfx);
				Transform[] locators = new Transform[each.locatorsDescs.Count];
				for (int i = 0; i < locators.Length; i++) {
					Log.LogDebug ("Adding gfx locator " + each.locatorsDescs [i].name);
					locators [i] = GetGfxLocator (each.locatorsDescs [i].name);
				}
				gfxManager.AddGfx (each.gfx, locators, each.locatorsDescs, EnemyType.LONEWOLF);
			}
		}
	}
	
	/// <summary>
	/// The cooldown for a belt item tag is read from playerState.
	/// </summary>
	float GetBeltCooldownTime (ItemTag tag) {
		return playerState.GetBeltCooldownTime(tag);
	}
}
