/*
 * Defines the player fighter's fields, events and state objects, sets it up in Awake, and holds
 * the handlers its clip events call during combat. Awake builds twenty state objects bound to this
 * player, reads the settings and the player state from the application, creates four consumable
 * power updaters and a global Kai cooldown under the player, and registers a multiplier on
 * endurance refill. The handlers share currentTechnique: the damage handlers hit the target, or
 * each enemy whose attack data carries that technique, and ActivateQTEFromTimeLine starts the QTE
 * of that technique's descriptor. The flags activateNextQte and activateImpalePrecisionQte carry
 * state from one call to the next.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class LWPlayer : LWFighter
{
    public LWMountPoints mountPoints;

    public Transform scabbard;
    public Transform quiver;
    public Transform outfitGroup;

    public Transform telekinesisCameraTarget;

    public float slowMotionTimeScale = 0.3f;

    public Color weaponSkillColor = Color.white;

    public bool swordOfTheSunDisabled = false;

    [HideInInspector]
    public LWPlayerGui gui;

    [HideInInspector]
    public LWPlayerCamera playerCamera;

    [HideInInspector]
    public LoneWolfFxManager lonewolfFx;

    [HideInInspector]
    public AnimationSequence animationSequence;

    [HideInInspector]
    public LWTacticalTime tacticalTime;

    [HideInInspector]
    public LWItemTechnique currentTechnique;

    [HideInInspector]
    public LWInteractiveWeapon mainWeapon;

    [HideInInspector]
    public LWInteractiveWeapon secondaryWeapon;

    [HideInInspector]
    public LWInteractiveWeapon swordOfTheSun;

    [HideInInspector]
    public LWInteractiveRangedWeapon rangedWeapon;

    [HideInInspector]
    public LWTacticalCooldown[] kaiTechniquesCooldown;

    [HideInInspector]
    public List<LWTacticalCooldown> beltTechniquesCooldown;

    [HideInInspector]
    public LWTacticalCooldown kaiGlobalCooldown;

    [HideInInspector]
    public LWConsumablePowerUpdater shadowUpdater;

    [HideInInspector]
    public bool lockOrientation = false;

    [HideInInspector]
    public bool lockedByPowersWheel = false;

    [HideInInspector]
    public bool forceCriticAttack = false;

    [HideInInspector]
    public bool win = false;

    [HideInInspector]
    public string damageFx = "Lonewolf_Blood_hit_fx";

    public Func<bool> WakeUpCondition;

    public event Action OnTacticalCooldownCompleteEvent;
    public event Action OnTacticalCountdownCompleteEvent;
    public event Action OnApplyDamageEvent;
    public event Action OnDamageEvent;
    public event Action OnDeathEvent;
    public event Action OnIdleEnter;
    public event Action OnIdleExit;
    public event Action OnDefenseEnter;
    public event Action OnDefenseExit;
    public event Action OnAttackFinished;
    public event Action OnKaiTechniqueSelected;
    public event Action OnStrangleHoldStartEvent;
    public event Action OnCombatLockedEvent;
    public event Action OnCombatUnlockedEvent;
    public event Action OnTelekinesisObjectHitEvent;
    public event Action<Transform> OnTelekinesisObjectThrownEvent;
    public event Action OnShowStandardEquipment;
    public event Action OnHideStandardEquipment;

    private LWInteractiveWeapon selectedWeapon;
    private LWInteractiveWeapon attackingWeapon;
    private LWItemTechnique defenseTechnique;
    private LWItemTechnique techniqueToUpgrade;
    private LWItem selectedBeltItem;
    private LWQTE currentQTE;
    private ProjectileInfo[] projectilesInfo;
    private List<GameObject> beltItemsObjects;
    private Transform outfitEquipped;
    /// <summary>
    /// Multiplier on endurance refill per second, added in Awake to the player state's "Global"
    /// modifier set; it starts at 1, which leaves the refill unchanged.
    /// </summary>
    private LWValueModifier enduranceRefillBoost;
    private LWTelekinesisThrowable[] telekinesisObjects;
    private List<LWFighter> sixthSenseTargets;
    private List<string> tutorialNames;
    private Action pendingEvent;

    private Vector3 lookAtDir;
    private Vector3 desiredLookAtDir;

    private bool executingQte = false;
    /// <summary>
    /// While false, the next ActivateQTEFromTimeLine call starts no QTE and sets this back to true,
    /// so one false value cancels exactly one QTE.
    /// </summary>
    private bool activateNextQte = true;
    /// <summary>
    /// Flipped by every ActivateImpaleQTE call, so impale QTEs without forced precision alternate
    /// between swipe and precision swipe.
    /// </summary>
    private bool activateImpalePrecisionQte = false;
    private bool lockOrientationOnAttack = false;
    private bool finishingBlocked = false;
    private bool animalKinshipLocked = false;
    private bool inSixthSense = false;
    private bool techniqueUpgraded = false;
    private bool weaponUpgraded = false;
    private bool woundedBeforeLastAttack = false;

    private int comboHits;
    /// <summary>
    /// Incremented by each ActivateImpaleQTE call.
    /// </summary>
    private int impaleQteCounter;
    private int telekinesisObjectThrownCount;
    private float telekinesisKaiCost;

    /// <summary>
    /// One object per player state, each built in Awake with this player as its owner.
    /// </summary>
    private LWPlayerState INIT;
    private LWPlayerState INTRO;
    private LWPlayerState IDLE;
    private LWPlayerState ATTACK;
    private LWPlayerState BELT_ACTION;
    private LWPlayerState STAGGER;
    private LWPlayerState CLASH;
    private LWPlayerState DODGE;
    private LWPlayerState PARRY;
    private LWPlayerState COUNTER_ATTACK;
    private LWPlayerState DEFENSE;
    private LWPlayerState DAMAGE;
    private LWPlayerState SIXTH_SENSE;
    private LWPlayerState KAI_FOCUS;
    private LWPlayerState MIND_BLAST;
    private LWPlayerState KAI_ACTION;
    private LWPlayerState EXECUTE_ACTION;
    private LWPlayerState FINISHING;
    private LWPlayerState DEATH;
    private LWPlayerState WIN;

    /// <summary>
    /// Read-only view of the public field swordOfTheSunDisabled, which can still be set directly.
    /// </summary>
    public bool SwordOfTheSunDisabled
    {
        get { return swordOfTheSunDisabled; }
    }

    protected override void Awake()
    {
        // Runs first so the base fighter's setup is done before the player's own.
        base.Awake();

        INIT = new Init(this);
        INTRO = new Intro(this);
        IDLE = new Idle(this);
        ATTACK = new Attack(this);
        BELT_ACTION = new BeltAction(this);
        STAGGER = new Stagger(this);
        CLASH = new Clash(this);
        DODGE = new Dodge(this);
        PARRY = new Parry(this);
        COUNTER_ATTACK = new CounterAttack(this);
        DEFENSE = new Defense(this);
        DAMAGE = new Damage(this);
        SIXTH_SENSE = new SixthSense(this);
        KAI_FOCUS = new KaiFocus(this);
        MIND_BLAST = new MindBlast(this);
        KAI_ACTION = new KaiAction(this);
        EXECUTE_ACTION = new ExecuteAction(this);
        FINISHING = new Finishing(this);
        DEATH = new Death(this);
        WIN = new Win(this);

        // playerState must be read here, before the endurance modifier below is added to its
        // ModifierManager.
        LWApplication app = LWApplication.GetInstance();
        registry = app.Settings;
        playerState = app.CurrentPlayerState;

        timers = new List<LWTimer>();
        sixthSenseTargets = new List<LWFighter>();
        tutorialNames = new List<string>();

        animationSequence = gameObject.AddComponent<AnimationSequence>();
        // The as cast leaves gui null when the scene holds no LWPlayerGui.
        gui = FindObjectOfType(typeof(LWPlayerGui)) as LWPlayerGui;
        playerCamera = LWArenaManager.cameraManager.playerCamera;
        lonewolfFx = GetComponent<LoneWolfFxManager>();

        // The prefab is loaded once and instantiated four times, one updater each for health,
        // endurance, Kai and shadow.
        GameObject consumablePowerPrefab = Resources.Load("Combat/Prefabs/ConsumablePower") as GameObject;
        healthUpdater = CreateConsumablePowerUpdater(consumablePowerPrefab);
        enduranceUpdater = CreateConsumablePowerUpdater(consumablePowerPrefab);
        kaiUpdater = CreateConsumablePowerUpdater(consumablePowerPrefab);
        shadowUpdater = CreateConsumablePowerUpdater(consumablePowerPrefab);

        // The global cooldown instance is parented to the player, so it moves and is destroyed
        // with it.
        GameObject globalCooldown = (GameObject)Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown"));
        globalCooldown.transform.parent = transform;
        kaiGlobalCooldown = globalCooldown.GetComponent<LWTacticalCooldown>();

        // A MULTIPLY modifier with value 1 turns a refill of, say, 10 points per second into 10 ×
        // 1 = 10.
        enduranceRefillBoost = new LWValueModifier();
        enduranceRefillBoost.targetAttribute = LWTargetAttribute.ENDURANCE_REFILL_POINTS_PER_SECOND;
        enduranceRefillBoost.blendMode = LWBlendMode.MULTIPLY;
        enduranceRefillBoost.value = 1f;
        playerState.ModifierManager.AddModifier("Global", enduranceRefillBoost);

        // RefillKai runs on the death of any enemy, through a static event shared by all of them.
        LWEnemy.OnEnemyDeathEvent += RefillKai;
    }

    /// <summary>
    /// Instantiates the prefab under the player and returns its LWConsumablePowerUpdater;
    /// GetComponent yields null if the prefab has none.
    /// </summary>
    private LWConsumablePowerUpdater CreateConsumablePowerUpdater(GameObject prefab)
    {
        GameObject updaterObject = (GameObject)Instantiate(prefab);
        updaterObject.transform.parent = transform;
        return updaterObject.GetComponent<LWConsumablePowerUpdater>();
    }

    public void ActivateGfx(string name)
    {
        gfxManager.ExecuteGfx(name);
    }

    public void ActivateDrinkGfx(string gfx)
    {
        // Only drink effects that carry LWColorizeDrinkGfx are tinted red; the effect is executed
        // either way.
        LWColorizeDrinkGfx drinkGfx = gfxManager.GetGfx(gfx).GetComponent<LWColorizeDrinkGfx>();
        if (drinkGfx != null)
        {
            drinkGfx.SetColor(Color.red);
        }

        gfxManager.ExecuteGfx(gfx);
    }

    /// <summary>
    /// Passes the current technique's Debuff to ApplyBuff, unless it is NONE.
    /// </summary>
    private void ActivateBuffsFromTimeLine()
    {
        if (currentTechnique.Debuff != BuffId.NONE)
        {
            ApplyBuff(currentTechnique.Debuff, true);
        }
    }

    private void OnWolfAttackFinished()
    {
        // Stays locked only if ANIMAL_KINSHIP is still active when the wolf attack ends.
        animalKinshipLocked = HasActiveBuff(BuffId.ANIMAL_KINSHIP);
    }

    /// <summary>
    /// The amount comes from the damaged fighter's own skirmish attack data, and the combat manager
    /// applies it.
    /// </summary>
    private void DamageTarget(LWFighter fighter)
    {
        LWArenaManager.combatManager.DamageTarget(fighter, fighter.skirmishData.attackData.damagePoints);
    }

    private void DamageEnemy()
    {
        DamageTarget(Target);
    }

    // The blow that reaches every enemy the attack was notified to (a gadget's blast, dust thrown at them all).
    private void DamageAll()
    {
        foreach (LWFighter enemy in LWArenaManager.combatManager.GetAllEnemies())
        {
            if (enemy.skirmishData.attackData.attackTechnique == currentTechnique)
            {
                DamageTarget(enemy);
            }
        }
    }

    private void NotifyParryToFighter(LWFighter fighter)
    {
        fighter.OnParryNotification();
    }

    /// <summary>
    /// Parameterless forms of the overloads below, passing 1.0 and true, or 0 for slow motion.
    /// </summary>
    private void NotifyAttack()
    {
        NotifyAttack(1.0f, true);
    }

    public void OnExecuteCombo()
    {
        OnExecuteCombo(1.0f, true);
    }

    public void OnCounterAttack()
    {
        OnCounterAttack(1.0f, true);
    }

    public virtual void OnMindBlastAttack()
    {
        OnMindBlastAttack(1.0f, true);
    }

    public void OnBeginSlowMotion()
    {
        OnBeginSlowMotion(0f);
    }

    // The QTE of the current technique, started by the event of its clip: the QTE of the descriptor's kind, the game slowed
    // down so that it ends with the clip. A QTE that the result of the previous one cancelled is skipped.
    private void ActivateQTEFromTimeLine()
    {
        if (!activateNextQte)
        {
            activateNextQte = true;
            return;
        }

        LWQTEDescriptor descriptor = currentTechnique.QTEDescriptor;
        // Only the first child technique is checked; a technique with no children counts as not
        // health consuming.
        bool healthConsuming = currentTechnique.ChildTechniques.Count > 0 && IsHealthConsumingTechnique(currentTechnique.ChildTechniques[0]);
        // Each branch divides this by the QTE's full duration and caps it at 1: with 0.6 s of clip
        // left and a 1.2 s QTE the value is 0.5, with 2 s left it stays 1.
        float remainingTime = animationSequence.RemainingTime();
        if (descriptor is LWPrecisionQTEDescriptor)
        {
            LWPrecisionQTE qte = LWArenaManager.guiManager.GetQTE<LWPrecisionQTE>(descriptor);
            qte.Setup(descriptor as LWPrecisionQTEDescriptor, healthConsuming);
            ActivatePrecisionQTE(qte, Mathf.Min(remainingTime / descriptor.Seconds, 1.0f));
        }
        else if (descriptor is LWMultiplePrecisionQTEDescriptor)
        {
            // This kind uses the GUI's single MultiplePrecisionQTE and its total duration rather
            // than Seconds.
            LWMultiplePrecisionQTEDescriptor multiple = descriptor as LWMultiplePrecisionQTEDescriptor;
            LWArenaManager.guiManager.MultiplePrecisionQTE.Setup(multiple);
            ActivateMultiplePrecisionQTE(Mathf.Min(remainingTime / multiple.GetTotalQTEDuration(), 1.0f));
        }
        else if (descriptor is LWChargeQTEDescriptor)
        {
            LWChargeQTE qte = LWArenaManager.guiManager.GetQTE<LWChargeQTE>(descriptor);
            qte.Setup(descriptor as LWChargeQTEDescriptor, healthConsuming);
            ActivateChargeQTE(qte, Mathf.Min(remainingTime / descriptor.Seconds, 1.0f));
        }
        else if (descriptor is LWSwipeQTEDescriptor)
        {
            LWSwipeQTE qte = LWArenaManager.guiManager.GetQTE<LWSwipeQTE>(descriptor);
            qte.Setup(descriptor as LWSwipeQTEDescriptor, healthConsuming);
            // Mirrored only when the descriptor allows it and ShouldDirectionalQTEBeFlipped
            // agrees.
            if ((descriptor as LWSwipeQTEDescriptor).CanBeFlipped && ShouldDirectionalQTEBeFlipped())
            {
                qte.FlipHorizontally();
            }
            ActivateSwipeQTE(qte, Mathf.Min(remainingTime / descriptor.Seconds, 1.0f));
        }
        else if (descriptor is LWPrecisionSwipeQTEDescriptor)
        {
            // Uses the GUI's single precisionSwipeQTE and the descriptor's TotalDuration.
            LWPrecisionSwipeQTEDescriptor precisionSwipe = descriptor as LWPrecisionSwipeQTEDescriptor;
            LWPrecisionSwipeQTE qte = LWArenaManager.guiManager.precisionSwipeQTE;
            qte.Setup(precisionSwipe, healthConsuming);
            if (precisionSwipe.CanBeFlipped && ShouldDirectionalQTEBeFlipped())
            {
                qte.FlipHorizontally();
            }
            ActivatePrecisionSwipeQTE(Mathf.Min(remainingTime / precisionSwipe.TotalDuration(), 1.0f));
        }
        else if (descriptor is LWCurvedSwipeQTEDescriptor)
        {
            LWCurvedSwipeQTEDescriptor curved = descriptor as LWCurvedSwipeQTEDescriptor;
            // The curved swipe takes its flip flag in Setup, with no health consuming flag.
            LWArenaManager.guiManager.GetQTE<LWCurvedSwipeQTE>(descriptor).Setup(curved, curved.CanBeFlipped && ShouldDirectionalQTEBeFlipped());
            ActivateCurvedSwipeQTE(Mathf.Min(remainingTime / descriptor.Seconds, 1.0f));
        }
    }

    // The ranged weapon throws the shots that the QTE's results queued, at the clip's event; each hit is counted when it lands.
    private void Shoot()
    {
        rangedWeapon.Shoot(new ProjectileEvent(OnProjectileHit));
    }

    public void ActivateImpaleQTE(bool precision)
    {
        // Both impale descriptors come from the LWPlayerHandlers component, looked up on each
        // call.
        LWPlayerHandlers handlers = GetComponent<LWPlayerHandlers>();
        impaleQteCounter++;

        // With precision false on each call: the first call shows a swipe, the second a precision
        // swipe, the third a swipe again; precision true forces a precision swipe but still flips
        // the flag.
        if (precision || activateImpalePrecisionQte)
        {
            LWPrecisionSwipeQTE qte = LWArenaManager.guiManager.precisionSwipeQTE;
            qte.Setup(handlers.impalePrecisionQteDescriptor, false);
            if (handlers.impalePrecisionQteDescriptor.CanBeFlipped && ShouldDirectionalQTEBeFlipped())
            {
                qte.FlipHorizontally();
            }
            // Impale QTEs pass 0 instead of a ratio derived from the clip's remaining time.
            ActivatePrecisionSwipeQTE(0f);
        }
        else
        {
            LWSwipeQTE qte = LWArenaManager.guiManager.swipeQTE;
            qte.Setup(handlers.impaleSwipeQteDescriptor, false);
            if (handlers.impaleSwipeQteDescriptor.CanBeFlipped && ShouldDirectionalQTEBeFlipped())
            {
                qte.FlipHorizontally();
            }
            ActivateSwipeQTE(qte, 0f);
        }

        activateImpalePrecisionQte = !activateImpalePrecisionQte;
    }
}

public static class DodgeDifficulty
{
    /// <summary>
    /// Another name for LWDodgeDifficulty.IMPOSSIBLE; the two compare equal.
    /// </summary>
    public const LWDodgeDifficulty NO_DODGE = LWDodgeDifficulty.IMPOSSIBLE;
}

public static class TimetableStateTag
{
    /// <summary>
    /// Another name for LWTacticalState.COUNTDOWN; the two compare equal.
    /// </summary>
    public const LWTacticalState ENABLED = LWTacticalState.COUNTDOWN;
}
