// Stand-in for Prime31's Google Play game services plug-in (PlayGameServices, GPGManager): signing in signs in the local
// player of the device's Google Play account (stubs/GooglePlayServices); achievement unlocks are recorded and the
// achievements screen lists them; cloud data is kept in files under Application.persistentDataPath/GooglePlayCloud.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayServices;
using UnityEngine;

public static class PlayGameServices
{
    /// <summary>The achievements unlocked so far, in order (ids).</summary>
    public static readonly List<string> UnlockedAchievements = new List<string>();

    public static bool isSignedIn()
    {
        return GooglePlayAccount.Player != null;
    }

    /// <summary>Signs in the local player: authenticationSucceededEvent with the player's id follows.</summary>
    public static void authenticate()
    {
        string player = GooglePlayAccount.SignIn();
        Prime31Callbacks.Later(() => GPGManager.AuthenticationSucceeded(player));
    }

    public static void unlockAchievement(string achievementId, bool showsCompletionNotification = true)
    {
        if (!UnlockedAchievements.Contains(achievementId))
            UnlockedAchievements.Add(achievementId);
    }

    /// <summary>The achievements screen: lists the achievements unlocked so far.</summary>
    public static void showAchievements()
    {
        Debug.Log("Google Play achievements: " + (UnlockedAchievements.Count > 0 ? string.Join(", ", UnlockedAchievements) : "none unlocked"));
    }

    public static void setStateData(string data, int key)
    {
        File.WriteAllText(CloudFile(key), data);
    }

    /// <summary>loadCloudDataForKeySucceededEvent with the stored data follows, or the failed event with "2002" (no data).</summary>
    public static void loadCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
    {
        string path = CloudFile(key);
        if (File.Exists(path))
        {
            string data = File.ReadAllText(path);
            Prime31Callbacks.Later(() => GPGManager.LoadCloudDataForKeySucceeded(key, data));
        }
        else
        {
            Prime31Callbacks.Later(() => GPGManager.LoadCloudDataForKeyFailed("2002"));
        }
    }

    public static void deleteCloudDataForKey(int key, bool useRemoteDataForConflictResolution)
    {
        File.Delete(CloudFile(key));
    }

    static string CloudFile(int key)
    {
        return Path.Combine(GooglePlayAccount.CloudFolder, "state" + key + ".txt");
    }
}

public static class GPGManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<int, string> loadCloudDataForKeySucceededEvent;
    public static event Action<string> loadCloudDataForKeyFailedEvent;

    internal static void AuthenticationSucceeded(string player)
    {
        authenticationSucceededEvent?.Invoke(player);
    }

    internal static void LoadCloudDataForKeySucceeded(int key, string data)
    {
        loadCloudDataForKeySucceededEvent?.Invoke(key, data);
    }

    internal static void LoadCloudDataForKeyFailed(string error)
    {
        loadCloudDataForKeyFailedEvent?.Invoke(error);
    }
}
