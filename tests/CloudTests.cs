/*
 * Tests the cloud backup popup from the main menu. SaveGame writes a save into a slot through
 * LWApplication without the UI, SendBackup clicks Send and then Yes, and Notice reads the popup's
 * notice text. The tests cover a backup sent and restored byte for byte with a reload of the menu
 * scene, a failed send that leaves no backup, the overwrite question for a backup this device did
 * not send, the refusal of a backup from a newer serialization version, and achievements pushed at
 * boot. Reachability and the version key changed here are restored in finally blocks, because the
 * state outlives each test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

public class CloudTests
{
    // A game started in the slot and saved there, as the game does once its story has begun; the book stays on the menu.
    static void SaveGame(int slot)
    {
        LWApplication app = LWApplication.GetInstance();
        app.CreateNewGame(slot);
        app.CurrentStoryState = new CurrentStoryState(false) { StoryId = "Act1" };
        app.SerializeAll();
        app.ClearCurrentGame();
    }

    static string Notice()
    {
        return Object.FindObjectOfType<CloudPopupController>().noticePageMsg.text;
    }

    static void SendBackup()
    {
        Play.Click("SendButton", 3f);
        Play.Click("YesButton", 3f);
    }

    [Fact]
    public void ABackupSentAndGotBackRestoresTheSameSlots()
    {
        Play.Boot();
        LWApplication app = LWApplication.GetInstance();
        SaveGame(0);
        SaveGame(2);
        // The files are compared in their StripGameState form, so a restored slot must equal the
        // stripped bytes of the file that was sent, not the raw file.
        byte[][] sent = { GameState.StripGameState(File.ReadAllBytes(SaveSlot.MakeFullPathName(0))), GameState.StripGameState(File.ReadAllBytes(SaveSlot.MakeFullPathName(2))) };
        SendBackup();
        Assert.Equal("Your data were successfully sent to the cloud.", Notice());
        Play.Click("OkButton");

        app.DeleteGame(app.GetSlotInfo(2));
        // The local slots now differ from the backup, 0 and 1 against 0 and 2; the expected
        // pattern below, with slot 1 empty, shows that a restore replaces the slots rather than
        // merging them.
        SaveGame(1);
        // Kept so that the test can show the restore reloads the scene: afterwards a different
        // MainMenuPage instance exists.
        MainMenuPage menu = Object.FindObjectOfType<MainMenuPage>();
        Play.Click("GetButton", 3f);
        Play.Click("YesButton", 3f);
        Assert.Equal("Data were successfully restored from the cloud.", Notice());
        Play.Click("OkButton", 15f);

        Assert.Equal("BookMain", Application.loadedLevelName);
        Assert.NotEqual(menu, Object.FindObjectOfType<MainMenuPage>());
        Assert.NotNull(Object.FindObjectOfType<MainMenuPage>());
        Assert.Equal(new[] { false, true, false }, Enumerable.Range(0, 3).Select(i => app.GetSlotInfo(i).IsEmpty));
        Assert.Equal(sent[0], File.ReadAllBytes(SaveSlot.MakeFullPathName(0)));
        Assert.Equal(sent[1], File.ReadAllBytes(SaveSlot.MakeFullPathName(2)));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ABackupThatCouldNotBeSentIsNotFound()
    {
        Play.Boot();
        // With no network, the send fails with 'Network Error'. The Get below, run after
        // reachability is back, finds nothing, which shows that the failed send stored nothing.
        Application.internetReachability = NetworkReachability.NotReachable;
        try
        {
            SendBackup();
            Assert.Equal("Failed syncing with the cloud. Error message is: 'Network Error'.", Notice());
        }
        finally
        {
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        }
        Play.Click("OkButton");

        Play.Click("GetButton", 3f);
        Assert.Equal("No backup found in the cloud.", Notice());
    }

    [Fact]
    public void SendingOverABackupThisDeviceDidNotSendAsksFirst()
    {
        Play.Boot();
        SendBackup();
        Play.Click("OkButton");
        SendBackup();
        Assert.Equal("Your data were successfully sent to the cloud.", Notice());
        Play.Click("OkButton");

        // A new random id no longer matches the remote backup, as if another device had sent it,
        // so this send stops at the overwrite question; No then closes the popup.
        LWApplication.GetInstance().LastSentBackupId = Guid.NewGuid();
        SendBackup();
        CloudPopupController popup = Object.FindObjectOfType<CloudPopupController>();
        Assert.StartsWith("Overwrite remote backup modified in date:", popup.confirmPageMsg.text);
        Play.Click("NoButton");
        Assert.Null(Object.FindObjectOfType<CloudPopupController>());
    }

    [Fact]
    public void ABackupOfANewerVersionOfTheGameIsNotRestored()
    {
        Play.Boot();
        SaveGame(0);
        Registry settings = LWApplication.GetInstance().Settings;
        // The backup is sent while the settings claim version 1; once the key is deleted, the app
        // treats that backup as newer and refuses to restore it.
        settings.SetInt("Common/LWApplication/SerializationVersion", 1);
        try
        {
            SendBackup();
        }
        finally
        {
            settings.DeleteKey("Common/LWApplication/SerializationVersion");
        }
        Play.Click("OkButton");
        // Slot 0 is deleted so that the last check can show that the refused restore wrote no
        // file.
        LWApplication.GetInstance().DeleteGame(LWApplication.GetInstance().GetSlotInfo(0));

        Play.Click("GetButton", 3f);
        Play.Click("YesButton", 3f);

        Assert.Equal("Data restoration aborted. Reason is: 'Data saved with newer app version, consider upgrading'.", Notice());
        Assert.False(File.Exists(SaveSlot.MakeFullPathName(0)));
    }

    [Fact]
    public void TheAchievementsOfASignedInPlayerAreSynchronisedAtStart()
    {
        // A fresh directory that both Boot calls share, so the second boot reads the global
        // settings saved by the first.
        string data = Directory.CreateTempSubdirectory().FullName;
        Play.Boot(data);
        // The click on Send is enough to sign in, as the next assert checks; the popup is never
        // confirmed.
        Play.Click("SendButton", 3f);
        Assert.True(PlayGameServices.isSignedIn());
        Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.010", false);
        LWApplication.GetInstance().SerializeGlobalSettings();
        // The list is cleared after the achievement is recorded and saved, so only an unlock made
        // by the next Boot can pass the final check.
        PlayGameServices.UnlockedAchievements.Clear();

        Play.Boot(data);

        Assert.Contains("com.melvifen.lonewolf.achievement.010", PlayGameServices.UnlockedAchievements);
    }
}
