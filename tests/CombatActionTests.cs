using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static CombatTests;
using BuffId = Player.BuffId;

public class CombatActionTests : IDisposable
{
    static LWPlayer Player
    {
        get { return CombatTests.Player; }
    }

    public void Dispose()
    {
        // xUnit disposes the class after each test. Resetting the debug-build flag here keeps it
        // from carrying over into the next test.
        Debug.isDebugBuild = false;
    }

    // The pause button stops the combat's time and shows the pause menu; its resume button lets time run again.
    [Fact]
    public void ThePauseMenuStopsTimeAndResumesIt()
    {
        StartCombatFromCheats();
        float health = ((LWEnemy)Player.Target).enemyState.Health.Value;

        Play.Click("PauseButton");
        Assert.Equal(0f, Time.timeScale);
        Assert.NotNull(Play.Find("ResumeButton"));
        Assert.NotNull(Play.Find("MusicVolume"));
        // "Yes" turns on the damage display in combat, which the next line reads from the user
        // prefs.
        Play.Click("Yes");
        Assert.True(LWApplication.GetInstance().UserPrefs.GetBool("Options/ShowDamageInCombat", false));
        // With the time scale at 0, five seconds pass without any enemy leaving its idle state.
        Engine.Run(5f);
        Assert.True(LWArenaManager.combatManager.GetAllEnemies().All(e => e.GetCurrentState().GetType().Name.StartsWith("Idle")));

        Play.Click("ResumeButton");
        // Time does not come back on the same frame as the click, so the check polls for up to 2
        // s.
        Assert.True(RunUntil(() => Time.timeScale == 1f, 2f), "time did not resume");
        Assert.Null(Play.Find("ResumeButton"));
        Assert.Empty(Engine.Exceptions);
    }

