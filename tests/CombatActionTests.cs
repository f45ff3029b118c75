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
        Play.Click("Yes");
        Assert.True(LWApplication.GetInstance().UserPrefs.GetBool("Options/ShowDamageInCombat", false));
        Engine.Run(5f);
        Assert.True(LWArenaManager.combatManager.GetAllEnemies().All(e => e.GetCurrentState().GetType().Name.StartsWith("Idle")));

        Play.Click("ResumeButton");
        Assert.True(RunUntil(() => Time.timeScale == 1f, 2f), "time did not resume");
        Assert.Null(Play.Find("ResumeButton"));
        Assert.Empty(Engine.Exceptions);
    }

    // Starts the combat of the story's courtyard, closes its tutorial and waits for Lone Wolf's turn.
    static void StartStoryCombat(Action<PlayerState> beforeTheFight = null)
    {
        StoryTests.StartStory();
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
        Player.playerState.Health.Value = 1f;
        Assert.True(RunUntil(() => Play.Find("KaiHelpMeButton") != null && Play.Find("KaiHelpMeButton").GetComponent<Collider>().enabled
            && !UnityEngine.Object.FindObjectOfType<CombatGameOverMenu>().inputMask.activeSelf, 60f), "no game-over menu");

        Play.Click("KaiHelpMeButton");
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
        StartStoryCombat(state => state.Equipment.Belt.AddItem((Resources.Load("Items/Potions/Laumspur") as LWItemPrototype).Instantiate()));
        PlayerState state = Player.playerState;
        state.Health.Value = 1000f;

        Play.Click("BeltButton1", 0f);
        Assert.True(RunUntil(() => state.ActiveBuffs.Any(b => b.id == BuffId.REFILL), 3f), "the potion was not drunk");
        Assert.True(RunUntil(() => state.Equipment.Belt.Contents.Count() == 0, 3f), "the potion did not leave the belt");
        Assert.False(Play.Find("BeltButton1").GetComponent<Collider>().enabled);
        Assert.NotNull(Player.gui.playerBuffsBar.GetShownBuff(BuffId.REFILL));
        Assert.True(RunUntil(() => !state.ActiveBuffs.Any(b => b.id == BuffId.REFILL), 10f), "the potion's effect did not end");
        Assert.InRange(state.Health.Value, 1800f, 1950f);
        Assert.Null(Player.gui.playerBuffsBar.GetShownBuff(BuffId.REFILL));
        Assert.Empty(Engine.Exceptions);
    }

    // The QTE of that kind once it plays (its component enabled), within the time.
    static T WaitForQTE<T>(float seconds = 30f) where T : LWQTE
    {
        T qte = null;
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
        target.enemyState.Health.Value = 100000f;

        Attack(3);
        LWPrecisionQTE qte = WaitForQTE<LWPrecisionQTE>(3f);
        float afterFirstBlow = target.enemyState.Health.Value;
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
        Input.Swipe(camera.WorldToScreenPoint(qte.GetComponent<Collider>().bounds.center), delta, seconds);
    }

    static void AlwaysDodgeOrParry()
    {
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
        SwipeQTE(qte.gameObject, qte.Direction * 200f, 0.2f);
        Assert.NotNull(Play.Find(dodged ? "Success" : "Fail"));

        float lost = HealthLost(health);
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
        float parryArmour = Mathf.Clamp01(state.ArmorModAmount + dagger.ArmorAmountMod * dagger.GetDurabilityFactor() + sword.ArmorAmountMod * sword.GetDurabilityFactor());
        float outfitArmour = Mathf.Clamp01(state.ArmorModAmount + outfit.ArmorAmount * outfit.GetDurabilityFactor());
        Engine.Run(1.1f);
        if (tap)
            Assert.True(UICamera.Click(qte.gameObject));
        float lost = HealthLost(health);

        AttackData attack = Player.skirmishData.attackData;
        float damage = attack.damagePoints * (attack.isCritic ? LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus") : 1f);
        Assert.Equal(Mathf.Max(1f, tap ? attack.damagePoints * (1f - parryArmour) : damage * (1f - outfitArmour)), lost, 2);
        Assert.True(parryArmour > outfitArmour);
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(1.1f)]
    [InlineData(0.95f)]
    public void Explore(float t)
    {
        StartCombatFromCheats();
        AlwaysDodgeOrParry();
        PlayerState state = Player.playerState;
        LWPrecisionQTE qte = null;
        int n = 0;
        Assert.True(RunUntil(() => { if (n++ % 30 == 0) Console.WriteLine("DBG wait " + Player.GetCurrentState().GetType().Name + " " + string.Join(",", LWArenaManager.combatManager.GetAllEnemies().Select(e => e.GetCurrentState().GetType().Name + ":" + ((LWEnemy)e).currentTechnique?.Name)) + " " + string.Join(",", UnityEngine.Object.FindObjectsOfType<LWQTE>().Where(q => q.enabled).Select(q => q.name + q.OutputHandler))); return (qte = UnityEngine.Object.FindObjectsOfType<LWPrecisionQTE>().FirstOrDefault(q => q.enabled && q.OutputHandler == "OnParryQTEResult")) != null; }, 30f));
        Console.WriteLine("DBG parry QTE hp " + state.Health.Value);
        Engine.Run(t);
        UICamera.Click(qte.gameObject);
        for (int i = 0; i < 150; i++) { Engine.Step(1f/30f); if (i % 6 == 0) Console.WriteLine("DBG " + i + " " + Player.GetCurrentState().GetType().Name + " " + Player.currentTechnique.Name + " hp " + state.Health.Value + " " + ((LWEnemy)Player.Target).GetCurrentState().GetType().Name + " ts " + Time.timeScale + " " + string.Join(",", UnityEngine.Object.FindObjectsOfType<LWQTE>().Where(q => q.enabled).Select(q => q.name))); }
        foreach (var e in Engine.Exceptions) Console.WriteLine("DBG EX " + e);
    }
}
