using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class CombatTests : IDisposable
{
    const string Arena = "LW_Rockstarn_Arena";

    public void Dispose()
    {
        // Runs after every test, so no test leaves Debug.isDebugBuild set for the next.
        Debug.isDebugBuild = false;
    }

    // Runs frames until the condition holds; false if it does not within the time.
    internal static bool RunUntil(Func<bool> condition, float seconds)
    {
        // Steps 1/30 s per try, so 30 seconds allows about 900 frames.
        for (float t = 0f; t < seconds; t += 1f / 30f)
        {
            if (condition())
                return true;
            Engine.Step(1f / 30f);
        }
        // Checked once more after the last step, so a condition met on the final frame still
        // counts.
        return condition();
    }

    internal static LWPlayer Player
    {
        // Searched anew on each access; null while no LWPlayer exists.
        get { return UnityEngine.Object.FindObjectOfType<LWPlayer>(); }
    }

    // Lone Wolf may act, on a living target, while the enemies wait.
    internal static bool PlayersTurn()
    {
        GameObject selector = Play.Find("WeaponsSelector");
        // An enemy with no current state counts as not waiting, and waiting means a state type
        // whose name starts with "Idle".
        return selector != null && selector.GetComponent<CombatGuiActionSelector>().Selectable && LWArenaManager.combatManager.IsCombatUnlocked()
            && Player.Target != null && !Player.Target.IsDead()
            && LWArenaManager.combatManager.GetAllEnemies().All(e => e.GetCurrentState() != null && e.GetCurrentState().GetType().Name.StartsWith("Idle"));
    }

    // Starts the Rockstarn combat (or the session of that launch button) from the cheats page of a development build, and
    // waits for Lone Wolf's turn.
    internal static void StartCombatFromCheats(string session = "A1 (Arena)")
    {
        Play.LaunchFromCheats(session);
        Assert.True(RunUntil(() => Engine.LoadedLevel == Arena && PlayersTurn(), 30f), "no turn of Lone Wolf in the arena");
    }

    // Opens the wheel of the main weapon (or of the selector named) and chooses its technique at that place of the wheel.
    internal static void Attack(int button, string wheel = "WeaponsSelector")
    {
        Play.Click(wheel, 0.5f);
        Play.Click("TechniqueButton" + button, 0f);
    }

    // Attacks with the first technique of the main weapon that is ready (neither cooling down nor too costly); while none
    // is, closes the wheel (clicking Lone Wolf) and waits for the next turn.
    internal static void AttackWithAReadyTechnique()
    {
        // Waits at most 10 turns for a technique to come off cooldown or become affordable.
        for (int tries = 0; tries < 10; tries++)
        {
            Play.Click("WeaponsSelector", 0.5f);
            // Only the three wheel places 1 to 3 are tried, in order; a button counts as ready
            // only if it is enabled and its collider is on.
            LWTechniqueButton ready = Enumerable.Range(1, 3).Select(i => Play.Find("TechniqueButton" + i).GetComponent<LWTechniqueButton>())
                .FirstOrDefault(b => b.buttonEnabled && b.GetComponent<Collider>().enabled);
            if (ready != null)
            {
                Assert.True(UICamera.Click(ready.gameObject));
                return;
            }
            // Clicking Lone Wolf closes the open wheel and ends the turn without attacking.
            Play.Click(Player.name, 1f);
            Assert.True(RunUntil(PlayersTurn, 30f), "no next turn");
        }
        Assert.Fail("no technique got ready");
    }

    [Fact]
    public void AnAttackLowersTheTargetsHealthByItsDamageLessTheArmourAndWearsTheWeapon()
    {
        StartCombatFromCheats();
        LWPlayer player = Player;
        LWEnemy target = (LWEnemy)player.Target;
        PlayerState state = player.playerState;
        LWWeapon sword = state.Equipment.MainWeapon;
        LWItemTechnique quickAttack = state.GetTechniques(sword)[0];
        EnemyState enemy = target.enemyState;
        float health = enemy.Health.Value;

        Attack(1);
        Assert.True(RunUntil(() => enemy.Health.Value < health, 3f), "the attack did not hit");
        Engine.Step(1f / 30f);

        // Expected damage, e.g. DamageMod 2, sword Damage 10, multiplier 1.5 and armour 0.2 + 0.1
        // give (2 + 15) × 0.7 = 11.9.
        float damage = (state.DamageMod + sword.Damage * quickAttack.DamageMultiplier) * (1f - enemy.ArmorModAmount - enemy.OutfitArmorAmount);
        // A critical hit multiplies the whole reduced damage by the CriticBonus setting.
        if (target.skirmishData.attackData.isCritic)
            damage *= LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus");
        Assert.Equal(health - damage, enemy.Health.Value, 2);
        // The weapon loses a tenth of the target's outfit armour per hit, e.g. OutfitArmor 5 takes
        // 0.5 off MaxDurability.
        Assert.Equal(sword.MaxDurability - enemy.OutfitArmor * 0.1f, sword.Durability, 3);
        // The bar shows health and max rounded to whole numbers, e.g. 37.6 of 50 reads "38/50".
        Assert.Equal(Mathf.RoundToInt(enemy.Health.Value) + "/" + Mathf.RoundToInt(enemy.Health.MaxValueMod),
            Play.Find("EnemyBars").transform.Find("HealthBar/ValueRoot/Value").GetComponent<UniTextBox>().text);
        Assert.Empty(Engine.Exceptions);
    }

    // Closes the tutorial popup that the story's combats show before a new action; true once none is shown.
    internal static bool DismissTutorial()
    {
        if (UnityEngine.Object.FindObjectOfType<HintsPopupController>() == null)
            return true;
        // Returns false after clicking, so a caller inside RunUntil keeps stepping until the popup
        // is gone.
        Play.Click("BackButton", 0f);
        return false;
    }

    // Kills the four Giaks of both waves, one blow each, as soon as Lone Wolf may act; then waits for the win.
    internal static void WinTheCombat()
    {
        for (int killed = 0; killed < 4; killed++)
        {
            Assert.True(RunUntil(PlayersTurn, 30f), "no turn after " + killed + " enemies");
            LWEnemy target = (LWEnemy)Player.Target;
            // Health 1 lets any hit kill, whatever the technique's damage.
            target.enemyState.Health.Value = 1f;
            AttackWithAReadyTechnique();
            // DismissTutorial comes first and short-circuits, so each frame closes any tutorial
            // popup and the enemy's state is only checked once none is shown.
            Assert.True(RunUntil(() => DismissTutorial() && target.GetCurrentState().GetType().Name == "Disabled", 10f), "the enemy did not die");
            Engine.Run(0.5f);
        }
        Assert.True(RunUntil(() => Player.GetCurrentState().GetType().Name == "Win", 10f), "the combat was not won");
    }

    // Waits until the book has reopened after the combat, and its page has come in.
    internal static void BackToTheBook()
    {
        Assert.True(RunUntil(() => Engine.LoadedLevel == "BookMain" && Book.Instance != null && Book.Instance.DynamicPageManager != null, 60f), "the combat did not end");
        // Leaves time for the book page to come in before its contents are checked.
        Engine.Run(3f);
    }

    [Fact]
    public void TheDeathOfTheLastEnemyOfTheLastWaveWinsTheCombatAndGoesBackToTheBook()
    {
        StartCombatFromCheats();
        SaveState save = LWApplication.GetInstance().CurrentSave;

        WinTheCombat();

        Assert.Equal(1, save.CombatsWon(LWApplication.Act.Act1, GameState.DifficultyLevel.Normal));
        Assert.True(RunUntil(() => Play.Find("MainMenuPage") != null, 30f), "the combat did not end on the main menu");
        Assert.Empty(Engine.Exceptions);
    }

    // The combat of the story's courtyard: its tutorials pause it; once won, the book reopens at the node with the combat
    // marked won and its loot offered, and the loot page's exit goes on to the node after it.
    [Fact]
    public void AStoryCombatOnceWonReturnsToItsNodeWithTheLootOfferedThenGoesOn()
    {
        StoryTests.StartStory();
        StoryTests.Branch(StorySchema.Icon.GoLeft);
        StoryTests.Branch(StorySchema.Icon.ActReckless);
        Assert.Equal("giaks", StoryTests.CurrentNode);
        Assert.True(UICamera.Click(StoryTests.Reach("Fight")));

        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectOfType<HintsPopupController>() != null, 30f), "no tutorial");
        Assert.Equal(Arena, Engine.LoadedLevel);
        // The tutorial popup stops time; closing it must restore the scale to 1.
        Assert.Equal(0f, Time.timeScale);
        Play.Click("BackButton");
        Assert.Equal(1f, Time.timeScale);
        WinTheCombat();

        LWApplication app = LWApplication.GetInstance();
        BackToTheBook();
        Assert.Equal(1, app.CurrentSave.CombatsWon(LWApplication.Act.Act1, GameState.DifficultyLevel.Normal));
        Assert.True(app.CurrentGame.IsCombatWon("Act1Chapter1", "giaks"));
        Assert.Equal("giaks", StoryTests.CurrentNode);
        Assert.True(app.CurrentSave.GetCurrentLootSet().items.Count > 0);
        CombatButtonController button = Book.Instance.DynamicPageManager.CurrentPage.GetComponentInChildren<CombatButtonController>();
        Assert.True(button.IsLooting);
        Assert.NotNull(StoryTests.Reach("CombatButtonNGUI"));

        Book.Instance.CompleteCombatAfterLoot(null);
        Engine.Run(2f);
        Assert.True(button.IsDone);
        Assert.Equal("road", StoryTests.CurrentNode);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDeathOfLoneWolfShowsTheGameOverMenuWhoseExitLeadsToTheMainMenu()
    {
        StartCombatFromCheats();
        // At 1 health the first enemy blow kills Lone Wolf.
        Player.playerState.Health.Value = 1f;

        Assert.True(RunUntil(() => Player.IsDead(), 30f), "no enemy attacked");
        Assert.True(RunUntil(() => Play.Find("ExitButton") != null && Play.Find("ExitButton").GetComponent<Collider>().enabled, 20f), "no game-over menu");
        Assert.NotNull(Play.Find("DeathMessage"));
        Play.Click("ExitButton");
        Play.Click("ConfirmExitButton");

        Assert.True(RunUntil(() => Engine.LoadedLevel == "BookMain", 30f), "the game-over menu did not lead out");
        Assert.Null(LWApplication.GetInstance().CurrentGame);
        Assert.Empty(Engine.Exceptions);
    }
}
