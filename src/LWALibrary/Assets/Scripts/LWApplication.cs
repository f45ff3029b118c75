using System;
using System.IO;
using System.Text;
using UnityEngine;

/*
 * The application: one instance for the whole run, holding the game settings (read-only defaults shipped
 * with the game), the user preferences (options that follow the user) and the local preferences of this device.
 * Preferences are kept in persistentDataPath and written by SerializeGlobalSettings.
 */
public class LWApplication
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
	const string UserPrefsFile = "UserPrefs.json";
	const string LocalUserPrefsFile = "LocalUserPrefs.json";
	const string LanguageKey = "Options/Language";

	static LWApplication instance;

	Registry settings;
	Registry userPrefs;
	Registry localUserPrefs;
	Act currentAct = Act.NONE;

	public static LWApplication GetInstance()
	{
		if (instance == null)
		{
			instance = new LWApplication();
			instance.LoadSettings();
			instance.LoadGlobalSettings();
		}
		return instance;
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
	}

	public SystemLanguage SystemLanguage
	{
		get
		{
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
		return currentAct;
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

	static Registry ReadRegistry(string fileName)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		if (!File.Exists(path))
			return new Registry(false);
		using (FileStream stream = File.OpenRead(path))
			return Serialization.UnitySerializer.JSONDeserialize<Registry>(stream);
	}

	static void WriteRegistry(string fileName, Registry registry)
	{
		string path = Path.Combine(Application.persistentDataPath, fileName);
		File.WriteAllText(path, Serialization.UnitySerializer.JSONSerialize(registry), Encoding.UTF8);
	}

	void LoadGlobalSettings()
	{
		userPrefs = ReadRegistry(UserPrefsFile);
		localUserPrefs = ReadRegistry(LocalUserPrefsFile);
	}

	public void SerializeGlobalSettings()
	{
		WriteRegistry(UserPrefsFile, userPrefs);
		WriteRegistry(LocalUserPrefsFile, localUserPrefs);
	}

	public static void ReloadGlobalSettings()
	{
		GetInstance().LoadGlobalSettings();
	}
}
