/*
 * Base combatant component that subclasses build on. Most getters and hooks here return zero, null
 * or false or do nothing, and subclasses override them to give real values. The class itself runs
 * the shared machinery: effect locators, a blob shadow, a sound bank, per-fighter timers, and the
 * bookkeeping for buffs, debuffs and a single combat behaviour. A buff or debuff is looked up by
 * id in the Buffs catalogue, then added to ActiveBuffs, ActiveDebuffs or the Behaviour slot.
 * Adding it can start a timer, register a modifier set with ModifierManager, and fire named
 * SendMessage hooks. When the timer runs out, OnBuffTimeOver sends the effect back to the matching
 * removal method. Awake must run before locator lookups. The registry, the timers list and the
 * overridden collection properties are not set up here and must exist before the methods that use
 * them run.
 */
using System;
using UnityEngine;
using Frantic.Controls;
using System.Collections;
using System.Collections.Generic;
using Common.Logging;

/// <summary>
/// Implements ISoundCueAttachPointProvider so that sound cues can ask this fighter where its head,
/// body and foot are.
/// </summary>
public class LWFighter : LWActorFSM, ISoundCueAttachPointProvider
{
    //@NOTE: this is a public ONLY so AIs can access its registry with minimal code
    [HideInInspector]
    public Registry registry;

    /// <summary>
    /// RotateToTarget, NotifyParryToTarget, NotifyDodgeToTarget and ActivateToTargetGfx all
    /// dereference this without a null check. OnDestroy clears it.
    /// </summary>
    protected LWFighter target;

    public bool showEnduranceBar = false;
    public bool showKaiBar = false;

    public Transform headTransform;

    public Transform bodyTransform;

    public Transform footTransform;

    public Transform shieldTransform;

    public Transform telekinesisTargetTransform;

    public Transform cameraTarget;
    /// <summary>
    /// GetGfxLocator searches this array by name, ignoring case, once the standard names have
    /// failed. The array must be non-null whenever a lookup gets that far.
    /// </summary>
    public Transform[] gfxLocators;

    /// <summary>
    /// Filled in Awake with the lowercase keys "body", "head" and "shield". GetGfxLocator
    /// lowercases its argument before looking it up here.
    /// </summary>
    protected Dictionary<string, Transform> standardGfxLocators;

    [HideInInspector]
    public SkirmishData skirmishData;

    public SoundBankDesc[] soundBankDesc;

    /// <summary>
    /// Only InitBaseSoundBank creates this. Until then it is null, and BasePlaySound, BaseStopSound
    /// and HasSound quietly do nothing or return false.
    /// </summary>
    SoundBank soundBank;

    protected LWGfxManager gfxManager;

    protected LWEnemySpawnPoint spawnPoint;

    [HideInInspector]
    public LWConsumablePowerUpdater healthUpdater;
    [HideInInspector]
    public LWConsumablePowerUpdater enduranceUpdater;
    [HideInInspector]
    public LWConsumablePowerUpdater kaiUpdater;

    /// <summary>
    /// Every timer made by CreateTimer or CreateBuffTimer is added to this list, and the matching
    /// lookups, pauses and removals work through it. This class never allocates it.
    /// </summary>
    [HideInInspector]
    public List<LWTimer> timers;
    protected float introDelay;

    // workaround to keep all the sword of the sun stances working with the new defensive stance
    [HideInInspector]
    public bool isInDefensiveStance;

    public float shadowScale = 1.0f;
    public float shadowHeight = 1.0f;

    /// <summary>
    /// Created in Awake, or later by ForceSimpleShadow if that attempt produced nothing. OnEnable
    /// and OnDisable switch it on and off, and OnDestroy destroys it.
    /// </summary>
    private SimpleShadow simpleShadow;

    /// <summary>
    /// Only ApplyDebuff checks this list. ApplyBuff ignores it.
    /// </summary>
    [HideInInspector]
    public List<BuffId> buffImmunities;

    private bool heavyDamageImmune = false;

    [HideInInspector]
    public bool invulnerableToDebuffs = false;

    public bool refillKaiOnDeath = true;

    // -------------------------------------------------------

    Transform ISoundCueAttachPointProvider.GetHead()
    {
        return this.headTransform;
    }

    Transform ISoundCueAttachPointProvider.GetBody()
    {
        return this.bodyTransform;
    }

    Transform ISoundCueAttachPointProvider.GetFoot()
    {
        // Falls back to the body when no foot transform is assigned, so a cue attached at the foot
        // still gets a position.
        return this.footTransform != null ? this.footTransform : this.bodyTransform;
    }

    // -------------------------------------------------------

    protected virtual void Awake()
    {
        skirmishData = new SkirmishData();

        gfxManager = new LWGfxManager();

        // Keys are fixed and distinct, so Add cannot throw. An unassigned transform is still
        // stored as null under its key, and a lookup of that name returns null rather than falling
        // through.
        standardGfxLocators = new Dictionary<string, Transform>();
        standardGfxLocators.Add("body", bodyTransform);
        standardGfxLocators.Add("head", headTransform);
        standardGfxLocators.Add("shield", shieldTransform);

        // The last argument is false here. ForceSimpleShadow makes the shadow with true.
        simpleShadow = SimpleShadow.MakeShadow(bodyTransform, shadowScale, shadowHeight, false);

        buffImmunities = new List<BuffId>();
    }

