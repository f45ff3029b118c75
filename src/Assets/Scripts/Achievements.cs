using System;

/// <summary>
/// The game's achievements. Unlocked achievements and the totals they count are kept in the user preferences,
/// and reported to Google Play games when the user is signed in.
/// The achievements reached by a total are named in the settings: "Achievements/{total}/Id" and "Achievements/{total}/Goal".
/// </summary>
public static class Achievements
{
	const string UnlockedKey = "Achievements/Unlocked";
	const char Separator = ';';
	const string TotalKeyFormat = "Achievements/{0}/Total";
	const string IdKeyFormat = "Achievements/{0}/Id";
	const string GoalKeyFormat = "Achievements/{0}/Goal";
	const string UpgradedWeaponKeyFormat = "Achievements/CompletelyUpgradedWeapons/{0}";

	static readonly ItemTag[] upgradableWeapons = { ItemTag.Sword, ItemTag.Axe, ItemTag.Mace };

	#region Google Play

	/// <summary>
	/// Reports the achievements unlocked so far to Google Play games. When the user is not signed in, asks to sign in
	/// first, unless silent.
	/// </summary>
	public static void LoginAndSynchronize(bool silent)
	{
		if (PlayGameServices.isSignedIn())
		{
			foreach (string id in UnlockedAchievements())
			{
				PlayGameServices.unlockAchievement(id, false);
			}
		}
		else if (!silent)
		{
			AndroidPlayServicesManager manager = AndroidPlayServicesManager.instance;
			GPGManager.authenticationSucceededEvent -= manager.OnLoginSuccessful_Synchronize;
			GPGManager.authenticationSucceededEvent += manager.OnLoginSuccessful_Synchronize;
			PlayGameServices.authenticate();
		}
	}

	/// <summary>
	/// Shows the Google Play achievements screen, signing in first if needed.
	/// </summary>
	public static void OpenAchievementsUI()
	{
		if (PlayGameServices.isSignedIn())
		{
			PlayGameServices.showAchievements();
		}
		else
		{
			AndroidPlayServicesManager manager = AndroidPlayServicesManager.instance;
			GPGManager.authenticationSucceededEvent -= manager.OnLoginSuccessful_OpenAchievementsUI;
			GPGManager.authenticationSucceededEvent += manager.OnLoginSuccessful_OpenAchievementsUI;
			PlayGameServices.authenticate();
		}
	}

	#endregion

	#region Unlocking

	/// <summary>
	/// Unlocks an achievement; showNotification tells Google Play games to show its completion.
	/// </summary>
	public static void UpdateAchievement(string id, bool showNotification = true)
	{
		if (!IsUnlocked(id))
		{
			Registry prefs = LWApplication.GetInstance().UserPrefs;
			prefs.SetString(UnlockedKey, prefs.GetString(UnlockedKey, string.Empty) + id + Separator);
			Log.LogInfo("Achievement {0} unlocked", id);
		}

		if (PlayGameServices.isSignedIn())
		{
			PlayGameServices.unlockAchievement(id, showNotification);
		}
	}

	static bool IsUnlocked(string id)
	{
		return Array.IndexOf(UnlockedAchievements(), id) >= 0;
	}

	static string[] UnlockedAchievements()
	{
		string unlocked = LWApplication.GetInstance().UserPrefs.GetString(UnlockedKey, string.Empty);
		return unlocked.Split(new char[] { Separator }, StringSplitOptions.RemoveEmptyEntries);
	}

	#endregion

	#region Totals

	public static void IncreaseTotalCombos()
	{
		IncreaseTotal("Combos", 1);
	}

	public static void IncreaseTotalGiaksKilled()
	{
		IncreaseTotal("GiaksKilled", 1);
	}

	public static void IncreaseTotalDrakkarimKilled()
	{
		IncreaseTotal("DrakkarimKilled", 1);
	}

	public static void IncreaseTotalGourgazKilled()
	{
		IncreaseTotal("GourgazKilled", 1);
	}

	public static void IncreaseTotalVordakKilled()
	{
		IncreaseTotal("VordakKilled", 1);
	}

	public static void IncreaseTotalDoomwolvesKilled()
	{
		IncreaseTotal("DoomwolvesKilled", 1);
	}

	public static void IncreaseTotalClashOfBlades()
	{
		IncreaseTotal("ClashOfBlades", 1);
	}

	public static void IncreaseTotalDefensiveStances()
	{
		IncreaseTotal("DefensiveStances", 1);
	}

	public static void IncreaseTotalEarnedGoldCrowns(int amount)
	{
		IncreaseTotal("EarnedGoldCrowns", amount);
	}

	/// <summary>
	/// Records that a kind of weapon (sword, axe or mace) has been completely upgraded; the total is the number of kinds.
	/// </summary>
	public static void CompletelyUpgradedWeapon(ItemTag weaponTag)
	{
		Registry prefs = LWApplication.GetInstance().UserPrefs;
		prefs.SetBool(string.Format(UpgradedWeaponKeyFormat, weaponTag), true);

		int total = 0;
		foreach (ItemTag tag in upgradableWeapons)
		{
			if (prefs.GetBool(string.Format(UpgradedWeaponKeyFormat, tag), false))
			{
				total++;
			}
		}
		CheckGoal("CompletelyUpgradedWeapons", total);
	}

	static void IncreaseTotal(string name, int amount)
	{
		Registry prefs = LWApplication.GetInstance().UserPrefs;
		string key = string.Format(TotalKeyFormat, name);
		int total = prefs.GetInt(key, 0) + amount;
		prefs.SetInt(key, total);
		CheckGoal(name, total);
	}

	static void CheckGoal(string name, int total)
	{
		Registry settings = LWApplication.GetInstance().Settings;
		string id = settings.GetString(string.Format(IdKeyFormat, name), string.Empty);
		if (id.Length > 0 && total >= settings.GetInt(string.Format(GoalKeyFormat, name), 1) && !IsUnlocked(id))
		{
			UpdateAchievement(id, true);
		}
	}

	#endregion
}
