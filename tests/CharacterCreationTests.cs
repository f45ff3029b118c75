/*
 * Drives character creation through its UI, as the player does. NewGame boots the game and clicks
 * through a slot and a difficulty. Step opens the current step and makes one circular-menu choice
 * per session, and ChooseEverything makes all three steps and confirms them. CombatActionTests
 * reuses these helpers. The tests then check that the choices reach the saved game as the
 * descriptor defines them, and that leaving a step half chosen, or answering No, throws the
 * choices away.
 */
using System.IO;
using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class CharacterCreationTests
{
    // Starts a new game in the first slot at normal difficulty (or at that of the button named), as the player does from the main menu.
    internal static void NewGame(string dataPath = null, string difficultyButton = "NormalButton")
    {
        Play.Boot(dataPath);
        Play.Click("WriteYourStoryButton", 2f);
        Play.Click("Slot1", 0.1f);
        Play.Click("Slot1", 1f);
        Play.Click(difficultyButton, 0.1f);
        Play.Click("SaveButton", 3f);
    }

    // Closes the tutorial hints the game shows the first time, as the player does.
    internal static void DismissHints()
    {
        // The popup is found by its instance name, with the "(Clone)" suffix that Unity gives
        // instantiated objects; when no hints are shown, nothing is clicked.
        GameObject hints = Play.Find("HintsPopup(Clone)");
        if (hints != null)
        {
            Assert.True(UICamera.Click(hints.transform.Find("Contents/BackButton").gameObject));
            Engine.Run(1f);
        }
    }

    // Selects the option of that icon on the circular menu shown, then confirms it and lets the game run that long.
    internal static void Choose(Icon icon, float seconds = 2f)
    {
        // First throws when no active option carries the icon, which fails the calling test at
        // this point.
        CircularMenuOption option = Object.FindObjectsOfType<CircularMenuOption>().First(o => o.OptionType.type == icon && o.gameObject.activeInHierarchy);
        Assert.True(UICamera.Click(option.gameObject));
        Engine.Run(0.5f);
        Play.Click("CircularConfirmButton", seconds);
    }

    // Opens the current creation step and makes its choices, one for each of its sessions.
    internal static void Step(params Icon[] choices)
    {
        Play.Click("StepButton", 2f);
        DismissHints();
        // One Choose per session: the third step takes four icons, and the first two take one
        // each.
        foreach (Icon choice in choices)
            Choose(choice);
        Engine.Run(2f);
    }

    internal static void ChooseEverything()
    {
        // The saved-game test matches these picks: ActCalculating gives the descriptor's
        // intelligenceProfile stats, Mace its mace, and the four Kai icons its four techniques in
        // this order.
        Step(Icon.ActCalculating);
        Step(Icon.Mace);
        Step(Icon.KaiHealing, Icon.KaiMindOverMatter, Icon.KaiAnimalKinship, Icon.KaiCamouflage);
        // After the last step, the step button is clicked once more and the confirm button
        // follows; the caller answers the question that comes next.
        Play.Click("StepButton", 4f);
        Play.Click("ConfirmButton", 1f);
    }

    static string Text()
    {
        // The last non-empty text box under the creation page, in GetComponentsInChildren order;
        // Last throws when every box is empty.
        return Object.FindObjectOfType<CharacterCreationPage>().GetComponentsInChildren<UniTextBox>().Last(b => b.text.Length > 0).text;
    }

    static Icon[] OptionsShown()
    {
        // Icons come in the order the objects are found, so callers sort them before comparing.
        return Object.FindObjectsOfType<CircularMenuOption>().Where(o => o.gameObject.activeInHierarchy).Select(o => o.OptionType.type).ToArray();
    }

    [Fact]
    public void ThreeChoicesGiveTheStatsWeaponAndKaiTechniquesOfTheDescriptorKeptInTheSavedGame()
    {
        // A fresh directory keeps slot 0 empty at the start and lets the second Boot read back the
        // same save.
        string data = Directory.CreateTempSubdirectory().FullName;
        NewGame(data);
        ChooseEverything();
        Assert.Contains("with patience", Text());
        Assert.Contains("My weapon was the mace.", Text());

        Play.Click("YesButton", 30f);

        Assert.Contains(Object.FindObjectsOfType<UniTextBox>(), b => b.text == "Chapter 1: The Burning Sky");
        Play.Boot(data);
        LWApplication app = LWApplication.GetInstance();
        // Slot index 0 is the save that NewGame made through the button "Slot1".
        PlayerState player = LWApplication.DeserializeFromJSONFile<GameState>(app.GetSlotInfo(0).FullPathName, true).CurrentSave.PlayerState;
        CharacterCreationDescriptor descriptor = Resources.Load<CharacterCreationDescriptor>("Player/CharacterCreationDescriptor");
        Assert.Equal(descriptor.intelligenceProfile.intelligence, player.Intelligence);
        Assert.Equal(descriptor.intelligenceProfile.strength, player.Strength);
        Assert.Equal(descriptor.intelligenceProfile.dexterity, player.Dexterity);
        Assert.Equal(descriptor.mace.id, player.Equipment.MainWeapon.Prototype.id);
        var kai = new[] { descriptor.healingTechnique, descriptor.mindOverMatterTechnique, descriptor.animalKinshipTechnique, descriptor.camouflageTechnique };
        // Equal on sequences also checks order, so the techniques must be kept in the order they
        // were chosen.
        Assert.Equal(kai.Select(t => t.id), player.KaiTechniques.Select(t => t.Prototype.id));
        Assert.True(player.HasKaiTechnique(Icon.KaiCamouflage));
        Assert.False(player.HasKaiTechnique(Icon.KaiSixthSense));
    }

    [Fact]
    public void LeavingAStepHalfChosenOrAnsweringNoStartsItAgain()
    {
        NewGame();
        Step(Icon.ActReckless);
        Step(Icon.Sword);
        Step(Icon.KaiSurvival);
        // With one of the four Kai choices made, only these two icons are offered; OrderBy makes
        // the check independent of the order found.
        Assert.Equal(new[] { Icon.KaiMindOverMatter, Icon.KaiMindPower }, OptionsShown().OrderBy(i => i));

        // A click on the page itself leaves the half-chosen step: no options remain, and the text
        // is back at the step's question.
        Play.Click("CharacterCreationPage", 3f);

        Assert.Empty(OptionsShown());
        Assert.EndsWith("Which Kai Disciplines did I master?", Text());
        // The step is made again from the start, with four new choices, and the text lists all of
        // them.
        Step(Icon.KaiHealing, Icon.KaiMindPower, Icon.KaiWeaponSkill, Icon.KaiSixthSense);
        Assert.Contains("Healing, Mindblast, Weaponskill and Sixth Sense.", Text());

        Play.Click("StepButton", 4f);
        Play.Click("ConfirmButton", 1f);
        // No at the final question restarts the whole creation: the opening text shows again, no
        // choices are kept and nothing is saved in slot 0.
        Play.Click("NoButton", 5f);

        Assert.Equal("I am Silent Wolf, the youngest of the Kai Lords. How did I meet the tests of my masters?", Text());
        Assert.Null(LWApplication.GetInstance().CharacterCreationChoices);
        Assert.True(LWApplication.GetInstance().GetSlotInfo(0).IsEmpty);
    }
}