    // -------------------------------------------------------

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Once started, this loops until the coroutine is stopped or the component is destroyed. Every
    /// 5 seconds it logs that the object is alive, and it adds a warning whenever Book.Instance
    /// exists.
    /// </summary>
    private IEnumerator CheckIfLivingDead()
    {
        while (true)
        {
            yield return new WaitForSeconds(5.0f);
            Log.LogInfo("Object {0} is still living", this.transform.GetHierarchyName());
            if (Book.Instance != null)
            {
                Log.LogWarning("LIVING DEAD FOUND! ZOMBIE APOCALYPSE! object {0} is still living in book mode!", this.transform.GetHierarchyName());
            }
        }
    }

    // -------------------------------------------------------

    public virtual LWFighter Target
    {
        get { return target; }
        set { target = value; }
    }

    protected LWFighter selectedTarget;

    public virtual LWFighter SelectedTarget
    {
        get { return selectedTarget; }
        set { selectedTarget = value; }
    }

    public virtual void OnFighterClicked(LWFighter fighter)
    {
    }

    /// <summary>
    /// This hides object.GetType(). A call through an LWFighter reference returns an EnemyType,
    /// which the base class leaves as UNDEFINED.
    /// </summary>
    public virtual EnemyType GetType()
    {
        return EnemyType.UNDEFINED;
    }

    /// <summary>
    /// These stat getters return 0 in the base class, so any formula that reads them gets no
    /// contribution until a subclass overrides them.
    /// </summary>
    public virtual float GetStrength()
    {
        return 0.0f;
    }
    public virtual float GetOutfitArmor()
    {
        return 0.0f;
    }

    public virtual float GetParryArmor()
    {
        return 0.0f;
    }

    public virtual float GetWeaponDamageMod()
    {
        return 0.0f;
    }

    public virtual float GetIntelligence()
    {
        return 0.0f;
    }
    public virtual float GetStrengthMod()
    {
        return 0.0f;
    }
    public virtual float GetIntelligenceMod()
    {
        return 0.0f;
    }
    public virtual float GetHeavyDamageProbability()
    {
        return 0.0f;
    }

    public bool HeavyDamageImmune
    {
        get { return heavyDamageImmune; }
        set { heavyDamageImmune = value; }
    }

    public virtual LWDodgeDifficulty GetClashDifficulty()
    {
        // The base class reports clashes against it as IMPOSSIBLE.
        return LWDodgeDifficulty.IMPOSSIBLE;
    }

    /// <summary>
    /// The base class has no health, endurance or kai pools. Callers get null unless a subclass
    /// supplies them.
    /// </summary>
    public virtual LWConsumablePower GetHealth()
    {
        return null;
    }

    public virtual LWConsumablePower GetEndurance()
    {
        return null;
    }

    public virtual LWConsumablePower GetKai()
    {
        return null;
    }

    public virtual LWItemTechnique GetTechniqueFromTarget(LWItemTechniqueTags techniqueTag)
    {
        return null;
    }

    public virtual LWItemTechnique GetTechniqueFromFighter(LWFighter fighter, LWItemTechniqueTags techniqueTag)
    {
        return null;
    }

    /// <summary>
    /// The base class returns null, and AddBuff, RemoveBuff, GetActiveBuffByType and the other buff
    /// walkers dereference this. Any fighter that receives buffs must override it with a live list.
    /// </summary>
    public virtual List<LWBuff> ActiveBuffs
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// The base class getter returns null and the setter discards its value. The debuff methods
    /// need a subclass override that returns a real list.
    /// </summary>
    public virtual List<LWBuff> ActiveDebuffs
    {
        get
        {
            return null;
        }
        set
        {
        }
    }

    /// <summary>
    /// The catalogue of every buff, debuff and behaviour this fighter can receive. GetBuffByType
    /// searches it by id.
    /// </summary>
    protected virtual List<LWBuff> Buffs
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// A single behaviour slot. SetBehaviour and UnsetBehaviour write it through this setter, which
    /// does nothing in the base class, so the slot only holds a value when a subclass stores it.
    /// </summary>
    public virtual LWCombatBehaviour Behaviour
    {
        get
        {
            return null;
        }
        set
        {

        }
    }

    /// <summary>
    /// AddBuff, AddDebuff, SetBehaviour and the removal methods register and remove modifier sets
    /// here. The base class returns null.
    /// </summary>
    protected virtual LWModifierManager ModifierManager
    {
        get
        {
            return null;
        }
    }

    public virtual float SwordOfTheSunDamageFactor
    {
        get
        {
            return 0.0f;
        }
    }

    public virtual bool HasHigherGrade(LWFighter fighter)
    {
        return false;
    }

    public virtual void AddModifierSet(string modifierSetName, LWModifierSet modifierSet)
    {
    }

    public virtual void RemoveModifierSet(string modifierSetName)
    {
    }

    public virtual bool IsDisarmed()
    {
        return false;
    }

    /// <summary>
    /// Any difficulty other than Easy counts as "Hard". No separator is inserted, so valueId must
    /// carry its own. For example, "/Damage" on Hard reads "Combat/Hard/Damage". A missing key
    /// yields 0.
    /// </summary>
    public float GetDifficultyBasedValue(string valueId)
    {
        string difficulty = (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy) ? "Easy" : "Hard";

        return registry.GetFloat("Combat/" + difficulty + valueId, 0.0f);
    }

    public float IntroDelay
    {
        get { return introDelay; }
        set { introDelay = value; }
    }

    /// <summary>
    /// Resolves in this order. The literal "null" in any case returns null. Next come the standard
    /// body, head and shield names. Then the gfxLocators array is searched by object name, ignoring
    /// case. Anything else falls back to the fighter's own transform. For example, "Head" returns
    /// headTransform, and an unknown "Tail" returns this.transform.
    /// </summary>
    public Transform GetGfxLocator(string locatorName)
    {
        Transform locator = null;

        if (locatorName.ToLower() == "null")
        {
            return null;
        }

        if (standardGfxLocators.TryGetValue(locatorName.ToLower(), out locator))
        {
            return locator;
        }

        foreach (Transform t in gfxLocators)
        {
            if (t.name.Equals(locatorName, StringComparison.OrdinalIgnoreCase))
            {
                return t;
            }
        }

        // An unknown name never returns null. Effects end up at the fighter's root instead.
        return this.transform;
    }

