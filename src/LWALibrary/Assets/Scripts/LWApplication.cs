/*
 * Keeps one lazily created instance that holds three registries. The game settings come from a
 * Resources asset. The user and local preferences are restored from a JSON file under
 * persistentDataPath. GetInstance builds the instance through the constructor, whose Init_ makes
 * empty registries, then loads the settings before the stored preferences. When the file is absent
 * or unreadable, a freshly constructed instance supplies the empty registries instead, and only
 * the unreadable case sets WasCorrupted. SerializeGlobalSettings stamps the version from the game
 * settings, then writes the fields marked SerializeThis.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

/*
 * The application: one instance for the whole run, holding the game settings (read-only defaults shipped
 * with the game), the user preferences (options that follow the user) and the local preferences of this device.
 * Preferences are kept in persistentDataPath and written by SerializeGlobalSettings.
 */
[Serializable]
[DoNotSerializePublic]
public partial class LWApplication
{
	public enum Act
	{
		NULL = -1,
		NONE = 0,
		None = NONE,
		Act1 = 1,
		Act2 = 2,
		Act3 = 3,
		Act4 = 4,
		PROLOGUE = 5
	}

	public const string SettingsPath = "Settings/Settings";
	const string UserPrefsPath = "Settings/UserPrefs";
	const string GlobalSettingsFile = "lwapplication.json";
	const string LanguageKey = "Options/Language";

	static LWApplication instance;
	static bool wasCorrupted;

	Registry settings;
	[SerializeThis]
	Registry userPrefs;
	[SerializeThis]
	Registry localUserPrefs;
	[SerializeThis]
	int serializationVersion;

	LWApplication()
	{
		Init_();
	}

	public static LWApplication GetInstance()
	{
		if (instance == null)
		{
			// Constructing a fallback instance inside LoadGlobalSettings does not go through here,
			// so loading never recurses into GetInstance.
			instance = new LWApplication();
			instance.LoadSettings();
			instance.LoadGlobalSettings();
		}
		return instance;
	}

	/// <summary>
	/// True when the application data could not be read at start-up (and were reset).
	/// </summary>
	public static bool WasCorrupted
	{
		get { return wasCorrupted; }
		set { wasCorrupted = value; }
	}

	public Registry Settings
	{
		get { return settings; }
	}

	public Registry UserPrefs
	{
		get { return userPrefs; }
	}

	public Registry LocalUserPrefs
	{
		get { return localUserPrefs; }
		set { localUserPrefs = value; }
	}

	public int SerializationVersion
	{
		get { return serializationVersion; }
	}

	public SystemLanguage SystemLanguage
	{
		get
		{
			// Falls back to the device language name. Enum.Parse throws on a stored string that is
			// no SystemLanguage name; for example, "French" parses to SystemLanguage.French.
			string language = localUserPrefs.GetString(LanguageKey, Application.systemLanguage.ToString());
			return (SystemLanguage)Enum.Parse(typeof(SystemLanguage), language);
		}
		set { localUserPrefs.SetString(LanguageKey, value.ToString()); }
	}

	public int ScreenWidth
	{
		get { return Screen.width; }
	}

	public int ScreenHeight
	{
		get { return Screen.height; }
	}

	public Act GetCurrentAct()
	{
		Act act = Act.NONE;
		// act stays NONE unless GetCurrentStoryAct assigns it.
		GetCurrentStoryAct(ref act);
		return act;
	}

	public static void AskUserToQuit()
	{
		Application.Quit();
	}

	void LoadSettings()
	{
		settings = new Registry(false);
		RegistryDefaults defaults = Resources.Load(SettingsPath, typeof(RegistryDefaults)) as RegistryDefaults;
		if (defaults == null)
			throw new Exception(string.Format("Missing game settings: {0}", SettingsPath));
		settings.SetDefaults(defaults, Registry.DefaultsMode.NoDuplicates);
	}

	public static string GetFullPathName()
	{
		return Path.Combine(Application.persistentDataPath, GlobalSettingsFile);
	}

	public static T DeserializeFromJSONFile<T>(string path, bool throwOnError)
	{
		try
		{
			using (FileStream stream = File.OpenRead(path))
				return Serialization.UnitySerializer.JSONDeserialize<T>(stream);
		}
		catch (Exception e)
		{
			if (throwOnError)
				throw;
			Log.LogWarning("Could not read {0}: {1}", path, e.Message);
			return default(T);
		}
	}

	static void SerializeToJSONFile(string path, object data)
	{
		File.WriteAllText(path, Serialization.UnitySerializer.JSONSerialize(data), Encoding.UTF8);
	}

	void LoadGlobalSettings()
	{
		LWApplication stored = null;
		string path = GetFullPathName();
		if (File.Exists(path))
		{
			stored = DeserializeFromJSONFile<LWApplication>(path, false);
			// A file that exists but cannot be read counts as corruption; a missing file does not.
			if (stored == null)
				WasCorrupted = true;
		}
		if (stored == null)
			stored = new LWApplication();

		// The UserPrefs defaults are applied to the restored registry on each load; local
		// preferences get no defaults.
		userPrefs = stored.userPrefs;
		userPrefs.SetDefaults((RegistryDefaults)Resources.Load(UserPrefsPath, typeof(RegistryDefaults)), Registry.DefaultsMode.IgnoreDuplicates);
		localUserPrefs = stored.localUserPrefs;
		serializationVersion = stored.serializationVersion;
		CopyGameSettings(stored);
	}

	public void SerializeGlobalSettings()
	{
		// The saved version comes from the game settings at save time, or 0 when the key is
		// absent, so the file records the settings that wrote it.
		serializationVersion = settings.GetInt("Common/LWApplication/SerializationVersion", 0);
		SerializeToJSONFile(GetFullPathName(), this);
	}

	public static void ReloadGlobalSettings()
	{
		// Replaces both preference registries with the copies on disk, dropping unsaved changes.
		GetInstance().LoadGlobalSettings();
	}

	void Init_()
	{
		// Every instance starts with empty registries, so the fallback in LoadGlobalSettings never
		// hands back null preferences.
		userPrefs = new Registry(false);
		localUserPrefs = new Registry(false);
		serializationVersion = 0;
		InitGameSettings_();
	}

	partial void InitGameSettings_();
	partial void CopyGameSettings(LWApplication stored);
	partial void GetCurrentStoryAct(ref Act act);
}
