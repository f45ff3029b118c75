/*
 * A single MonoBehaviour instance that survives scene loads and loads the GUI string table for the
 * current language into a dictionary. Key lookups fall back to a default the caller supplies.
 * Dates and floats are formatted with a culture picked from the application's system language. Any
 * extra instances destroy themselves in Awake.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using GUIStringsSchema;
using UnityEngine;

public class GUILocalization : MonoBehaviour
{
	private static GUILocalization mInstance;

	private Dictionary<string, string> mDictionary;

	public static GUILocalization Instance
	{
		get
		{
			// A new GameObject is active, so AddComponent runs Awake at once, which calls
			// Initialize and sets mInstance. The inner check then skips a second load. An existing
			// component that has not woken yet is initialized here instead.
			if (mInstance == null)
			{
				var guiLocalization = FindObjectOfType(typeof(GUILocalization)) as GUILocalization;
				if (guiLocalization == null)
				{
					var go = new GameObject("_Localization");
					guiLocalization = go.AddComponent<GUILocalization>();
				}

				if (mInstance == null)
				{
					guiLocalization.Initialize();
				}
			}

			return mInstance;
		}
	}

	public string Localize(string key, string defValue)
	{
		// If no strings loaded, the dictionary is null and the default comes back without a
		// warning. A missing key logs a warning and also returns the default.
		if (mDictionary != null)
		{
			string val;
			var found = mDictionary.TryGetValue(key, out val);
			if (found)
			{
				return val;
			}
			else
			{
				Log.LogWarning("Localization key not found: '" + key + "'");
			}
		}

		return defValue;
	}

	public void ReloadLocalizedDatabase()
	{
		Initialize();
	}

	/// <summary>
	/// Languages other than the five listed fall back to en-US with a warning. The culture is
	/// created anew on every call.
	/// </summary>
	public string Localize(DateTime dateTime, string formatString)
	{
		string culture;
		switch (LWApplication.GetInstance().SystemLanguage)
		{
			case SystemLanguage.English:
				culture = "en-US";
				break;
			case SystemLanguage.French:
				culture = "fr-FR";
				break;
			case SystemLanguage.German:
				culture = "de-DE";
				break;
			case SystemLanguage.Italian:
				culture = "it-IT";
				break;
			case SystemLanguage.Spanish:
				culture = "es-ES";
				break;
			default:
				Log.LogWarning("{0} not supported, switching to English", LWApplication.GetInstance().SystemLanguage.ToString());
				culture = "en-US";
				break;
		}

		IFormatProvider formatProvider = CultureInfo.CreateSpecificCulture(culture);
		return dateTime.ToString(formatString, formatProvider);
	}

	public string Localize(float value, string formatString)
	{
		string culture;
		switch (LWApplication.GetInstance().SystemLanguage)
		{
			case SystemLanguage.English:
				culture = "en-US";
				break;
			case SystemLanguage.French:
				culture = "fr-FR";
				break;
			case SystemLanguage.German:
				culture = "de-DE";
				break;
			case SystemLanguage.Italian:
				culture = "it-IT";
				break;
			case SystemLanguage.Spanish:
				culture = "es-ES";
				break;
			default:
				Log.LogWarning("{0} not supported, switching to English", LWApplication.GetInstance().SystemLanguage.ToString());
				culture = "en-US";
				break;
		}

		IFormatProvider formatProvider = CultureInfo.CreateSpecificCulture(culture);
		return value.ToString(formatString, formatProvider);
	}

	/// <summary>
	/// The first instance becomes the singleton. Any later instance destroys its own GameObject,
	/// leaving only one.
	/// </summary>
	private void Awake()
	{
		if (mInstance == null)
		{
			Initialize();
		}
		else if (mInstance != this)
		{
			Destroy(gameObject);
			return;
		}
	}

	private void Initialize()
	{
		// Setting mInstance first lets the Instance getter and Awake see the singleton as soon as
		// loading begins.
		mInstance = this;
		DontDestroyOnLoad(gameObject);

		var guiStrings = BookResourceManager.LoadLocalizedResourceFromXML<GUIStrings>("GUIStrings");

		// If the resource fails to load, mDictionary keeps its previous contents, which are null
		// on the first load. A reload builds a fresh dictionary.
		if (guiStrings != null)
		{
			mDictionary = new Dictionary<string, string>();

			foreach (var s in guiStrings.localizedStrings)
			{
				// On a duplicate key the first value is kept and the later one is ignored with a
				// warning.
				if (mDictionary.ContainsKey(s.key))
				{
					Log.LogWarning("GUILocalization: duplicate loc key found: key is {0}, language is {1}", s.key,
					  LWApplication.GetInstance().SystemLanguage.ToString());
				}
				else
				{
					mDictionary.Add(s.key, s.value);
				}
			}
		}
	}
}
