// Stand-in for Prime31's Google Play game services plug-in (PlayGameServices, GPGManager): never signed in;
// achievement unlocks are recorded and the achievements screen lists them; cloud data is kept in files under Application.persistentDataPath/GooglePlayCloud.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class PlayGameServices
{
    /// <summary>The achievements unlocked so far, in order (ids).</summary>
    public static readonly List<string> UnlockedAchievements = new List<string>();

    public static bool isSignedIn()
    {
        return false;
    }

    /// <summary>Sign-in fails: authenticationFailedEvent follows.</summary>
    public static void authenticate()
    {
        Prime31Callbacks.Later(() => GPGManager.AuthenticationFailed("Not connected: no Google Play game services"));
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
        string folder = Path.Combine(Application.persistentDataPath, "GooglePlayCloud");
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, "state" + key + ".txt");
    }
}

public static class GPGManager
{
    public static event Action<string> authenticationSucceededEvent;
    public static event Action<string> authenticationFailedEvent;
    public static event Action<int, string> loadCloudDataForKeySucceededEvent;
    public static event Action<string> loadCloudDataForKeyFailedEvent;

    internal static void AuthenticationFailed(string error)
    {
        authenticationFailedEvent?.Invoke(error);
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