    public virtual bool MindBlastImmune()
    {
        return false;
    }

    public virtual bool HasSixthSense()
    {
        return false;
    }

    public virtual bool HasCamouflage()
    {
        return false;
    }

    public virtual bool CanWaitAnimationBeExecuted()
    {
        return false;
    }

    public virtual bool CanFighterBeenSpawned()
    {
        return false;
    }

    public virtual bool CanFighterDefence()
    {
        return false;
    }

    public virtual bool CanFinishingBeExecuted()
    {
        return false;
    }

    public virtual bool CanFighterBeSixthSenseTarget()
    {
        return false;
    }

    public virtual bool CanFighterExecuteForcedAttack()
    {
        return false;
    }

    public virtual bool IsDead()
    {
        return false;
    }

    public virtual void ResetOrientation()
    {
    }

    /// <summary>
    /// Target must be set, or this throws.
    /// </summary>
    public virtual void RotateToTarget()
    {
        transform.LookAt(Target.transform);
    }

    /// <summary>
    /// Empty notification and lifecycle hooks that other combat code calls on any fighter.
    /// Subclasses override the ones they react to.
    /// </summary>
    public virtual void OnDamage(float damagePoints = 0.0f)
    {
    }

    public virtual void OnPostDamage()
    {
    }

    public virtual void OnPostDeath()
    {
    }

    public virtual void OnAttackNotification(AttackData attackData)
    {
    }

    public virtual void OnMindBlastNotification(AttackData attackData)
    {
    }

    public virtual void OnParryNotification()
    {
    }

    public virtual void OnDodgeNotification()
    {
    }

    public virtual void OnNotification(string notification, LWFighter sender = null)
    {
    }

    public virtual void ToggleDebug(bool debugOn)
    {
    }

    public virtual void OnCombatLocked(LWFighter locker)
    {
    }

    /// <summary>
    /// The base class refuses every lock request.
    /// </summary>
    public virtual bool AcceptLockRequest(LWFighter unlocker)
    {
        return false;
    }

    public virtual void OnCombatUnlocked(LWFighter unlocker)
    {
    }

    public virtual void OnSelected(bool selected)
    {
    }

    // ------------------------------------
    // Common
    // ------------------------------------

    protected virtual void OnDestroy()
    {
        // Releases the sound bank and shadow created in InitBaseSoundBank and Awake, then drops
        // the fighter references so they do not outlive this component.
        if (soundBank != null)
        {
            soundBank.Dispose();
        }

        if (simpleShadow != null)
        {
            GameObject.Destroy(simpleShadow);
        }


        target = null;
        selectedTarget = null;
        spawnPoint = null;
    }

    void OnEnable()
    {
        // Keeps the shadow's GameObject active state in step with this component being enabled or
        // disabled.
        if (simpleShadow != null)
        {
            simpleShadow.gameObject.SetActive(true);
        }
    }

