/*
 * Saves a new game into the first slot of a fresh data folder, reboots on that folder, and checks
 * what the data selection page shows and does. The tests cover the slot's labels and difficulty, a
 * delete first cancelled then confirmed, a damaged save file, and the debug save games popup of a
 * development build.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveSlotTests
{
    // Starts a game in the first slot at the given difficulty, through the data selection page and the character creation.
    static string NewGame(string difficultyButton)
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        // The folder is returned so a test can Boot on it again; the 30 seconds after the last Yes
        // let the new game load.
        CharacterCreationTests.NewGame(data, difficultyButton);
        CharacterCreationTests.ChooseEverything();
        Play.Click("YesButton", 30f);
        return data;
    }

    static DataSelectionSlot OpenSlots()
    {
        Play.Click("WriteYourStoryButton", 2f);
        return Play.Find("Slot1").GetComponent<DataSelectionSlot>();
    }

    [Fact]
    public void ANewGameIsFoundAgainInItsSlotWithItsDifficultyAfterARestart()
    {
        string data = NewGame("HardButton");

        Play.Boot(data);
        DataSelectionSlot slot = OpenSlots();

        Assert.StartsWith("Act 1 - Chapter ", slot.nameLabel.text);
        // Playtime is shown as hours, minutes and seconds, two digits each.
        Assert.Matches(@"^\d\d:\d\d:\d\d$", slot.playtimeLabel.text);
        Assert.Equal(LWApplication.GetInstance().GetSlotInfo(0).Gold.ToString(), slot.goldLabel.text);
        Assert.Equal("", slot.emptyLabel.text);

        // The first click selects the slot and the second opens it; the 30 seconds cover loading
        // the saved game.
        Play.Click("Slot1", 0.1f);
        Play.Click("Slot1", 30f);

        Assert.Equal(GameState.DifficultyLevel.Hard, LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADeleteConfirmedEmptiesTheSlot()
    {
        string data = NewGame("NormalButton");
        Play.Boot(data);
        DataSelectionSlot slot = OpenSlots();

        Play.Click("Slot1", 0.5f);
        Play.Click("DeleteButton", 1f);
        // Back on the confirm popup cancels, so the slot keeps its game.
        UICamera.Click(Play.Find("ConfirmPopup(Clone)").transform.Find("Contents/BackButton").gameObject);
        Engine.Run(1f);
        Assert.False(LWApplication.GetInstance().GetSlotInfo(0).IsEmpty);

        Play.Click("DeleteButton", 1f);
        Play.Click("YesButton", 1f);

        Assert.True(LWApplication.GetInstance().GetSlotInfo(0).IsEmpty);
        Assert.Equal("New Game", slot.emptyLabel.text);
        // A reboot shows that the delete reached the folder, not only the page.
        Play.Boot(data);
        Assert.True(LWApplication.GetInstance().GetSlotInfo(0).IsEmpty);
    }

    [Fact]
    public void ADamagedSaveFileIsReportedAndItsSlotMarkedCorrupted()
    {
        string data = NewGame("NormalButton");
        // Overwrites the slot's save with text that cannot be parsed as JSON.
        File.WriteAllText(LWApplication.GetInstance().GetSlotInfo(0).FullPathName, "{ damaged");
        Play.Boot(data);
        OpenSlots();

        Play.Click("Slot1", 0.1f);
        Play.Click("Slot1", 30f);

        Assert.Equal("Loading error: corrupted data", Play.Find("InfoPopup(Clone)").GetComponent<PopupController>().objMessageLabel.text);
        Play.Click("BackButton", 2f);
        Assert.Equal("Corrupted", OpenSlots().nameLabel.text);
    }

    // In a development build a long press on a slot offers the debug save games; Back closes the popup and the slot
    // answers a click again.
    [Fact]
    public void BackClosesTheDebugSaveGamesAndTheSlotWorksAgain()
    {
        Debug.isDebugBuild = true;
        try
        {
            Play.Boot();
            OpenSlots();
            // Held for 1.5 seconds, the press counts as long and opens the debug save games popup.
            Assert.True(UICamera.Press(Play.Find("Slot1"), true));
            Engine.Run(1.5f);
            UICamera.Press(Play.Find("Slot1"), false);
            Engine.Run(1f);

            Play.Back("DebugSavegamesPopup(Clone)");
            Assert.Null(Play.Find("DebugSavegamesPopup(Clone)"));
            Play.Click("Slot1");
            Assert.NotNull(Play.Find("ChangeDifficultyPopup(Clone)"));
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            // Reset even on failure, so later tests do not run as a development build.
            Debug.isDebugBuild = false;
        }
    }
}
