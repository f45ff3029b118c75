/*
 * Checks the app's global state: settings come from the game data, preferences saved with
 * SerializeGlobalSettings come back after ReloadGlobalSettings, and first launch depends on the
 * data folder Play.Boot is given.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class ApplicationTests
{
    [Fact]
    public void SettingsComeFromTheGameDataAndPreferencesSurviveAReload()
    {
        // A new empty folder, so no preferences saved by another run are read.
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        LWApplication app = LWApplication.GetInstance();
        Assert.Equal("BookMain", app.Settings.GetString("Book/MainScene"));

        app.UserPrefs.SetFloat("Options/MusicVolume", 0.25f);
        app.SystemLanguage = SystemLanguage.Italian;
        app.SerializeGlobalSettings();
        // Changed after saving, so the later assert shows the reload restored 0.25.
        app.UserPrefs.SetFloat("Options/MusicVolume", 1f);
        LWApplication.ReloadGlobalSettings();

        Assert.Equal(0.25f, app.UserPrefs.GetFloat("Options/MusicVolume"));
        Assert.Equal(SystemLanguage.Italian, app.SystemLanguage);
    }

    [Fact]
    public void OnlyTheFirstStartOnADeviceIsItsFirstLaunch()
    {
        string dataPath = Directory.CreateTempSubdirectory().FullName;
        Play.Boot(dataPath);
        Assert.True(AndroidPlayServicesManager.IsFirstTimeLaunched());

        Play.Boot(dataPath);
        Assert.False(AndroidPlayServicesManager.IsFirstTimeLaunched());

        // Without a path, Boot uses a new folder, so this is a first launch again.
        Play.Boot();
        Assert.True(AndroidPlayServicesManager.IsFirstTimeLaunched());
    }
}