    void OnDisable()
    {
        if (simpleShadow != null)
        {
            simpleShadow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Does nothing when no shadow was created. The fade time defaults to one second.
    /// </summary>
    public void SetShadowVisible(bool visible, float fadeTime = 1.0f)
    {
        if (simpleShadow != null)
        {
            simpleShadow.SetVisible(visible, fadeTime);
        }
    }

    // ------------------------------------
    // Notifications
    // ------------------------------------

    protected void NotifyParryToTarget()
    {
        // Calls the target directly, so Target must be non-null. NotifyTarget below goes through
        // the combat manager instead.
        Target.OnParryNotification();
    }

    protected void NotifyDodgeToTarget()
    {
        Target.OnDodgeNotification();
    }

    protected void NotifyTarget(string message)
    {
        // Routes the message through the arena's combat manager rather than calling Target
        // directly.
        LWArenaManager.combatManager.NotifyTarget(this, message);
    }

    public void Shake(string shakeId)
    {
        LWArenaManager.cameraManager.Shake(shakeId);
    }

    /// <summary>
    /// Builds one bank and loads the cues of every descriptor into it, with the body transform as
    /// their attach point. It does nothing when soundBankDesc is null.
    /// </summary>
    public void InitBaseSoundBank()
    {
        if (soundBankDesc != null)
        {
            soundBank = new SoundBank();

            foreach (SoundBankDesc entry in soundBankDesc)
            {
                soundBank.LoadCues(entry, bodyTransform);
            }
        }
    }

    public virtual void ShowGui()
    {
    }

    public virtual void HideGui()
    {
    }

    public virtual void VirtPlaySound(string key)
    {
    }

    /// <summary>
    /// The cue is resolved against AudioManager's shared bank, with this fighter as attach point
    /// provider, and played at volume 1. A missing key only logs a warning.
    /// </summary>
    public void BasePlaySound(string key)
    {
        if (soundBank != null)
        {
            SoundCue cue = soundBank.GetCue(key, AudioManager.instance.SoundBank, this);

            if (cue != null)
            {
                cue.Play(1.0f);
            }
            else
            {
                Log.LogWarning("BasePlaySound: sound '{0}' not found", key);
            }
        }
    }

    public bool HasSound(string key)
    {
        // Uses the same lookup as BasePlaySound, so it is true exactly when BasePlaySound would
        // find a cue.
        return soundBank != null && soundBank.GetCue(key, AudioManager.instance.SoundBank, this) != null;
    }

    public void BaseStopSound(string key)
    {
        if (soundBank != null)
        {
            // Uses the single-argument GetCue overload, unlike BasePlaySound and HasSound.
            SoundCue cue = soundBank.GetCue(key);

            if (cue != null)
            {
                cue.Stop();
            }
            else
            {
                Log.LogWarning("BaseStopSound: sound '{0}' not found", key);
            }
        }
    }

    public LWEnemySpawnPoint SpawnPoint
    {
        get { return spawnPoint; }
        set { spawnPoint = value; }
    }

    public virtual void ShowHiddenBars(bool show)
    {
    }

    public virtual bool IsInCooldown()
    {
        return false;
    }

    // ---------------------------------------------------
    // Buffs and debuffs methods
    // ---------------------------------------------------

    public virtual void ApplyBuff(BuffId buffId, bool showBuffIcon = true)
    {
        // Resolved from the Buffs catalogue. Unlike ApplyDebuff, buffImmunities is not consulted,
        // so the only refusal is a buff missing from the catalogue, which is logged and shown with
        // the immune flag.
        LWBuff buff = GetBuffByType(buffId);

        if (buff != null)
        {
            AddBuff(buff, showBuffIcon);
        }
        else
        {
            Log.LogInfo("{0} is invulnerable to {1} buff", this, buffId.ToString());
            ShowBuff(buffId, true);
        }
    }

    /// <summary>
    /// Passed to onSet hooks, and to onReset hooks for debuffs. A handler that sets
    /// skipBuffAddition to true stops the add from continuing after the hook returns.
    /// </summary>
    public class OnSetHandlerArgs
    {
        public LWBuff buff;
        public bool skipBuffAddition;

        public OnSetHandlerArgs()
        {
            buff = null;
            skipBuffAddition = false;
        }
    }

    // ---------------------------------------------------
    // Timer methods
    // ---------------------------------------------------

    protected void RestartPlayerTimers()
    {
        // Restart and pause are applied to every timer in the list, including the buff timers.
        foreach (LWTimer timer in timers)
        {
            timer.Restart();
        }
    }

    protected void PausePlayerTimers()
    {
        foreach (LWTimer timer in timers)
        {
            timer.Pause();
        }
    }

    /// <summary>
    /// The oneShot flag marks the modifier as single-use. The other fields come straight from the
    /// arguments.
    /// </summary>
    protected LWValueModifier CreateOneShotModifier(LWTargetAttribute targetAttribute, LWBlendMode blendMode, float value)
    {
        return new LWValueModifier()
        {
            targetAttribute = targetAttribute,
            blendMode = blendMode,
            value = value,
            oneShot = true
        };
    }

    protected void SetCriticalAttack(LWItemTechnique technique)
    {
        // Multiplies the technique's damage by "Combat/CriticBonus" from the registry, under the
        // "Global" set. With a bonus of 1.5, a 20-damage hit becomes 30. If the key is missing the
        // default is 0, which multiplies damage to zero.
        technique.ModifierManager.AddModifier("Global", CreateOneShotModifier(LWTargetAttribute.TECHNIQUE_DAMAGE_MULTIPLIER, LWBlendMode.MULTIPLY, registry.GetFloat("Combat/CriticBonus", 0.0f)));
    }

    /// <summary>
    /// Matches on both the modifier set's identity and the OnBuffTimeOver handler. A timer made
    /// through the public CreateTimer with another handler for the same buff is not found here, so
    /// use GetTimer for that.
    /// </summary>
    protected LWModifierSetTimer GetBuffTimer(LWBuff buff)
    {
        foreach (LWTimer timer in timers)
        {
            if (timer is LWModifierSetTimer)
            {
                LWModifierSetTimer t = timer as LWModifierSetTimer;

                if (t.ModifierSet == buff && t.onTimeOver == OnBuffTimeOver)
                {
                    return t;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Same search as GetBuffTimer, but for any handler. Delegate equality compares both target and
    /// method, so the handler must come from the same instance.
    /// </summary>
    protected LWModifierSetTimer GetTimer(LWBuff buff, EventHandler onTimeOver)
    {
        foreach (LWTimer timer in timers)
        {
            if (timer is LWModifierSetTimer)
            {
                LWModifierSetTimer t = timer as LWModifierSetTimer;

                if (t.ModifierSet == buff && t.onTimeOver == onTimeOver)
                {
                    return t;
                }
            }
        }

        return null;
    }

    protected void CreateBuffTimer(LWBuff buff)
    {
        // The timer lives on its own GameObject, named after the buff and parented to the fighter.
        GameObject go = new GameObject(buff.ToString(), typeof(LWModifierSetTimer));
        go.SetParent(gameObject);

        LWModifierSetTimer timer = go.GetComponent<LWModifierSetTimer>();
        timer.ModifierSet = buff;
        timer.onTimeOver = OnBuffTimeOver;

        // A timer created while combat is locked starts out paused and only begins counting when
        // RestartPlayerTimers runs.
        if (LWArenaManager.combatManager.IsCombatUnlocked())
        {
            timer.Restart();
        }
        else
        {
            timer.Pause();
        }

        timers.Add(timer);
    }

    public void CreateTimer(LWBuff buff, float time, EventHandler onTimeOver)
    {

        GameObject go = new GameObject(buff.ToString(), typeof(LWModifierSetTimer));
        go.SetParent(gameObject);

        LWModifierSetTimer timer = go.GetComponent<LWModifierSetTimer>();
        timer.ModifierSet = buff;
        timer.Time = time;
        timer.onTimeOver = onTimeOver;

        if (LWArenaManager.combatManager.IsCombatUnlocked())
        {
            timer.Restart();
        }
        else
        {
            timer.Pause();
        }

        timers.Add(timer);
    }

    protected void CreateTimer(float time, EventHandler onTimeOverHandler)
    {
        // This plain timer is not parented to the fighter, unlike the buff timers. DestroyTimer
        // removes it from the list and destroys its object.
        GameObject go = new GameObject("Timer");

        LWTimer timer = go.AddComponent<LWTimer>();
        timer.Time = time;
        timer.onTimeOver = onTimeOverHandler;

        if (LWArenaManager.combatManager.IsCombatUnlocked())
        {
            timer.Restart();
        }
        else
        {
            timer.Pause();
        }

        timers.Add(timer);
    }

    protected void DestroyTimer(LWTimer timer)
    {
        timers.Remove(timer);
        GameObject.Destroy(timer.gameObject);
    }

    /// <summary>
    /// GetBuffTimer returns null when the buff has no OnBuffTimeOver timer, and Reset would then
    /// throw. Only call this for a timed buff that is currently active.
    /// </summary>
    public void ResetBuffTimer(LWBuff buff)
    {
        LWModifierSetTimer timer = GetBuffTimer(buff);
        timer.Reset();
    }

    protected void ResetTimer(LWBuff buff, EventHandler onTimeOverHandler)
    {
        LWModifierSetTimer timer = GetTimer(buff, onTimeOverHandler);
        timer.Reset();
    }

    /// <summary>
    /// Same precondition as ResetBuffTimer. RemoveBuff, RemoveDebuff and UnsetBehaviour check
    /// GetBuffTimer first before calling this.
    /// </summary>
    protected void RemoveBuffTimer(LWBuff buff)
    {
        LWModifierSetTimer timer = GetBuffTimer(buff);

        timers.Remove(timer);
        GameObject.Destroy(timer.gameObject);
    }

    public void RemoveTimer(LWBuff buff, EventHandler onTimeOverHandler)
    {
        LWModifierSetTimer timer = GetTimer(buff, onTimeOverHandler);

        timers.Remove(timer);
        GameObject.Destroy(timer.gameObject);

        Log.LogInfo("NUM TIMERS = {0}", timers.Count);
    }

    /// <summary>
    /// The expired timer is removed from the list before the effect is routed. The Remove and Unset
    /// methods below therefore find no timer through GetBuffTimer and skip RemoveBuffTimer. Destroy
    /// is deferred to the end of the frame, so timer.ModifierSet can still be read after the call.
    /// </summary>
    protected void OnBuffTimeOver(System.Object sender, System.EventArgs args)
    {
        LWModifierSetTimer timer = sender as LWModifierSetTimer;

        timers.Remove(timer);
        GameObject.Destroy(timer.gameObject);

        // Behaviours are tested first, then membership in ActiveDebuffs. Anything else is treated
        // as a buff.
        if (timer.ModifierSet is LWCombatBehaviour)
        {
            UnsetBehaviour(timer.ModifierSet as LWCombatBehaviour, true);
        }
        else if (ActiveDebuffs.Contains(timer.ModifierSet as LWBuff))
        {
            RemoveDebuff(timer.ModifierSet as LWBuff, true);
        }
        else
        {
            RemoveBuff(timer.ModifierSet as LWBuff, true);
        }
    }

    /// <summary>
    /// Returns the first catalogue entry with this id, or null. The same catalogue instance is what
    /// gets stored in the active lists and matched by identity in the timer lookups.
    /// </summary>
    public LWBuff GetBuffByType(BuffId id)
    {
        foreach (LWBuff b in Buffs)
        {
            if (b.id == id)
            {
                return b;
            }
        }

        return null;
    }

    public LWBuff GetActiveBuffByType(BuffId id)
    {
        foreach (LWBuff b in ActiveBuffs)
        {
            if (b.id == id)
            {
                return b;
            }
        }
        return null;
    }

    /// <summary>
    /// These gfx methods delegate straight to the fighter's own LWGfxManager created in Awake.
    /// </summary>
    public LWGfx GetGfx(string gfxId)
    {
        return gfxManager.GetGfx(gfxId);
    }

    public void StopAllGfx(string gfxId)
    {
        gfxManager.StopAllGfx(gfxId);
    }

    public void StopLoopingGfx(string gfxId)
    {
        gfxManager.StopLoopingGfx(gfxId);
    }

    public void DeactivateAllGfx(string name)
    {
        gfxManager.DeactivateAllGfx(name);
    }

    public LWBuff GetActiveDebuffByType(BuffId id)
    {
        foreach (LWBuff b in ActiveDebuffs)
        {
            if (b.id == id)
            {
                return b;
            }
        }

        return null;
    }

    // ----------------------------------------------------

    /// <summary>
    /// Overridable method called when the buff is shown in the bar
    /// </summary>
    /// <param name="buffId">The id of the buff</param>
    protected virtual void ShowBuffOnBar(BuffId buffId)
    {
    }

    /// <summary>
    /// Counterpart of ShowBuffOnBar. Every removal path calls it, whether or not a removal icon is
    /// shown.
    /// </summary>
    protected virtual void HideBuffFromBar(BuffId buffId)
    {
    }
    
    // ----------------------------------------------------

    public virtual void ShowBuff(BuffId buffId, bool immune = false)
    {
    }

    public virtual void ShowBuffRemoval (BuffId buffId)
    {
    }

    /// <summary>
    /// An id that is already active is refreshed, never duplicated. If the buff has an onReset
    /// hook, it gets a message with no argument; otherwise a timed buff gets its timer reset, but
    /// never both. For a new id, the onSet hook runs first and may cancel the add. The buff is then
    /// listed, timed, has its modifiers registered, and is shown.
    /// </summary>
    public void AddBuff(LWBuff buff, bool showBuffIcon = true)
    {
        LWBuff existingBuff = GetActiveBuffByType(buff.id);

        if (existingBuff != null)
		{
			if (!string.IsNullOrEmpty (buff.onReset))
			{
				SendMessage (buff.onReset);
			}
			else if (buff.IsTimed())
			{
				// The timer is found by the identity of the passed buff object, so it must be the
				// same instance that was added earlier.
				ResetBuffTimer(buff);
			}

			if (showBuffIcon)
			{
				ShowBuff(buff.id);

				if (!string.IsNullOrEmpty(buff.soundOnApply))
				{
					BasePlaySound(buff.soundOnApply);
				}
			}
		}
		else
		{
            OnSetHandlerArgs handlerArgs = new OnSetHandlerArgs();
            handlerArgs.buff = buff;

			if (!string.IsNullOrEmpty (buff.onSet)) 
			{
                 // RequireReceiver makes Unity report an error when no component on this
                 // GameObject has a method with that name.
                 SendMessage (buff.onSet, handlerArgs, SendMessageOptions.RequireReceiver);

                 if (handlerArgs.skipBuffAddition)
                 {
                     return;
                 }
			}

			ActiveBuffs.Add (buff);

            if (buff.IsTimed())
            {
                CreateBuffTimer(buff);
            }

            if (!buff.IsEmpty())
            {
                // The set is keyed by buff.ToString(). RemoveBuff removes it with the same key, so
                // the string must not change while the buff is active.
                ModifierManager.AddModifierSet(buff.ToString(), buff);
            }

            if (showBuffIcon)
			{
			    ShowBuff(buff.id);

                if (!string.IsNullOrEmpty(buff.soundOnApply))
			{
				BasePlaySound(buff.soundOnApply);
                }
			}

            // The bar entry is shown even when showBuffIcon is false.
            ShowBuffOnBar(buff.id);

        }
    }

    /// <summary>
    /// Runs in this order: the onUnset hook, which gets the buff itself; the modifiers; the list
    /// entry; any timer; the removal icon; and the bar. The hook therefore still sees the buff's
    /// modifiers in effect.
    /// </summary>
    public void RemoveBuff(LWBuff buff, bool showBuffRemovalIcon = true)
    {
        if (!string.IsNullOrEmpty(buff.onUnset))
        {
            SendMessage(buff.onUnset, buff);
        }

        if (!buff.IsEmpty())
        {
            ModifierManager.RemoveModifierSet(buff.ToString());
        }

        ActiveBuffs.Remove(buff);

        // The check keeps RemoveBuffTimer from throwing when the buff is untimed, or when
        // OnBuffTimeOver has already taken its timer out of the list.
        if (GetBuffTimer(buff) != null)
        {
            RemoveBuffTimer(buff);
        }

        if (showBuffRemovalIcon)
        {
            ShowBuffRemoval(buff.id);
        }
        
        HideBuffFromBar(buff.id);
    }

    //-----------------------------------------------------------//

    protected void AddDebuff(LWBuff debuff, bool showDebuffIcon = true)
    {
        // Mirrors AddBuff with one difference. When refreshing, the onReset hook receives the
        // handler args, and a handler that sets skipBuffAddition suppresses the icon and sound.
        // The reset itself has already happened by then.
        LWBuff existingDebuff = GetActiveDebuffByType(debuff.id);

        OnSetHandlerArgs onSetHandlerArgs = new OnSetHandlerArgs();
        onSetHandlerArgs.buff = debuff;
        
        if (existingDebuff != null)
        {
            if (!string.IsNullOrEmpty(debuff.onReset))
            {
                SendMessage(debuff.onReset, onSetHandlerArgs);
            }
            else if (debuff.IsTimed())
            {
                ResetBuffTimer(debuff);
            }

            if (!onSetHandlerArgs.skipBuffAddition)
            {
                if (showDebuffIcon)
                {
                    ShowBuff(debuff.id);

                    if (!string.IsNullOrEmpty(debuff.soundOnApply))
                    {
                        BasePlaySound(debuff.soundOnApply);
                    }
                }
            }
        }
        else
        {
            if (!string.IsNullOrEmpty(debuff.onSet))
            {
                SendMessage(debuff.onSet, onSetHandlerArgs, SendMessageOptions.RequireReceiver);

                if(onSetHandlerArgs.skipBuffAddition)
                {
                    return;
                }
            }

            ActiveDebuffs.Add(debuff);

            if (debuff.IsTimed())
            {
                CreateBuffTimer(debuff);
            }

            if (!debuff.IsEmpty())
            {
                ModifierManager.AddModifierSet(debuff.ToString(), debuff);
            }

            if (showDebuffIcon)
            {
                ShowBuff(debuff.id);

                if (!string.IsNullOrEmpty(debuff.soundOnApply))
                {
                    BasePlaySound(debuff.soundOnApply);
                }
            }

            ShowBuffOnBar(debuff.id);
        }
    }

    /// <summary>
    /// Same order and timer guard as RemoveBuff, but on the debuff list.
    /// </summary>
    public void RemoveDebuff(LWBuff debuff, bool showBuffRemovalIcon = true)
    {
        if (!string.IsNullOrEmpty(debuff.onUnset))
        {
            SendMessage(debuff.onUnset, debuff);
        }

        if (!debuff.IsEmpty())
        {
            ModifierManager.RemoveModifierSet(debuff.ToString());
        }

        ActiveDebuffs.Remove(debuff);

        if (GetBuffTimer(debuff) != null)
        {
            RemoveBuffTimer(debuff);
        }

        if (showBuffRemovalIcon)
        {
            ShowBuffRemoval(debuff.id);
        }

        HideBuffFromBar(debuff.id);
    }

    /// <summary>
    /// Only one behaviour is held at a time. For example, with current priority 2: a new behaviour
    /// with the same id and priority 2 or more is only refreshed; a different id with priority 2 or
    /// 3 replaces it; priority 1 is rejected. A rejection is shown as immune and fires
    /// OnLowPrioritySetFailed if that hook is set.
    /// </summary>
    protected void SetBehaviour(LWCombatBehaviour behaviour, bool showDebuffIcon = true)
    {
        // already having behaviour
        if (Behaviour != null && behaviour.priority >= Behaviour.priority)
        {
            // SAME TYPE OF BEHAVIOUR
            // HANDLING SPAM BEHAVIOUR - START
            if (Behaviour.id == behaviour.id)
            {
                if (!string.IsNullOrEmpty(behaviour.onReset))
                {
                    SendMessage(behaviour.onReset);
                }
                else if (behaviour.IsTimed())
                {
                    ResetBuffTimer(behaviour);
                }
                if (showDebuffIcon)
                {
                    ShowBuff(behaviour.id);

                    if (!string.IsNullOrEmpty(behaviour.soundOnApply))
                    {
                        BasePlaySound(behaviour.soundOnApply);
                    }
                }
                return;
            }
            // HANDLING SPAM BEHAVIOUR - END

            if (Behaviour.IsTimed())
            {
                // The old timer is removed here, so UnsetBehaviour's own GetBuffTimer check finds
                // nothing and skips the removal.
                RemoveBuffTimer(Behaviour);
            }

            UnsetBehaviour(Behaviour);
        }

        // After an UnsetBehaviour above, the slot is null when the subclass setter stores it, so
        // this passes on the null test.
        if (Behaviour == null || (Behaviour != null && behaviour.priority >= Behaviour.priority))
        {
            OnSetHandlerArgs onSetHandlerArgs = new OnSetHandlerArgs();
            onSetHandlerArgs.buff = behaviour;

			if (!string.IsNullOrEmpty(behaviour.onSet)) 
			{
                SendMessage(behaviour.onSet, onSetHandlerArgs,  SendMessageOptions.RequireReceiver);

                if (onSetHandlerArgs.skipBuffAddition)
                {
                    return;
                }
			}
			Behaviour = behaviour;

            if (behaviour.IsTimed())
            {
                CreateBuffTimer(behaviour);
            }

            if (!behaviour.IsEmpty())
            {
                ModifierManager.AddModifierSet(behaviour.ToString(), behaviour);
            }

            if (showDebuffIcon)
            {
                ShowBuff(behaviour.id);

                if (!string.IsNullOrEmpty(behaviour.soundOnApply))
                {
                    BasePlaySound(behaviour.soundOnApply);
                }
            }

            ShowBuffOnBar(behaviour.id);
        }
        else
        {
            ShowBuff(behaviour.id, true);

            if (!string.IsNullOrEmpty(behaviour.OnLowPrioritySetFailed))
                SendMessage(behaviour.OnLowPrioritySetFailed, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// The slot is cleared before the timer lookup, following the same order as RemoveBuff.
    /// </summary>
    public void UnsetBehaviour(LWCombatBehaviour behaviour, bool showBuffRemovalIcon = true)
	{
		if (!string.IsNullOrEmpty (behaviour.onUnset)) 
		{
			SendMessage(behaviour.onUnset, behaviour);
		}

        if (!behaviour.IsEmpty())
        {
            ModifierManager.RemoveModifierSet(behaviour.ToString());
        }

        Behaviour = null;

        if (GetBuffTimer(behaviour) != null)
        {
            RemoveBuffTimer(behaviour);
        }

        if (showBuffRemovalIcon)
        {
            ShowBuffRemoval(behaviour.id);
        }
        
        HideBuffFromBar(behaviour.id);
    }

    // on battle pause those buffs that retain permanent effect (sunder armor, behaviours) 
    // should be de-activated so that when pause is removed a reactivation will take place
    public void DeactivateActiveBuffsDebuffs()
    {
        // Each removal drops the element at index 0, and the loop repeats while the list is
        // non-empty. A foreach would throw here because the removal methods change the list.
        // RemoveDebuff must actually shrink the list each time, or this loop never ends.
        while (ActiveDebuffs.Count > 0)
        {
            RemoveDebuff(ActiveDebuffs[0], false);
        }

        if (Behaviour)
        {
            UnsetBehaviour(Behaviour, false);
        }

        while (ActiveBuffs.Count > 0)
        {
            RemoveBuff(ActiveBuffs[0], false);
        }
    }

    /// <summary>
    /// Sunder armor skips the catalogue and buffImmunities entirely. It goes to ApplySunderArmor
    /// and is always put on the bar. Every other id is looked up, checked against buffImmunities,
    /// and sent to SetBehaviour for behaviours or to AddDebuff for the rest.
    /// </summary>
    public virtual void ApplyDebuff(BuffId debuffId, bool showDebuffIcon = true)
    {
        if (debuffId == BuffId.SUNDER_ARMOR)
        {
            ApplySunderArmor();
            ShowBuffOnBar(BuffId.SUNDER_ARMOR);
        }
        else
        {
            LWBuff debuff = GetBuffByType(debuffId);

            if (debuff != null && !buffImmunities.Contains(debuffId))
            {
                if (debuff is LWCombatBehaviour)
                {
                    SetBehaviour(debuff as LWCombatBehaviour, showDebuffIcon);
                }
                else if (debuff is LWBuff)
                {
                    AddDebuff(debuff, showDebuffIcon);
                }
            }
            else
            {
                // A missing catalogue entry and an immunity give the same result: a log line and
                // the immune icon.
                Log.LogInfo("{0} is invulnerable to {1} debuff", this, debuffId.ToString());
                ShowBuff(debuffId, true);
            }
        }
    }

    //-----------------------------------------------------------//

    public bool HasActiveDebuff(BuffId id)
    {
        foreach (LWBuff b in ActiveDebuffs)
        {
            if (b.id == id)
            {
                return true;
            }
        }

        return false;
    }

    //-----------------------------------------------------------//

    public bool HasActiveBuff(BuffId id)
    {
        foreach (LWBuff b in ActiveBuffs)
        {
            if (b.id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks only the single behaviour slot. Behaviours are never in ActiveBuffs or ActiveDebuffs.
    /// </summary>
    public bool HasBehaviour(BuffId id)
    {
        return Behaviour != null && Behaviour.id == id;
    }

    /// <summary>
    /// The first ambient effect found wins, searched in the order buffs, then debuffs, then the
    /// behaviour. NONE means no ambient effect is active.
    /// </summary>
    public BuffId GetActiveAmbientBuff()
    {
        // search in ActiveBuffs
        foreach (LWBuff b in ActiveBuffs)
        {
            if (b.ambient)
            {
                return b.id;
            }
        }

        // search in ActiveDebuffs
        foreach (LWBuff b in ActiveDebuffs)
        {
            if (b.ambient)
            {
                return b.id;
            }
        }

        // search behaviour
        if (Behaviour != null && Behaviour.ambient)
        {
            return Behaviour.id;
        }

        return BuffId.NONE;
    }

    /// <summary>
    /// Only sends onPause messages. Timers are paused separately by PausePlayerTimers. Handlers
    /// must not add or remove effects, because the lists are walked with foreach.
    /// </summary>
    public void PauseActiveBuffs()
    {
        foreach (LWBuff buff in ActiveBuffs)
        {
            if (!string.IsNullOrEmpty(buff.onPause))
            {
                SendMessage(buff.onPause, buff, SendMessageOptions.RequireReceiver);
            }
        }

        foreach (LWBuff debuff in ActiveDebuffs)
        {
            if (!string.IsNullOrEmpty(debuff.onPause))
            {
                SendMessage(debuff.onPause, debuff, SendMessageOptions.RequireReceiver);
            }
        }

        if (Behaviour != null && !string.IsNullOrEmpty(Behaviour.onPause))
        {
            SendMessage(Behaviour.onPause, Behaviour, SendMessageOptions.RequireReceiver);
        }
    }

    /// <summary>
    /// Mirror of PauseActiveBuffs. It only sends onResume messages, with the same rule that
    /// handlers must not change the lists.
    /// </summary>
    public void ResumeActiveBuffs()
    {
        foreach (LWBuff buff in ActiveBuffs)
        {
            if (!string.IsNullOrEmpty(buff.onResume))
            {
                SendMessage(buff.onResume, buff, SendMessageOptions.RequireReceiver);
            }
        }

        foreach (LWBuff debuff in ActiveDebuffs)
        {
            if (!string.IsNullOrEmpty(debuff.onResume))
            {
                SendMessage(debuff.onResume, debuff, SendMessageOptions.RequireReceiver);
            }
        }

        if (Behaviour != null && !string.IsNullOrEmpty(Behaviour.onResume))
        {
            SendMessage(Behaviour.onResume, Behaviour, SendMessageOptions.RequireReceiver);
        }
    }

    //-----------------------------------------------------------//

    public virtual void ActivatePlayerCamera()
    {
        LWArenaManager.cameraManager.ActivatePlayerCamera();
    }

    /// <summary>
    /// Every GoToTargetFX under the effect is aimed at the target's locator named by its
    /// targetLocator, resolved by GetGfxLocator, before the effect runs. Target and the gfx entry
    /// must both exist.
    /// </summary>
    public virtual void ActivateToTargetGfx(string gfxId)
    {
        GoToTargetFX[] fxs = gfxManager.GetGfx(gfxId).GetComponentsInChildren<GoToTargetFX>();

        foreach (GoToTargetFX fx in fxs)
        {
            fx.Play(this.Target.GetGfxLocator(fx.targetLocator));
        }

        gfxManager.ExecuteGfx(gfxId);
    }

    // ------ Sunder Armor specific methods --------------

    public virtual void ApplySunderArmor()
    {
    }

    public virtual void RemoveSunderArmor()
    {
    }

    public virtual bool HasSunderArmor()
    {
        return false;
    }

    public virtual bool ForceCriticAttack()
    {
        return false;
    }

    public virtual bool ForceDodge()
    {
        return false;
    }

    /// <summary>
    /// Does nothing if a shadow already exists. Otherwise it turns off shadow casting on the
    /// renderers of active children and builds a shadow with the flag set to true, enabling it if
    /// one was made.
    /// </summary>
    public void ForceSimpleShadow()
    {
        if (simpleShadow == null)
        {
            foreach (Renderer child in GetComponentsInChildren<Renderer>())
            {
                child.castShadows = false;
            }

            simpleShadow = SimpleShadow.MakeShadow(bodyTransform, shadowScale, shadowHeight, true);

            if (simpleShadow != null)
            {
                simpleShadow.gameObject.SetActive(true);
            }
        }
    }

    public virtual void ForceLookAtFighter(LWFighter fighter)
    {
    }

    public virtual void ForceLookAtTarget()
    {
    }

    /// <summary>
    /// Empty in this class.
    /// </summary>
    protected void EndOfQte() 
	{
	}
}