    // Starts the combat of the story's courtyard, closes its tutorial and waits for Lone Wolf's turn.
    static void StartStoryCombat(Action<PlayerState> beforeTheFight = null, Action startStory = null)
    {
        (startStory ?? (() => StoryTests.StartStory()))();
        if (beforeTheFight != null)
            beforeTheFight(LWApplication.GetInstance().CurrentPlayerState);
        StoryTests.Branch(StorySchema.Icon.GoLeft);
        StoryTests.Branch(StorySchema.Icon.ActReckless);
        Assert.True(UICamera.Click(StoryTests.Reach("Fight")));
        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<HintsPopupController>() != null, 30f), "no tutorial");
        Play.Click("BackButton");
        Assert.True(RunUntil(PlayersTurn, 30f), "no turn of Lone Wolf");
    }

    // "Kai, help me!" after a death, once confirmed, lowers the difficulty a step and restarts the combat.
    [Fact]
    public void KaiHelpMeLowersTheDifficultyAndRestartsTheCombat()
    {
        StartStoryCombat();
        // At 1 health, the next blow that lands ends the fight in a game over.
        Player.playerState.Health.Value = 1f;
        // DismissTutorial comes first in each condition, so it runs on every poll and closes
        // popups that would cover the menu. The button counts as ready only once its collider is
        // on and the input mask is off.
        Assert.True(RunUntil(() => DismissTutorial() && Play.Find("KaiHelpMeButton") != null && Play.Find("KaiHelpMeButton").GetComponent<Collider>().enabled
            && !UnityEngine.Object.FindObjectOfType<CombatGameOverMenu>().inputMask.activeSelf, 60f), "no game-over menu");

        Play.Click("KaiHelpMeButton");
        // The confirmation offers the level one step lower; from the starting level shown here
        // that is Easy.
        Assert.NotNull(Play.Find("Easy"));
        Play.Click("ConfirmRestartButton");

        Assert.Equal(GameState.DifficultyLevel.Easy, LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel);
        Assert.True(RunUntil(() => Engine.LoadedLevel == "LW_Rockstarn_Arena" && Player != null && UnityEngine.Object.FindObjectOfType<HintsPopupController>() == null && Player.playerState.Health.Value > 1f && PlayersTurn(), 60f), "the combat did not restart");
        Assert.Empty(Engine.Exceptions);
    }

    // A Laumspur potion on the belt, used from its belt button: Lone Wolf drinks it, it heals him over a few seconds, and
    // the last one leaves the belt (its button no longer takes clicks) while the potions' cooldown runs.
    [Fact]
    public void APotionHealsAndLeavesTheBelt()
    {
        StartStoryCombat(state => state.Equipment.Belt.AddItem(Play.Item("Items/Potions/Laumspur")));
        PlayerState state = Player.playerState;
        // At 1000, health is kept well under its maximum, so the whole heal shows. The range at
        // the end allows for how the heal falls over time, e.g. 1000 + 800 to 950.
        state.Health.Value = 1000f;

        // A delay of 0 starts polling at once, so the drinking is not missed.
        Play.Click("BeltButton1", 0f);
        Assert.True(RunUntil(() => DismissTutorial() && state.ActiveBuffs.Any(b => b.id == BuffId.REFILL), 3f), "the potion was not drunk");
        Assert.True(RunUntil(() => DismissTutorial() && state.Equipment.Belt.Contents.Count() == 0, 3f), "the potion did not leave the belt");
        // The belt's last potion is gone, so its button no longer takes clicks.
        Assert.False(Play.Find("BeltButton1").GetComponent<Collider>().enabled);
        Assert.NotNull(Player.gui.playerBuffsBar.GetShownBuff(BuffId.REFILL));
        Assert.True(RunUntil(() => DismissTutorial() && !state.ActiveBuffs.Any(b => b.id == BuffId.REFILL), 10f), "the potion's effect did not end");
        Assert.InRange(state.Health.Value, 1800f, 1950f);
        Assert.Null(Player.gui.playerBuffsBar.GetShownBuff(BuffId.REFILL));
        Assert.Empty(Engine.Exceptions);
    }

    // The QTE of that kind once it plays (its component enabled), within the time.
    static T WaitForQTE<T>(float seconds = 30f) where T : LWQTE
    {
        T qte = null;
        // Components of a QTE stay in the scene while they are not playing. Only one that is
        // enabled and active in the hierarchy counts.
        Assert.True(RunUntil(() => (qte = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(q => q.enabled && q.gameObject.activeInHierarchy)) != null, seconds),
            "no " + typeof(T).Name);
        return qte;
    }

    // The combo attack's precision QTE: a tap as the ring reaches the button's edge strikes the second blow; a tap too
    // early misses it and Lone Wolf steps back.
    [Theory]
    [InlineData(1.0f, true)]
    [InlineData(0.4f, false)]
    public void TheComboAttacksPrecisionQTESucceedsOnATimelyTapAndFailsOnAnEarlyOne(float tapAfter, bool secondBlow)
    {
        StartCombatFromCheats();
        LWEnemy target = (LWEnemy)Player.Target;
        // This much health lets the target outlive both blows, so any fall after the first blow
        // comes from the second.
        target.enemyState.Health.Value = 100000f;

        Attack(3);
        LWPrecisionQTE qte = WaitForQTE<LWPrecisionQTE>(3f);
        // Read after the QTE appears, by which time the first blow has already struck.
        float afterFirstBlow = target.enemyState.Health.Value;
        // 1.0 s lands the tap in the window where the ring meets the edge; 0.4 s is too early.
        Engine.Run(tapAfter);
        Assert.True(UICamera.Click(qte.gameObject));
        Assert.NotNull(Play.Find(secondBlow ? "Success" : "Fail"));
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Idle", 10f), "the attack did not end");
        Assert.Equal(secondBlow, target.enemyState.Health.Value < afterFirstBlow);
        Assert.Empty(Engine.Exceptions);
    }

    // A finger drawn over the QTE by delta pixels over the time, as the combat GUI's camera sees it.
    static void SwipeQTE(GameObject qte, Vector2 delta, float seconds)
    {
        Camera camera = LWArenaManager.guiManager.GetUICamera().GetComponent<Camera>();
        Input.Swipe(UICamera.TouchPoint(qte, camera), delta, seconds);
    }

    static void AlwaysDodgeOrParry()
    {
        // Adding 1 to the dodge probability makes every enemy attack meet a dodge or a parry.
        Player.playerState.ModifierManager.AddModifier("Global", new LWValueModifier { targetAttribute = LWTargetAttribute.DODGE_PROBABILITY, blendMode = LWBlendMode.ADD, value = 1f });
    }

    // The precision QTE of a parry, once an enemy's attack is met by one (a Lone Wolf who always answers an attack).
    static LWPrecisionQTE WaitForParry()
    {
        LWPrecisionQTE qte = null;
        Assert.True(RunUntil(() => (qte = UnityEngine.Object.FindObjectsOfType<LWPrecisionQTE>().FirstOrDefault(q => q.enabled && q.OutputHandler == "OnParryQTEResult")) != null, 90f), "no parry");
        return qte;
    }

    // The health that the attack under way takes: the first loss of health from now, once Lone Wolf is back in his stance.
    static float HealthLost(float health)
    {
        PlayerState state = Player.playerState;
        float lost = 0f;
        // Only the first fall in health is kept, so later blows do not count. Polling ends once
        // Lone Wolf is idle and the combat is unlocked.
        Assert.True(RunUntil(() => { if (lost == 0f) lost = health - state.Health.Value; return Player.GetCurrentState().GetType().Name == "Idle"
            && LWArenaManager.combatManager.IsCombatUnlocked(); }, 20f), "the attack did not end");
        return lost;
    }

    // The dodge's QTE: a swipe along its arrow once its ring has closed dodges the attack, which does no damage; a touch
    // while the ring still closes fails it, and the attack lands. Lone Wolf then steps back, as no counter-attack is tapped.
    [Theory]
    [InlineData(0.7f, true)]
    [InlineData(0.5f, false)]
    public void TheDodgesPrecisionSwipeQTESucceedsOnASwipeOnceTheRingHasClosed(float swipeAfter, bool dodged)
    {
        StartCombatFromCheats();
        AlwaysDodgeOrParry();
        LWPrecisionSwipeQTE qte = WaitForQTE<LWPrecisionSwipeQTE>(90f);
        float health = Player.playerState.Health.Value;
        Engine.Run(swipeAfter);
        // 200 pixels along the arrow over 0.2 s.
        SwipeQTE(qte.gameObject, qte.Direction * 200f, 0.2f);
        Assert.NotNull(Play.Find(dodged ? "Success" : "Fail"));

        float lost = HealthLost(health);
        // A dodge leaves health untouched; a failed QTE lets the blow land.
        Assert.Equal(dodged, lost == 0f);
        Assert.Empty(Engine.Exceptions);
    }

    // The parry's QTE: a tap late in its ring parries the blow, whose damage the weapons' armour then lessens instead of the
    // outfit's; without a tap the blow lands in full.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AParryLessensTheDamageTakenByTheWeaponsArmour(bool tap)
    {
        StartCombatFromCheats();
        AlwaysDodgeOrParry();
        PlayerState state = Player.playerState;
        LWPrecisionQTE qte = WaitForParry();
        float health = state.Health.Value;
        LWWeapon sword = state.Equipment.MainWeapon, dagger = state.Equipment.SecondaryWeapon;
        LWOutfit outfit = state.Equipment.Outfit;
        // Both weapons' armour counts, each scaled by its durability, and the sum is clamped to
        // 0..1. For example, 0.1 + 0.2 × 0.5 + 0.3 × 1 = 0.5, so a parried blow of 40 takes 20.
        float parryArmour = Mathf.Clamp01(state.ArmorModAmount + dagger.ArmorAmountMod * dagger.GetDurabilityFactor() + sword.ArmorAmountMod * sword.GetDurabilityFactor());
        float outfitArmour = Mathf.Clamp01(state.ArmorModAmount + outfit.ArmorAmount * outfit.GetDurabilityFactor());
        // 1.1 s puts the tap late in the ring, where it parries.
        Engine.Run(1.1f);
        if (tap)
            Assert.True(UICamera.Click(qte.gameObject));
        float lost = HealthLost(health);

        AttackData attack = Player.skirmishData.attackData;
        // The critic bonus applies only to a blow that is not parried. The parried branch below
        // uses the plain damage points.
        float damage = attack.damagePoints * (attack.isCritic ? LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus") : 1f);
        // A blow never takes less than 1 health. The result is compared to 2 decimals.
        Assert.Equal(Mathf.Max(1f, tap ? attack.damagePoints * (1f - parryArmour) : damage * (1f - outfitArmour)), lost, 2);
        Assert.True(parryArmour > outfitArmour);
        Assert.Empty(Engine.Exceptions);
    }

    // Taps the QTE the number of times, one every interval.
    static void Tap(LWQTE qte, int times, float interval)
    {
        for (int i = 0; i < times; i++)
        {
            UICamera.Click(qte.gameObject);
            Engine.Run(interval);
        }
    }

    // A perfect parry leads to a clash of blades and its charge QTE: taps fast enough fill the charge, and Lone Wolf pushes
    // the Giak back and may counter-attack (a precision QTE); taps too slow leave it short, and he is pushed back himself.
    [Theory]
    [InlineData(10, 0.1f, true)]
    [InlineData(5, 0.5f, false)]
    public void TheClashsChargeQTESucceedsWhenTappedFastEnough(int taps, float tapInterval, bool won)
    {
        StartCombatFromCheats();
        AlwaysDodgeOrParry();
        LWPrecisionQTE parry = WaitForParry();
        // Read before the tap, while this enemy is still the one attacking.
        LWEnemy giak = (LWEnemy)LWArenaManager.combatManager.GetAttackingEnemy();
        // 0.95 s is the timing this test needs for a perfect parry, which leads to the clash.
        Engine.Run(0.95f);
        Assert.True(UICamera.Click(parry.gameObject));
        LWChargeQTE charge = WaitForQTE<LWChargeQTE>(5f);
        Assert.Equal("Clash", Player.GetCurrentState().GetType().Name);

        Tap(charge, taps, tapInterval);
        Assert.True(RunUntil(() => !charge.enabled, 5f), "the clash did not end");
        // The fighter who loses the clash staggers, and the winner stays in Clash.
        Assert.Equal(won ? "Stagger" : "Clash", giak.GetCurrentState().GetType().Name);
        Assert.Equal(won ? "Clash" : "Stagger", Player.GetCurrentState().GetType().Name);
        if (won)
        {
            float health = giak.enemyState.Health.Value;
            LWPrecisionQTE counter = WaitForQTE<LWPrecisionQTE>(5f);
            Engine.Run(1f);
            Assert.True(UICamera.Click(counter.gameObject));
            Assert.True(RunUntil(() => giak.enemyState.Health.Value < health, 5f), "no counter-attack");
        }
        Assert.Empty(Engine.Exceptions);
    }

    // The defensive stance, taken from the dagger's wheel: an attack then shows the swipe QTE; a swipe along its arrow
    // dodges the blow, a swipe against it fails, and the blow is parried instead (or lands, when it cannot be parried).
    [Theory]
    [InlineData(1f, true)]
    [InlineData(-1f, false)]
    public void TheDefensiveStancesSwipeQTEDodgesOnASwipeAlongItsArrow(float along, bool dodged)
    {
        StartCombatFromCheats();
        AlwaysDodgeOrParry();
        LWSwipeQTE qte = null;
        // An attack may end the stance without a swipe QTE. The stance is retaken up to five times
        // until one attack is met with a dodge.
        for (int stances = 0; qte == null; stances++)
        {
            Assert.True(stances < 5, "no attack met the stance with a dodge");
            Assert.True(RunUntil(PlayersTurn, 30f), "no turn of Lone Wolf");
            Attack(4);
            Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Defense", 2f), "no defensive stance");
            // The result is ignored on purpose. Polling stops either on a QTE or when the stance
            // ends, and the loop handles the second case.
            RunUntil(() => (qte = UnityEngine.Object.FindObjectsOfType<LWSwipeQTE>().FirstOrDefault(q => q.enabled)) != null
                || Player.GetCurrentState().GetType().Name != "Defense", 30f);
        }
        float health = Player.playerState.Health.Value;
        Engine.Run(0.2f);
        // A negative "along" reverses the arrow, so the swipe goes against it.
        SwipeQTE(qte.transform.Find("SwipeButton").gameObject, qte.Direction * along * 200f, 0.3f);
        Assert.NotNull(Play.Find(dodged ? "Success" : "Fail"));
        // A failed swipe turns into a parry only when the attack's technique allows one.
        bool parried = !dodged && Player.skirmishData.attackData.attackTechnique.AllowParry;
        Assert.Equal(dodged ? "Dodge" : parried ? "Parry" : "Defense", Player.GetCurrentState().GetType().Name);
        Assert.Equal(dodged, HealthLost(health) == 0f);
        Assert.Empty(Engine.Exceptions);
    }

    // Opens the wheel of Lone Wolf's Kai powers and chooses the one at that place.
    static void UseKaiPower(int button)
    {
        Attack(button, "KaiButton");
    }

    // Healing, from the Kai wheel: it spends its Kai, starts its cooldown (its button no longer takes a choice meanwhile),
    // and gives Lone Wolf his health back.
    [Fact]
    public void AKaiPowerSpendsKaiAndStartsItsCooldown()
    {
        StartCombatFromCheats();
        PlayerState state = Player.playerState;
        state.Health.Value = 1000f;

        LWItemTechnique healing = UseKaiPowerSpendingItsKai(4, LWItemTechniqueTags.Healing);
        // The wheel's places start at 1 and the list starts at 0, so index 3 is the fourth button.
        LWTacticalCooldown cooldown = Player.kaiTechniquesCooldown[3];
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Idle", 5f), "no healing");
        Assert.Equal(state.Health.MaxValueMod, state.Health.Value);

        Assert.True(RunUntil(PlayersTurn, 30f), "no next turn");
        Play.Click("KaiButton", 0.5f);
        Assert.False(Play.Find("TechniqueButton4").GetComponent<LWTechniqueButton>().buttonEnabled);
        Play.Click(Player.name, 0.5f);
        // The wait is the power's cooldown plus 60 s of margin.
        Assert.True(RunUntil(() => !cooldown.IsInCooldown(), healing.CooldownTimeMod + 60f), "the cooldown did not end");
        Assert.Empty(Engine.Exceptions);
    }

    // Uses the Kai power (of that kind) at that place of the wheel: it spends its Kai and starts its cooldown.
    static LWItemTechnique UseKaiPowerSpendingItsKai(int button, LWItemTechniqueTags tag)
    {
        PlayerState state = Player.playerState;
        LWItemTechnique power = state.KaiTechniques[button - 1];
        Assert.True(power.HasTag(tag));
        float kai = state.KaiPower.Value;
        UseKaiPower(button);
        // The power takes exactly its KaiMod from the Kai.
        Assert.Equal(kai - power.KaiMod, state.KaiPower.Value);
        Assert.True(Player.kaiTechniquesCooldown[button - 1].IsInCooldown());
        return power;
    }

    // Sixth Sense, from the Kai wheel: it spends its Kai and starts its cooldown, then makes the enemies attack one after the
    // other; Lone Wolf dodges every blow, each attacker staggering, and is back in his stance unhurt.
    [Fact]
    public void SixthSenseMakesEachEnemyAttackAndLoneWolfDodgesEveryBlow()
    {
        StartCombatFromCheats();
        PlayerState state = Player.playerState;
        float health = state.Health.Value;

        UseKaiPowerSpendingItsKai(1, LWItemTechniqueTags.Sixth_Sense);
        List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
        // Enemies stagger at different times, so each poll adds to the set instead of checking all
        // of them at once.
        HashSet<LWFighter> staggered = new HashSet<LWFighter>();
        Assert.True(RunUntil(() =>
        {
            staggered.UnionWith(enemies.Where(e => e.GetCurrentState().GetType().Name == "Stagger"));
            return staggered.Count == enemies.Count && Player.GetCurrentState().GetType().Name == "Idle";
        }, 30f), staggered.Count + " of " + enemies.Count + " enemies staggered");
        Assert.Equal(health, state.Health.Value);
        Assert.Empty(Engine.Exceptions);
    }

    // Mind blast's charge QTE: taps fast enough blast the target, whose health drops; taps too slow end the power unused.
    [Theory]
    [InlineData(10, 0.1f, true)]
    [InlineData(5, 0.6f, false)]
    public void MindBlastsChargeQTEBlastsTheTargetWhenTappedFastEnough(int taps, float tapInterval, bool blasted)
    {
        StartCombatFromCheats();
        LWEnemy target = (LWEnemy)Player.Target;
        float health = target.enemyState.Health.Value;

        UseKaiPower(3);
        LWChargeQTE charge = WaitForQTE<LWChargeQTE>(5f);
        // The target holds its MindShield state while the charge QTE runs.
        Assert.Equal("MindShield", target.GetCurrentState().GetType().Name);
        Tap(charge, taps, tapInterval);
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Idle", 10f), "the power did not end");
        Assert.Equal(blasted, target.enemyState.Health.Value < health);
        Assert.Empty(Engine.Exceptions);
    }

    // The Giaks' heavy attack may poison Lone Wolf: the poison shows on his buff bar and drains his health while its timer
    // runs; when its time is over, the timer ends it and its icon leaves the bar.
    [Fact]
    public void ADebuffsTimerEndsIt()
    {
        StartCombatFromCheats();
        LWPlayer player = Player;
        // armour enough to outlast the blows until one poisons him
        player.playerState.ModifierManager.AddModifier("Global", new LWValueModifier { targetAttribute = LWTargetAttribute.ARMOR, blendMode = LWBlendMode.ADD, value = 1000f });
        Assert.True(RunUntil(() => player.HasActiveDebuff(BuffId.POISONED), 300f), "Lone Wolf was not poisoned");
        LWBuff poison = player.GetActiveDebuffByType(BuffId.POISONED);
        Assert.NotNull(player.gui.playerBuffsBar.GetShownBuff(BuffId.POISONED));
        float start = Time.time;
        float health = player.playerState.Health.Value;

        Assert.True(RunUntil(() => !player.HasActiveDebuff(BuffId.POISONED), 60f), "the poison did not end");
        // The poison lasted at least its timer's time before it ended.
        Assert.True(Time.time - start >= poison.time, (Time.time - start) + " " + poison.time);
        Assert.True(player.playerState.Health.Value < health);
        Assert.Null(player.gui.playerBuffsBar.GetShownBuff(BuffId.POISONED));
        Assert.Empty(Engine.Exceptions);
    }

    // The Sword of the Sun's Wind Blade and its curved swipe QTE: a drag around the QTE through its angle strikes the
    // blade with its full power; a drag the other way fails it, and the blade strikes at 60%.
    [Theory]
    [InlineData(300f, 1f)]
    [InlineData(-300f, 0.6f)]
    public void TheWindBladesCurvedSwipeQTEStrikesInFullOnADragThroughItsAngle(float drag, float power)
    {
        StartCombatFromCheats();
        PlayerState state = Player.playerState;
        LWEnemy target = (LWEnemy)Player.Target;
        target.enemyState.Health.Value = 100000f;
        float health = target.enemyState.Health.Value;
        Attack(1, "SwordOfTheSunSelector");

        LWCurvedSwipeQTE qte = WaitForQTE<LWCurvedSwipeQTE>(3f);
        Engine.Run(0.2f);
        // A vertical drag; a negative one goes the other way round the QTE.
        SwipeQTE(qte.gameObject, new Vector2(0f, drag), 0.3f);
        Assert.NotNull(Play.Find(power == 1f ? "Success" : "Fail"));
        Assert.True(RunUntil(() => target.enemyState.Health.Value < health, 5f), "the blade did not strike");

        LWWeapon sword = state.Equipment.SwordOfTheSun;
        LWItemTechnique blade = state.GetTechniques(sword)[0].ChildTechniques[0];
        // For example, (10 + 40 × 1 × 2) × 0.6 × 1 × 1 = 60 for a failed drag, against 100 in
        // full.
        float damage = (state.DamageMod + sword.DamageMod * sword.GetDurabilityFactor() * blade.DamageMultiplierMod) * power
            * state.SwordOfTheSunDamageMultiplierMod * target.SwordOfTheSunDamageFactor;
        Assert.Equal(damage, target.skirmishData.attackData.damagePoints, 2);
        Assert.Empty(Engine.Exceptions);
    }

    // The scabbard's three knives and their multiple precision QTE: three rings, one after the other; each timely tap
    // sends its knife home, and the knives thrown without one miss.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheKnivesMultiplePrecisionQTEHitsWithEachTimelyTap(bool tap)
    {
        StartStoryCombat(state => state.Equipment.AddItem(Play.Item("Items/Weapons/Knives", 10)));
        LWEnemy target = (LWEnemy)Player.Target;
        target.enemyState.Health.Value = 100000f;
        float health = target.enemyState.Health.Value;
        Attack(2, "RangedSelector");
        Assert.True(RunUntil(DismissTutorial, 2f));

        LWMultiplePrecisionQTE qte = WaitForQTE<LWMultiplePrecisionQTE>(3f);
        LWPrecisionQTE[] rings = qte.GetComponentsInChildren<LWPrecisionQTE>(true);
        Assert.Equal(3, rings.Length);
        for (int i = 0; i < rings.Length; i++)
        {
            // The first ring closes after 1.0 s and each later one 0.3 s after the one before.
            Engine.Run(i == 0 ? 1.0f : 0.3f);
            if (tap)
                Assert.True(UICamera.Click(rings[i].gameObject));
        }
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Idle", 10f), "the throw did not end");
        Assert.Equal(tap, target.enemyState.Health.Value < health);
        Assert.Empty(Engine.Exceptions);
    }

    // A technique used once more than its mastery takes is mastered: the achievement notifier shows it for a while.
    [Fact]
    public void AMasteredTechniqueIsShownByTheAchievementNotifier()
    {
        StartStoryCombat();
        PlayerState state = Player.playerState;
        LWItemTechnique quickAttack = state.GetTechniques(state.Equipment.MainWeapon)[0];
        // The points are one increment short of the maximum, so one more use masters the
        // technique.
        quickAttack.SkillPoints = LWItemTechnique.MaxSkillPoints - state.SkillIncrement;

        Attack(1);
        UniTextBox sign = null;
        // The Sign may be missing on a given poll, so the null-conditional keeps the lookup from
        // throwing.
        Assert.True(RunUntil(() => DismissTutorial() && (sign = Play.Find("Sign")?.GetComponentInChildren<UniTextBox>()) != null, 5f), "no notification");
        Assert.Equal("You have mastered a technique!", sign.text);
        Assert.True(RunUntil(() => Play.Find("Sign") == null, 10f), "the notification stayed");
        Assert.True(quickAttack.Upgraded);
        Assert.Empty(Engine.Exceptions);
    }

    // The story's combat, for a Lone Wolf made in a new game's character creation with the Kai disciplines that the
    // debug character lacks, in the wheel's order: Survival, Mind over Matter, Animal Kinship and Camouflage.
    static void StartStoryCombatAsCreated()
    {
        StartStoryCombat(null, () =>
        {
            CharacterCreationTests.NewGame();
            CharacterCreationTests.Step(StorySchema.Icon.ActSkillful);
            CharacterCreationTests.Step(StorySchema.Icon.Sword);
            CharacterCreationTests.Step(StorySchema.Icon.KaiSurvival, StorySchema.Icon.KaiMindOverMatter, StorySchema.Icon.KaiAnimalKinship,
                StorySchema.Icon.KaiCamouflage);
            Play.Click("StepButton", 4f);
            Play.Click("ConfirmButton", 1f);
            Play.Click("YesButton", 30f);
            CharacterCreationTests.DismissHints();
        });
    }

    // Uses the Kai power at that place of the wheel, whose buff lasts as long as the Kai button's cooldown: it also starts the
    // Kai button's cooldown, and once Lone Wolf is back in his stance, he has the buff.
    static LWItemTechnique UseKaiBuff(int button, LWItemTechniqueTags tag, BuffId buff)
    {
        LWItemTechnique power = UseKaiPowerSpendingItsKai(button, tag);
        Assert.True(Player.kaiGlobalCooldown.IsInCooldown());
        Assert.True(RunUntil(() => DismissTutorial() && Player.GetCurrentState().GetType().Name == "Idle", 5f), "the power did not end");
        Assert.True(Player.HasActiveBuff(buff));
        Assert.NotNull(Player.gui.playerBuffsBar.GetShownBuff(buff));
        return power;
    }

    // Waits until the Kai button's cooldown ends, which ends the buff of the power.
    static void WaitForTheKaiCooldown(BuffId buff)
    {
        Assert.True(RunUntil(() => DismissTutorial() && !Player.kaiGlobalCooldown.IsInCooldown(), 120f), "the Kai cooldown did not end");
        // A short run after the cooldown ends lets the buff be removed before the check.
        Engine.Run(0.1f);
        Assert.False(Player.HasActiveBuff(buff));
    }

    // Camouflage, chosen at the character's creation: Lone Wolf hides, and every enemy suffers its debuff, until the Kai
    // button's cooldown ends it.
    [Fact]
    public void CamouflageHidesLoneWolfFromEveryEnemyUntilTheKaiCooldownEnds()
    {
        StartStoryCombatAsCreated();
        UseKaiBuff(4, LWItemTechniqueTags.Camouflage, BuffId.CAMOUFLAGE);
        Assert.All(LWArenaManager.combatManager.GetAllEnemies(), enemy => Assert.True(enemy.HasActiveDebuff(BuffId.CAMOUFLAGE)));
        WaitForTheKaiCooldown(BuffId.CAMOUFLAGE);
        Assert.Empty(Engine.Exceptions);
    }

    // Survival: while it lasts, the damage that Lone Wolf deals flows back to him as health, twice over.
    [Fact]
    public void SurvivalGivesLoneWolfTheHealthOfTheDamageHeDeals()
    {
        StartStoryCombatAsCreated();
        PlayerState state = Player.playerState;
        state.Health.Value = 500f;
        UseKaiBuff(1, LWItemTechniqueTags.Survival, BuffId.SURVIVAL);
        Assert.True(RunUntil(() => DismissTutorial() && PlayersTurn(), 30f), "no turn of Lone Wolf");
        LWEnemy target = (LWEnemy)Player.Target;
        float health = state.Health.Value, enemyHealth = target.enemyState.Health.Value;

        Attack(1);
        Assert.True(RunUntil(() => DismissTutorial() && state.Health.Value > health, 10f), "no health flowed back");
        // Health grows by the damage dealt times the multiplier. For example, 500 + 40 × 2 = 580.
        Assert.Equal(health + (enemyHealth - target.enemyState.Health.Value) * state.SurvivalRefillMultiplier, state.Health.Value, 1);
        WaitForTheKaiCooldown(BuffId.SURVIVAL);
        Assert.Empty(Engine.Exceptions);
    }

    // Animal Kinship summons the wolf, which bites Lone Wolf's target while he recovers from his attacks, and leaves when the
    // Kai button's cooldown ends.
    [Fact]
    public void AnimalKinshipSummonsTheWolfThatBitesTheTargetUntilTheKaiCooldownEnds()
    {
        StartStoryCombatAsCreated();
        LWEnemy target = (LWEnemy)Player.Target;
        float health = target.enemyState.Health.Value;
        UseKaiBuff(3, LWItemTechniqueTags.Animal_Kinship, BuffId.ANIMAL_KINSHIP);
        LWWolf wolf = (LWWolf)LWArenaManager.combatManager.GetWolf();
        Assert.True(wolf.GetComponentInChildren<Renderer>().enabled);
        Assert.True(RunUntil(() => DismissTutorial() && target.enemyState.Health.Value < health, 10f), "the wolf did not bite");
        WolfStatePrototype wolfData = Resources.Load<WolfStatePrototype>("Combat/Wolf/Wolf");
        // For example, a bite of 40 with an intelligence mod of 20 gives 40 × 1.5 = 60. Against
        // 25% armour that becomes 45.
        float bite = wolfData.damages[0] * (1 + Player.GetIntelligenceMod() * 0.025f) * (1f - target.enemyState.ArmorModAmount - target.enemyState.OutfitArmorAmount);
        // A critical bite adds a bonus this formula leaves out, so the exact check is skipped for
        // it.
        if (!target.skirmishData.attackData.isCritic)
            Assert.Equal(health - bite, target.enemyState.Health.Value, 1);

        WaitForTheKaiCooldown(BuffId.ANIMAL_KINSHIP);
        Assert.True(RunUntil(() => wolf.GetCurrentState().GetType().Name == "Disabled", 5f), "the wolf did not leave");
        Assert.False(wolf.GetComponentInChildren<Renderer>().enabled);
        Assert.Empty(Engine.Exceptions);
    }

    // Mind over Matter (Kai focus): the objects of the arena and the enemies get selectors; the rock chosen rises and flies
    // at the target, whose health drops by the rock's damage, and only then is the power's Kai spent.
    [Fact]
    public void KaiFocusThrowsTheChosenObjectAtTheTarget()
    {
        StartStoryCombatAsCreated();
        PlayerState state = Player.playerState;
        LWItemTechnique focus = state.KaiTechniques[1];
        Assert.True(focus.HasTag(LWItemTechniqueTags.Telekinesis));
        LWEnemy target = (LWEnemy)Player.Target;
        float kai = state.KaiPower.Value, health = target.enemyState.Health.Value;

        UseKaiPower(2);
        Assert.True(Player.kaiTechniquesCooldown[1].IsInCooldown());
        List<CombatGuiActionSelector> selectors = null;
        int enemies = LWArenaManager.combatManager.GetAllEnemies().Count;
        // One selector over each enemy plus two more, for the rock and the log.
        Assert.True(RunUntil(() => DismissTutorial() && (selectors = UnityEngine.Object.FindObjectsOfType<CombatGuiActionSelector>()
            .Where(c => c.name == "GenericSelector(Clone)").ToList()).Count == enemies + 2, 5f), "no selectors");
        // The Kai is not spent yet; it is taken only when an object is chosen.
        Assert.Equal(kai, state.KaiPower.Value);
        // the selectors over the enemies come first, then those over the rock and the log
        Assert.True(UICamera.Click(selectors[enemies].gameObject));
        Assert.Equal(kai - focus.KaiMod, state.KaiPower.Value);

        Assert.True(RunUntil(() => DismissTutorial() && Play.Find("Rock") == null, 10f), "the rock did not hit");
        Assert.True(RunUntil(() => DismissTutorial() && Player.GetCurrentState().GetType().Name == "Idle", 10f), "the power did not end");
        Assert.True(target.enemyState.Health.Value < health);
        Assert.Empty(Engine.Exceptions);
    }

    // In the temple session (the three techniques of the Sword of the Sun unlocked), chooses the sword's technique at that place
    // of the wheel; the enemies and their health before it.
    static List<LWFighter> UseSwordOfTheSun(int button, out float[] health)
    {
        StartCombatFromCheats("T1 (Arena)");
        List<LWFighter> enemies = LWArenaManager.combatManager.GetAllEnemies();
        // Snapshots follow the order of the enemies list, so index i matches enemies[i].
        health = enemies.Select(e => ((LWEnemy)e).enemyState.Health.Value).ToArray();
        Attack(button, "SwordOfTheSunSelector");
        return enemies;
    }

    // Once the Sword of the Sun's technique at that place is over, every enemy has lost health, and its blow struck each at
    // that power.
    static void AssertEveryEnemyStruck(List<LWFighter> enemies, float[] health, int button, float power)
    {
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Idle", 10f), "the technique did not end");
        PlayerState state = Player.playerState;
        LWWeapon sword = state.Equipment.SwordOfTheSun;
        // The sword's techniques start at 1 on the wheel. Each blow is the technique's first
        // child.
        LWItemTechnique blow = state.GetTechniques(sword)[button - 1].ChildTechniques[0];
        for (int i = 0; i < enemies.Count; i++)
        {
            LWEnemy enemy = (LWEnemy)enemies[i];
            Assert.True(enemy.enemyState.Health.Value < health[i]);
            Assert.Equal((state.DamageMod + sword.DamageMod * sword.GetDurabilityFactor() * blow.DamageMultiplierMod) * power
                * state.SwordOfTheSunDamageMultiplierMod * enemy.SwordOfTheSunDamageFactor, enemy.skirmishData.attackData.damagePoints, 2);
        }
    }

    // The Sword of the Sun's second technique: Rising Sun's swipe up, then
    // its precision QTE, strike every enemy in full; a swipe down skips the second QTE, and the blow strikes them all at 60%.
    [Theory]
    [InlineData(1f, 1f)]
    [InlineData(-1f, 0.6f)]
    public void RisingSunStrikesEveryEnemyInFullWhenBothItsQTEsSucceed(float swipe, float power)
    {
        List<LWFighter> enemies = UseSwordOfTheSun(2, out float[] health);

        LWSwipeQTE rise = WaitForQTE<LWSwipeQTE>(3f);
        Engine.Run(0.2f);
        SwipeQTE(rise.transform.Find("SwipeButton").gameObject, rise.Direction * swipe * 200f, 0.3f);
        Assert.NotNull(Play.Find(power == 1f ? "Success" : "Fail"));
        // The precision QTE follows only a successful swipe. After a failed one, none must appear
        // within 1.5 s.
        if (power == 1f)
        {
            LWPrecisionQTE strike = WaitForQTE<LWPrecisionQTE>(3f);
            Engine.Run(1f);
            Assert.True(UICamera.Click(strike.gameObject));
        }
        else
            Assert.False(RunUntil(() => UnityEngine.Object.FindObjectsOfType<LWPrecisionQTE>().Any(q => q.enabled), 1.5f), "a second QTE");

        AssertEveryEnemyStruck(enemies, health, 2, power);
        Assert.Empty(Engine.Exceptions);
    }

    // The Sword of the Sun's third technique: Sun Storm's precision swipe, once its ring has closed, then its charge QTE filled
    // in time, strike every enemy in full; a charge left short strikes them at 60%.
    [Theory]
    [InlineData(0.1f, 1f)]
    [InlineData(0.6f, 0.6f)]
    public void SunStormStrikesEveryEnemyInFullWhenItsChargeIsFilled(float tapInterval, float power)
    {
        List<LWFighter> enemies = UseSwordOfTheSun(3, out float[] health);

        LWPrecisionSwipeQTE gather = WaitForQTE<LWPrecisionSwipeQTE>(3f);
        // 0.7 s lets the ring close before the swipe.
        Engine.Run(0.7f);
        SwipeQTE(gather.gameObject, gather.Direction * 200f, 0.2f);
        Assert.NotNull(Play.Find("Success"));
        LWChargeQTE storm = WaitForQTE<LWChargeQTE>(3f);
        Tap(storm, 10, tapInterval);

        AssertEveryEnemyStruck(enemies, health, 3, power);
        Assert.Empty(Engine.Exceptions);
    }

    // The number that the ranged weapon's counter of that kind of projectile shows.
    static string Counter(string kind)
    {
        // Each active digit sprite's name ends in its digit. Active sprites ending in 1 and 2 read
        // "12".
        return string.Concat(Play.Find("RangedWeapon").transform.Find(kind + "/Counter").GetComponent<DigitalCounter>().DigitSprites
            .Where(d => d.gameObject.activeSelf).Select(d => d.spriteName.Last()));
    }

    // The crossbow, with one arrow of the first level and five of the second: a timely tap on its precision QTE sends the arrow
    // home, by the crossbow's and the arrow's damage; the first level used up, the crossbow goes on with the second, as the
    // level's icon and the counter show.
    [Fact]
    public void TheCrossbowShootsItsArrowsLevelAfterLevel()
    {
        StartStoryCombat(state =>
        {
            state.Equipment.RangedWeapon = (LWWeapon)Play.Item("Items/Weapons/Crossbow");
            state.Equipment.AddItem(Play.Item("Items/Weapons/Arrows", 1));
            state.Equipment.AddItem(Play.Item("Items/Weapons/SteelArrows", 5));
        });
        LWEquipment equipment = Player.playerState.Equipment;
        LWEnemy target = (LWEnemy)Player.Target;
        float health = target.enemyState.Health.Value;
        GameObject level = Play.Find("RangedWeapon").transform.Find("Crossbow/Normal").gameObject;
        Assert.Equal("arrow_icon01", level.transform.Find("Background").GetComponent<UISprite>().spriteName);

        Attack(1, "RangedSelector");
        Assert.True(RunUntil(DismissTutorial, 2f));
        LWPrecisionQTE qte = WaitForQTE<LWPrecisionQTE>(3f);
        Engine.Run(1f);
        Assert.True(UICamera.Click(qte.gameObject));
        Assert.True(RunUntil(() => DismissTutorial() && Player.GetCurrentState().GetType().Name == "Idle", 10f), "the shot did not end");

        float arrow = ((LWProjectileItemPrototype)Resources.Load("Items/Weapons/Arrows")).damage;
        // Damage is the crossbow's plus the arrow's, minus the armour. For example, (10 + 30) × (1
        // − 0.25) = 30. A critical shot adds a bonus, so it is not checked.
        if (!target.skirmishData.attackData.isCritic)
            Assert.Equal(health - (equipment.RangedWeapon.DamageMod + arrow) * (1f - target.enemyState.ArmorModAmount - target.enemyState.OutfitArmorAmount),
                target.enemyState.Health.Value, 1);
        // The only arrow of the first level is spent, so the crossbow moves on to the next level.
        Assert.Equal(1, equipment.GetProjectileLevel("Combat/Weapons/Classes/Crossbow"));
        // No arrow of level 0 is left.
        Assert.Equal(0, equipment.GetItemCount(ItemTag.Arrow, 0, false));
        Assert.Equal("arrow_icon02", level.transform.Find("Background").GetComponent<UISprite>().spriteName);
        Assert.Equal("5", Counter("Crossbow/Normal"));
        Assert.Empty(Engine.Exceptions);
    }

    // The crossbow's poisoned arrow (the wheel's second place) poisons its target; its explosive arrow (the third) bursts and
    // sets it burning; each uses up one arrow of its kind, as its counter shows.
    [Theory]
    [InlineData(2, "Items/Weapons/PoisonedArrows", "Crossbow/Poison", BuffId.POISONED)]
    [InlineData(3, "Items/Weapons/ExplosiveArrows", "Crossbow/Fire", BuffId.BURNING)]
    public void TheCrossbowsSpecialArrowsLeaveTheirDebuffOnTheTarget(int button, string arrows, string counter, BuffId debuff)
    {
        StartStoryCombat(state =>
        {
            state.Equipment.RangedWeapon = (LWWeapon)Play.Item("Items/Weapons/Crossbow");
            // Two arrows are given and one is shot, so the counter must read "1".
            state.Equipment.AddItem(Play.Item(arrows, 2));
        });
        LWEnemy target = (LWEnemy)Player.Target;

        Attack(button, "RangedSelector");
        Assert.True(RunUntil(DismissTutorial, 2f));
        LWPrecisionQTE qte = WaitForQTE<LWPrecisionQTE>(3f);
        Engine.Run(1f);
        Assert.True(UICamera.Click(qte.gameObject));
        Assert.True(RunUntil(() => DismissTutorial() && target.HasActiveDebuff(debuff), 10f), "no " + debuff);
        Assert.NotNull(LWArenaManager.guiManager.playerGui.enemyBuffsBar.GetShownBuff(debuff));
        Assert.True(RunUntil(() => DismissTutorial() && Player.GetCurrentState().GetType().Name == "Idle", 10f), "the shot did not end");
        // The counter shows the arrows of this kind that are left.
        Assert.Equal("1", Counter(counter));
        Assert.Empty(Engine.Exceptions);
    }

    // The special move of each kind of enemy, seen once the condition holds on the fighters in the arena.
    static readonly Dictionary<EnemyType, Func<LWEnemy, bool>> SpecialMoves = new Dictionary<EnemyType, Func<LWEnemy, bool>>
    {
        // the Gourgaz's roar sends the Giaks beside it into a frenzy
        { EnemyType.GOURGAZ, enemy => enemy.HasBehaviour(BuffId.FRENZY) },
        // a Doom Wolf's howl spurs on the Doom Wolves
        { EnemyType.DOOM_WOLF, enemy => enemy.HasActiveBuff(BuffId.HOWL) },
        // the Drakkar's horn sends the enemies beside it to attack
        { EnemyType.DRAKKAR, enemy => enemy.GetCurrentState().GetType().Name == "WaitingForAttack" },
        // the Vordak heals every enemy beside it
        { EnemyType.VORDAK, enemy => enemy.HasActiveDebuff(BuffId.REFILL) },
        // the Dark Lone Wolf, hurt, heals himself
        { EnemyType.DARK_LONEWOLF, enemy => enemy.enemyState.Type == EnemyType.DARK_LONEWOLF && enemy.GetCurrentState().GetType().Name == "ExecuteAction" },
        // Gunzar, alone, calls Giaks with his horn (once): they come to his side
        { EnemyType.GUNZAR, enemy => enemy.enemyState.Type == EnemyType.GUNZAR && enemy.enemyState.SpecialTechniques[0].count == 0
            && LWArenaManager.combatManager.GetAllEnemies().Count(e => e.GetType() == EnemyType.GIAK) == 2 },
    };

    // The cheats page's session of the kinds of enemies, fought to its end: an enemy falls only once the special move of every
    // kind in the arena has been seen (the Dark Lone Wolf, and the Vordak's allies, hurt enough to be healed); the Giaks that
    // Gunzar calls fall too.
    [Fact]
    public void EachKindOfEnemyMakesItsSpecialMoveInAFightToTheEnd()
    {
        StartCombatFromCheats("K1 (Arena)");
        HashSet<EnemyType> seen = new HashSet<EnemyType>();
        Func<List<LWEnemy>> enemies = () => LWArenaManager.combatManager.GetAllEnemies().Cast<LWEnemy>().ToList();
        // Half-second steps, up to 1500 s of game time.
        for (float time = 0f; Player.GetCurrentState().GetType().Name != "Win"; time += 0.5f)
        {
            Assert.True(time < 1500f, "the fight did not end; seen " + string.Join(", ", seen));
            Engine.Run(0.5f);
            foreach (KeyValuePair<EnemyType, Func<LWEnemy, bool>> move in SpecialMoves)
                if (enemies().Any(move.Value))
                    seen.Add(move.Key);
            // Above a quarter of his health, the Dark Lone Wolf has not been hurt enough to heal
            // himself. His health is cut to a fifth until his move has been seen.
            foreach (LWEnemy wolf in enemies().Where(e => e.enemyState.Type == EnemyType.DARK_LONEWOLF && e.enemyState.Health.Amount > 0.25f && !seen.Contains(EnemyType.DARK_LONEWOLF)))
                wolf.enemyState.Health.Value = wolf.enemyState.Health.MaxValueMod / 5f;
            // The Vordak's allies are kept at most at half health, so it always has someone to
            // heal.
            if (enemies().Any(e => e.enemyState.Type == EnemyType.VORDAK))
                foreach (LWEnemy ally in enemies().Where(e => e.enemyState.Type != EnemyType.VORDAK && e.enemyState.Health.Amount > 0.75f))
                    ally.enemyState.Health.Value = ally.enemyState.Health.MaxValueMod / 2f;
            // Gunzar, who calls only once alone, falls last
            List<LWEnemy> others = enemies().Where(e => e.enemyState.Type != EnemyType.GUNZAR || seen.Contains(EnemyType.GUNZAR)).ToList();
            // A kill happens only on Lone Wolf's turn, and only once every kind in the arena has
            // shown its move.
            if (PlayersTurn() && others.Count > 0 && others.All(e => !SpecialMoves.ContainsKey(e.enemyState.Type) || seen.Contains(e.enemyState.Type)))
            {
                // Clicking an enemy's skeleton makes it the target.
                if (!others.Contains(Player.Target))
                    Assert.True(UICamera.Click(others[0].skeletonMaster));
                ((LWEnemy)Player.Target).enemyState.Health.Value = 1f;
                AttackWithAReadyTechnique();
            }
        }
        // The set's order is not fixed, so both sides are sorted before comparing.
        Assert.Equal(SpecialMoves.Keys.OrderBy(k => k), seen.OrderBy(k => k));
        Assert.Empty(Engine.Exceptions);
    }
}
