/*
 * Builds Resources-folder paths for book prefabs, text assets and configuration objects, and loads
 * them all through one generic Resources.Load wrapper. Most prefab getters first try a subfolder
 * named after the current act and then fall back to a shared folder. Some of them throw when
 * neither exists; others return null. XML assets are deserialized with XmlSerializer. In debug
 * builds they are first validated against the schema named in their root element, and
 * ValidationCallback records problems in a static flag that the loader clears before the read and
 * checks after it. Localized loaders put a language folder in front of the path and retry with
 * English when the system language yields nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

public static class BookResourceManager
{
	/// <summary>
	/// Public so callers can load these paths directly; LoneWolfEquipmentRoot is also the base for
	/// GetLoneWolfModelEquipment.
	/// </summary>
	public static string Content3DGlobalsPrefab
	{
		get
		{
			return "Platform/Steam/Book/Prefabs/Models/ShaderGlobals";
		}
	}

	public static string LoneWolfEquipmentRoot
	{
		get
		{
			return "Platform/Steam/Book/Prefabs/Models/LoneWolfModelEquipment";
		}
	}

	/// <summary>
	/// These roots are relative to a Resources folder, so the paths built from them carry no file
	/// extension, as Resources.Load requires.
	/// </summary>
	private static string PagePrefabsRoot
	{
		get
		{
			return "Book/Prefabs/Pages";
		}
	}

	private static string PageElementPrefabsRoot
	{
		get
		{
			return "Book/Prefabs/PageElements";
		}
	}

	private static string PopupPrefabsRoot
	{
		get
		{
			return "Book/Prefabs/Popups";
		}
	}

	private static string MapPrefabsRoot
	{
		get
		{
			return "Book/Prefabs/Maps";
		}
	}

	private static string FullPageImagesPrefabsRoot
	{
		get
		{
			return "Book/Prefabs/FullPageImages";
		}
	}

	private static string LanguagesRoot
	{
		get
		{
			return "Common/Languages";
		}
	}

	private static string FillerImageGroupRoot
	{
		get
		{
			return "Book/FillerImageGroups";
		}
	}

	private static string FontStylesRoot
	{
		get
		{
			return "Common/Fonts";
		}
	}

	private static string AtlasesRoot
	{
		get
		{
			return "Book/Atlases";
		}
	}

	private static string MerchantRoot
	{
		get
		{
			return "Book/Merchants";
		}
	}

	private static string GalleryModelPrefabRoot
	{
		get
		{
			return "Book/Prefabs/Models/Gallery";
		}
	}

	private static string GalleryArtworkPrefabRoot
	{
		get
		{
			return "Book/Prefabs/Artworks";
		}
	}

	private static string GalleryArtworkTextureRoot
	{
		get
		{
			return "Book/Textures/Artworks";
		}
	}

	/// <summary>
	/// Returns null when the text asset is missing, which lets LoadLocalizedResourceFromXML fall
	/// back to another language.
	/// </summary>
	public static T LoadResourceFromXML<T>(string xmlPath) where T : class
	{
		TextAsset textAsset = BookResourceManager.LoadResource<TextAsset>(xmlPath);
		if (textAsset == null)
		{
			return (T)((object)null);
		}
		// Schema validation runs only in debug builds; release builds go straight to
		// deserialization.
		if (UnityEngine.Debug.isDebugBuild)
		{
			string schemaPath = BookResourceManager.GetSchemaPath(xmlPath, textAsset);
			if (!string.IsNullOrEmpty(schemaPath))
			{
				Log.LogInfo("Validating against schema {0}", new object[]
				{
					schemaPath
				});
				// Cleared here because ValidationCallback only ever sets the flag, so a true left
				// over from an earlier file would otherwise fail this one.
				BookResourceManager.validationErrors = false;
				TextAsset textAsset2 = BookResourceManager.LoadResource<TextAsset>(schemaPath);
				// A schemaLocation that names a missing asset stops the load, whereas a document
				// with no usable schemaLocation only logs a warning.
				if (textAsset2 == null)
				{
					throw new Exception("Could not find schema file for validation!");
				}
				XmlSchema schema;
				using (MemoryStream memoryStream = new MemoryStream(textAsset2.bytes))
				{
					// Problems while reading the schema itself go through the same callback, so
					// they also mark the load as failed.
					schema = XmlSchema.Read(memoryStream, new ValidationEventHandler(BookResourceManager.ValidationCallback));
				}
				XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
				xmlReaderSettings.Schemas.Add(schema);
				xmlReaderSettings.ValidationEventHandler += new ValidationEventHandler(BookResourceManager.ValidationCallback);
				xmlReaderSettings.ValidationType = ValidationType.Schema;
				// Warnings are reported too, and ValidationCallback flags every event it does not
				// ignore, so a warning alone fails the load; identity constraints such as keys and
				// unique values are checked as well.
				xmlReaderSettings.ValidationFlags = (XmlSchemaValidationFlags.ReportValidationWarnings | XmlSchemaValidationFlags.ProcessIdentityConstraints);
				Log.LogInfo("Validating file {0}", new object[]
				{
					xmlPath
				});
				XmlReader xmlReader;
				using (MemoryStream input = new MemoryStream(textAsset.bytes))
				{
					xmlReader = XmlReader.Create(input, xmlReaderSettings);
					// Reading to the end is what drives validation; the nodes themselves are
					// discarded.
					while (xmlReader.Read())
					{
					}
				}
				if (BookResourceManager.validationErrors)
				{
					throw new Exception("Errors found during validation");
				}
			}
			else
			{
				Log.LogWarning("XML resource does not advertise a schema usable for validation", new object[0]);
			}
		}
		// Deserialization reads the bytes again from a fresh stream, separate from the validation
		// pass.
		XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
		T result;
		using (MemoryStream stream = new MemoryStream(textAsset.bytes))
		{
			result = (xmlSerializer.Deserialize(stream) as T);
		}
		// Once deserialized, the raw text asset is no longer needed and is unloaded.
		Resources.UnloadAsset(textAsset);
		return result;
	}

	public static T LoadLocalizedResourceFromXML<T>(string xmlUnlocalizedPath, string language) where T : class
	{
		// For example, xmlUnlocalizedPath "Book/Intro" with language "French" gives
		// "Localized/French/Book/Intro".
		string xmlPath = string.Format("Localized/{0}/{1}", language, xmlUnlocalizedPath);
		return BookResourceManager.LoadResourceFromXML<T>(xmlPath);
	}

	public static T LoadLocalizedResourceFromXML<T>(string xmlUnlocalizedPath) where T : class
	{
		// SystemLanguage.ToString() gives the enum member name, so language folders must match it
		// exactly. A null result triggers one retry with English, and null is returned if English
		// is missing too.
		T t = BookResourceManager.LoadLocalizedResourceFromXML<T>(xmlUnlocalizedPath, LWApplication.GetInstance().SystemLanguage.ToString());
		if (t == null)
		{
			t = BookResourceManager.LoadLocalizedResourceFromXML<T>(xmlUnlocalizedPath, "English");
		}
		return t;
	}

	/// <summary>
	/// Loads raw text with no XML parsing or validation, and returns null for a missing asset so
	/// the public overload can fall back.
	/// </summary>
	private static string LoadLocalizedSubtitles(string unlocalizedPath, string language)
	{
		string path = string.Format("Localized/{0}/{1}", language, unlocalizedPath);
		TextAsset textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
        return (!(textAsset != null)) ? null : textAsset.text;
	}

	public static string LoadLocalizedSubtitles(string unlocalizedPath)
	{
		// The ?? falls back to English only when the asset is missing; an existing but empty file
		// returns an empty string and does not fall back.
		return BookResourceManager.LoadLocalizedSubtitles(unlocalizedPath, LWApplication.GetInstance().SystemLanguage.ToString()) ?? BookResourceManager.LoadLocalizedSubtitles(unlocalizedPath, "English");
	}

	/// <summary>
	/// Reads the file system rather than Resources, relative to the current directory. Because this
	/// is an iterator, nothing runs and no exception from Directory.GetDirectories appears until
	/// the result is first enumerated.
	/// </summary>
	public static IEnumerable<string> KnownLanguages()
	{
		string searchRoot = Path.Combine(Directory.GetCurrentDirectory(), "Assets/Resources/Localized");
		string[] languageDirs = Directory.GetDirectories(searchRoot);
		string[] array = languageDirs;
		for (int i = 0; i < array.Length; i++)
		{
			string dirPath = array[i];
			string dirName = Path.GetFileName(dirPath);
			// Schemas sits beside the language folders and is skipped; every other subfolder name
			// counts as a language.
			if (dirName != "Schemas")
			{
				yield return dirName;
			}
		}
		yield break;
	}

	/// <summary>
	/// Tries Pages/&lt;act&gt;/&lt;type&gt;Page first and then Pages/&lt;type&gt;Page, throwing if
	/// neither exists. For example, with act NONE and a type named Intro, it tries
	/// Book/Prefabs/Pages/Act1/IntroPage and then Book/Prefabs/Pages/IntroPage.
	/// </summary>
	public static GameObject GetPagePrefab(PageTypeEnum type)
	{
		GameObject gameObject = null;
		if (gameObject == null)
		{
			LWApplication.Act act = LWApplication.GetInstance().GetCurrentAct();
			// Outside any act, page lookups still try Act1's folder first.
			if (act == LWApplication.Act.NONE)
			{
				act = LWApplication.Act.Act1;
			}
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}/{2}Page", BookResourceManager.PagePrefabsRoot, act, type.ToString()));
		}
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}Page", BookResourceManager.PagePrefabsRoot, type.ToString()));
		}
		if (gameObject == null)
		{
			throw new Exception(string.Format("Unknown page type: {0}", type.ToString()));
		}
		return gameObject;
	}

	/// <summary>
	/// Scroll pages have no per-act variant: only Pages/&lt;type&gt;Page is tried, and a missing
	/// prefab throws.
	/// </summary>
	public static GameObject GetPagePrefab(ScrollPageType type)
	{
		GameObject gameObject = null;
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}Page", BookResourceManager.PagePrefabsRoot, type.ToString()));
		}
		if (gameObject == null)
		{
			throw new Exception(string.Format("Unknown page type: {0}", type.ToString()));
		}
		return gameObject;
	}

	/// <summary>
	/// Uses the same act-then-shared lookup as pages, but the act is used unchanged, so with NONE
	/// the first path contains "NONE".
	/// </summary>
	public static GameObject GetFullPageImagePrefab(string imageName)
	{
		GameObject gameObject = null;
		LWApplication.Act act = LWApplication.GetInstance().GetCurrentAct();
		gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}/{2}", BookResourceManager.FullPageImagesPrefabsRoot, act, imageName));
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.FullPageImagesPrefabsRoot, imageName));
		}
		if (gameObject == null)
		{
			throw new Exception(string.Format("Full page image '{0}' not found!", imageName));
		}
		return gameObject;
	}

	/// <summary>
	/// Returns null rather than throwing when the text box prefab is missing.
	/// </summary>
	public static GameObject GetTextBoxPrefab(DynamicPage.TextBoxType tbType)
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}TextBox", BookResourceManager.PageElementPrefabsRoot, tbType.ToString()));
	}

	/// <summary>
	/// Uses the act folder first and then the shared PageElements folder; the enum name is the
	/// prefab name, and a missing prefab throws.
	/// </summary>
	public static GameObject GetButtonPrefab(ButtonTypeEnum type)
	{
		GameObject gameObject = null;
		LWApplication.Act act = LWApplication.GetInstance().GetCurrentAct();
		gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}/{2}", BookResourceManager.PageElementPrefabsRoot, act, type.ToString()));
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, type.ToString()));
		}
		if (gameObject == null)
		{
			throw new Exception(string.Format("Prefab for button '{0}' not found!", type.ToString()));
		}
		return gameObject;
	}

	/// <summary>
	/// Uses the same act-then-shared lookup as buttons, but returns null when neither prefab
	/// exists.
	/// </summary>
	public static GameObject GetEndChapterDecorationsPrefab()
	{
		GameObject gameObject = null;
		LWApplication.Act act = LWApplication.GetInstance().GetCurrentAct();
		gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}/{2}", BookResourceManager.PageElementPrefabsRoot, act, "EndChapterDecorations"));
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "EndChapterDecorations"));
		}
		return gameObject;
	}

	public static GameObject GetFillerPrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/FillerImage", BookResourceManager.PageElementPrefabsRoot));
	}

	/// <summary>
	/// Returns null when missing; the enum name is used as the prefab name with no suffix.
	/// </summary>
	public static GameObject GetItemListElementPrefab(ItemListTypeEnum type)
	{
		GameObject gameObject = null;
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, type.ToString()));
		}
		return gameObject;
	}

	/// <summary>
	/// Map prefabs carry a "map_" prefix; for example, mapName "north" gives
	/// Book/Prefabs/Maps/map_north.
	/// </summary>
	public static GameObject GetMapPrefab(string mapName)
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/map_{1}", BookResourceManager.MapPrefabsRoot, mapName));
	}

	/// <summary>
	/// The popup type's enum name is the prefab name; a missing prefab returns null.
	/// </summary>
	public static GameObject GetPopupPrefab(PopupType popupType)
	{
		GameObject gameObject = null;
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PopupPrefabsRoot, popupType.ToString()));
		}
		return gameObject;
	}

	public static GameObject GetItemDetailsPrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PopupPrefabsRoot, "ItemDetailsPrefab"));
	}

	public static GameObject GetCodexMainPagePrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "CodexMainRoot"));
	}

	public static GameObject GetCodexCategoryPagePrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "CodexCategoryRoot"));
	}

	public static GameObject GetCodexEntryPagePrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "CodexEntryRoot"));
	}

	public static GameObject GetCreditsContentPrefab()
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "CreditsContent"));
	}

	public static GameObject GetMovieGalleryPagePrefab()
	{
		GameObject gameObject = null;
		if (gameObject == null)
		{
			gameObject = BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.PageElementPrefabsRoot, "MovieGalleryRoot"));
		}
		return gameObject;
	}

	/// <summary>
	/// languageId names a text asset directly under Common/Languages; the result is null if it is
	/// absent.
	/// </summary>
	public static TextAsset GetHyphenationPatterns(string languageId)
	{
		return BookResourceManager.LoadResource<TextAsset>(string.Format("{0}/{1}", BookResourceManager.LanguagesRoot, languageId));
	}

	public static FillerImageGroup GetFillerImageGroup(string groupName)
	{
		return BookResourceManager.LoadResource<FillerImageGroup>(string.Format("{0}/{1}", BookResourceManager.FillerImageGroupRoot, groupName));
	}

	public static UniTextStyle GetFontStyle(string fontStyleName)
	{
		return BookResourceManager.LoadResource<UniTextStyle>(string.Format("{0}/{1}", BookResourceManager.FontStylesRoot, fontStyleName));
	}

	/// <summary>
	/// atlasFolder adds one level below Book/Atlases; for example, ("UI", "Main") gives
	/// Book/Atlases/UI/Main.
	/// </summary>
	public static UIAtlas GetAtlas(string atlasFolder, string atlasName)
	{
		return BookResourceManager.LoadResource<UIAtlas>(string.Format("{0}/{1}/{2}", BookResourceManager.AtlasesRoot, atlasFolder, atlasName));
	}

	/// <summary>
	/// A nonzero ForceSpecificIndex setting wins. Otherwise the index is drawn from 1..Count
	/// inclusive, since the integer Random.Range excludes its upper bound, hence count + 1. With
	/// Count missing, Range(1, 1) returns 1. The index is zero-padded to two digits; for example,
	/// type "Sword" with index 3 gives Book/Prefabs/QTE/Sword/Sword_03.
	/// </summary>
	public static LWQTEConfiguration GetQTEConfiguration(string qteType)
	{
		Registry settings = LWApplication.GetInstance().Settings;
		string path = "Book/Prefabs/QTE";
		int count = settings.GetInt(string.Format("Book/QTE/{0}/Count", qteType), 0);
		int forcedIndex = settings.GetInt(string.Format("Book/QTE/{0}/ForceSpecificIndex", qteType), 0);
		string qteIndex = string.Empty;
		if (forcedIndex != 0)
		{
			qteIndex = forcedIndex.ToString("00");
		}
		else
		{
			int min = 1;
			int index = UnityEngine.Random.Range(min, count + 1);
			qteIndex = index.ToString("00");
		}
		string configurationPath = string.Format("{0}/{1}/{2}_{3}", new object[]
		{
			path,
			qteType,
			qteType,
			qteIndex
		});
		Log.LogInfo("BOOK QTE RANDOM GENERATION: the chosen QTE is \"{0}\"", new object[]
		{
			configurationPath
		});
		return BookResourceManager.LoadResource<LWQTEConfiguration>(configurationPath);
	}

	public static MerchantDescriptor GetMerchantDescriptor(string name)
	{
		return BookResourceManager.LoadResource<MerchantDescriptor>(string.Format("{0}/{1}", BookResourceManager.MerchantRoot, name));
	}

	public static GameObject GetLoneWolfModelEquipment(string relativePath)
	{
		return BookResourceManager.LoadResource<GameObject>(string.Format("{0}/{1}", BookResourceManager.LoneWolfEquipmentRoot, relativePath));
	}

	/// <summary>
	/// Derives the schema's Resources path from xsi:schemaLocation, which holds
	/// namespace-and-location pairs, so the second token is the first location. The extension is
	/// dropped, and each leading "../" climbs one folder from the XML's directory. For example,
	/// "Localized/English/Book/Foo" with "../../Schemas/Book.xsd" gives "Localized/Schemas/Book".
	/// </summary>
	private static string GetSchemaPath(string xmlPath, TextAsset assetXml)
	{
		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, Load does not fetch external DTDs or entities; only the root attribute
		// is needed here.
		xmlDocument.XmlResolver = null;
		using (MemoryStream input = new MemoryStream(assetXml.bytes))
		{
			xmlDocument.Load(input);
		}
		// The attribute is matched by its qualified name, so the document must use the "xsi"
		// prefix literally. A missing attribute yields an empty string, which splits into one part
		// and returns null. An empty separator array splits on whitespace.
		string[] schemaLocationParts = xmlDocument.DocumentElement.GetAttribute("xsi:schemaLocation").Split(new char[0]);
		if (schemaLocationParts.Length < 2)
		{
			return null;
		}
		string text = Path.ChangeExtension(schemaLocationParts[1], null);
		string directoryName = Path.GetDirectoryName(xmlPath);
		while (text.StartsWith("../"))
		{
			directoryName = Path.GetDirectoryName(directoryName);
			text = text.Substring(3);
		}
		// When "../" climbs to the Resources root, GetDirectoryName returns an empty string, and
		// the path is returned with no leading slash.
		if (directoryName == string.Empty)
		{
			return text;
		}
		return directoryName + "/" + text;
	}

	/// <summary>
	/// Every validation event except the listed unresolved-schema-location messages marks the load
	/// as failed and is logged, warnings included. Ignored messages are neither flagged nor logged,
	/// and they are matched by substring.
	/// </summary>
	private static void ValidationCallback(object sender, ValidationEventArgs args)
	{
		string[] array = new string[]
		{
			"XmlSchema error: Could not resolve schema location URI:"
		};
		string message = args.Message;
		foreach (string value in array)
		{
			if (message.Contains(value))
			{
				return;
			}
		}
		BookResourceManager.validationErrors = true;
		Log.LogWarning("Severity: {0}. Message: {1}", new object[]
		{
			args.Severity.ToString(),
			message
		});
	}

	/// <summary>
	/// Passing typeof(T) makes Resources.Load look for an asset of that type; a missing asset
	/// yields null, and the fallbacks above rely on that.
	/// </summary>
	private static T LoadResource<T>(string assetName) where T : UnityEngine.Object
	{
		T t = Resources.Load(assetName, typeof(T)) as T;
		return t;
	}

	/// <summary>
	/// Static, so one flag serves all validation. LoadResourceFromXML clears it before each
	/// validated file and reads it after the read loop.
	/// </summary>
	private static bool validationErrors;
}
