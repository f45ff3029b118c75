/*
 * Keeps typed values as text in a string-keyed dictionary: each Set method formats its value into
 * a string, and each Get method reads that string back, returning the caller's default when the
 * key is missing or the text does not parse. Vectors and colors are written in a bracketed,
 * comma-separated, invariant-culture form such as [1.5,-2]. SetDefaults bulk-loads entries decoded
 * by RegistryDefaults, and its mode decides what happens to keys that already exist. Init_ must
 * run before any vector conversion, and the map exists only after the public constructor is called
 * with false.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/*
 * Registry used by the persistence mechanism to keep user's data structured under key fields.
 * For simplicity, every record is transformed into a string upon insertion, and only transformed back to the appropriate data type
 * when the set setter/getter is used. E.g. PutInt(@key, value) converts the 'value' int variable into a string,and stores the
 * @key/str(value) record; when str(value) is read back it is converted into an int if the Get___ functions are used
 */
[DoNotSerializePublic()]
[Serializable]
public class Registry: IDeserializationCallback
{
	/// <summary>
	/// Holds every stored value as text. Set replaces an entry and Get looks one up, so this map is
	/// the only record of stored data.
	/// </summary>
	[SerializeThis]
	private Dictionary<String, String> registryMap;							// <@key, str(value) > map
	
	/// <summary>
	/// A single buffer reused by every VectorToStr overload. Each call clears it first, and
	/// ToString copies the text out, so earlier results are not changed by later calls.
	/// </summary>
	StringBuilder stringBuilder;
	
	/// <summary>
	/// NoDuplicates throws on an existing key, IgnoreDuplicates keeps the existing value, and
	/// OverwriteDuplicates, or any other value, replaces it.
	/// </summary>
	public enum DefaultsMode	: int
	{
		NoDuplicates		= 0,
		IgnoreDuplicates	= 1,
		OverwriteDuplicates	= 2
	};
	
	#region Constructors
	
	/// <summary>
	/// Runs only Init_ and never assigns registryMap.
	/// </summary>
	Registry()				// To enforce usage of the other Constructor (which is assumed to be the one used by Binary Deserializer eventually ...)
	{
		Init_();
	}
	
	/// <summary>
	/// Passing false creates an empty map. Passing true leaves registryMap unassigned.
	/// </summary>
	public Registry(bool onDeserialization)		// Called on Deserialization
	{
		Init_();
		// If called on Deserialization - Keys data won't be available yet since they are only deserialized when OnDeserialization takes place
		// So no need to initialize the Registry hashes
		if(!onDeserialization)
			registryMap = new Dictionary<string, string>();
	}
	
	#endregion
	
	public void OnDeserialization(System.Object sender)
	{
		return;
	}
	
	#region Utilities
	// Sets dfeault values from a Group of defaults
	public void SetDefaults(DefaultsList list, DefaultsMode mode)
	{
		// Groups are applied in list order. With OverwriteDuplicates the later group wins, and
		// with NoDuplicates a key shared by two groups throws while the second group is being
		// applied.
		foreach(RegistryDefaults defaults in list.defaultsList) 
			SetDefaults(defaults, mode);
	}
	
	// Sets defaults values from a defaults representation
	public void SetDefaults(RegistryDefaults defaults, DefaultsMode mode)
	{
		foreach(string record in defaults.entryList)
		{
			// Splits the record on '#' into a type, a key and a value text.
			RegistryDefaults.EntryFields record_fields = defaults.GetEntryFields(record);
			
			// Handle different duplicates modes
			switch(mode)
			{
				case DefaultsMode.NoDuplicates:
					// The throw stops the loop, but records applied before the duplicate stay in
					// the map.
					if (HasKey(record_fields.key))
						throw new Exception( string.Format("Duplicated key: {0}", record_fields.key) );
					break;

				// Move to next record
				case DefaultsMode.IgnoreDuplicates:
					if (HasKey(record_fields.key))
						continue;
					break;

				// OverwriteDuplicates ends up here, and the typed setter below then replaces the
				// existing entry through Set.
				default:
					break;
			}
			
			// STRING values are stored as given. Every other type is decoded and then re-encoded
			// by its setter, and a malformed value makes the decoder throw, which ends the whole
			// load.
			switch(record_fields.valueType)
			{
				case RegistryDefaults.EntryType.BOOL:
					bool b = defaults.DecodeBool( record_fields.valueStr );
					SetBool( record_fields.key, b );
					break;
				
				// A color is stored in the same four-number form as a Vector4, so GetVector4 and
				// GetColor can read each other's keys.
				case RegistryDefaults.EntryType.COLOR:
					Color c = defaults.DecodeColor( record_fields.valueStr );
					SetColor( record_fields.key, c );
					break;
				
				case RegistryDefaults.EntryType.FLOAT:
					float f = defaults.DecodeFloat( record_fields.valueStr );
					SetFloat( record_fields.key, f );
					break;
				
				case RegistryDefaults.EntryType.INTEGER:
					int i = defaults.DecodeInt( record_fields.valueStr );
					SetInt( record_fields.key, i );
					break;
				
				case RegistryDefaults.EntryType.STRING:
					SetString( record_fields.key, record_fields.valueStr );
					break;
				
				case RegistryDefaults.EntryType.VECTOR2:
					Vector2 v2 = defaults.DecodeVector2( record_fields.valueStr );
					SetVector2( record_fields.key, v2 );
					break;
				
				case RegistryDefaults.EntryType.VECTOR3:
					Vector3 v3 = defaults.DecodeVector3( record_fields.valueStr );
					SetVector3( record_fields.key, v3 );
					break;
				
				case RegistryDefaults.EntryType.VECTOR4:
					Vector4 v4 = defaults.DecodeVector4( record_fields.valueStr );
					SetVector4( record_fields.key, v4 );
					break;
				
				// Entries with types not listed above are skipped with a warning instead of
				// stopping the load.
				default:
					Log.LogWarning("Discarding key {0}. Unknown value type: {1}",record_fields.key, record_fields.valueType);
					break;
			}
		}
	}
	#endregion
	
	#region Bool Ops
	public void SetBool(string key, bool value)
	{
		// Writes "True" or "False", which bool.TryParse in GetBool accepts.
		String valueStr = value.ToString();
		Set(key,valueStr);
	}
	
	public bool GetBool(string key, bool defaultValue = false)
	{
		// The default is turned into text so that Get can return it for a missing key. That text
		// then parses back to defaultValue.
		String defaultStr = defaultValue.ToString();
		String str = Get(key,defaultStr);
		bool value;
		if(! bool.TryParse(str, out value))
			value = defaultValue;
		return value;
	}
	#endregion
	
	#region Int Ops
	public void SetInt(string key, int value)
	{
		String valueStr = value.ToString();
		Set(key,valueStr);
	}
	
	public Int32 GetInt(string key, Int32 defaultValue = 0)
	{
		String defaultStr = defaultValue.ToString();
		String str = Get(key,defaultStr);
		Int32 value;
		// Text that is not an integer, for example "2.5" written by SetFloat under the same key,
		// fails to parse and returns defaultValue.
		if(! Int32.TryParse(str, out value))
			value = defaultValue;
		return value;
	}
	#endregion

	#region ULong Ops
	public void SetULong(string key, ulong value)
	{
		String valueStr = value.ToString();
		Set(key,valueStr);
	}
	
	public ulong GetULong(string key, ulong defaultValue = 0)
	{
		String defaultStr = defaultValue.ToString();
		String str = Get(key,defaultStr);
		ulong value;
		if(! ulong.TryParse(str, out value))
			value = defaultValue;
		return value;
	}
	#endregion

	#region Float Ops
	public void SetFloat(string key, float value)
	{
		// Both this method and GetFloat use the current culture, while vector and color text
		// always uses the invariant culture.
		String valueStr = value.ToString();
		Set(key,valueStr);
	}
	
	public float GetFloat(string key, float defaultValue = 0)
	{
		String defaultStr = defaultValue.ToString();
		String str = Get(key,defaultStr);
		float value;
		if(! float.TryParse(str, out value))
			value = defaultValue;
		return value;
	}
	#endregion
	
	#region String Ops
	public void SetString(String key, String value)
	{
		// A null value is stored as an empty string, so GetString later returns "" for this key
		// instead of its default.
		value = (value != null) ? value : String.Empty;
		Set(key,value);
	}
	
	public String GetString(String key, String defaultValue = "")
	{
		// Nothing is parsed here, so whatever text is stored comes back as it is, including vector
		// text or numbers.
		String str = Get(key, defaultValue);
		return str;
	}
	#endregion
	
	#region Vector Ops
	public void SetVector2(String key, Vector2 value)
	{
		String valueStr = VectorToStr(value);
		Set(key, valueStr);
	}
	
	public Vector2 GetVector2(String key, Vector2 defaultValue = new Vector2())
	{
		String defaultStr = VectorToStr(defaultValue);
		String valStr = Get(key,defaultStr);
		Vector2 value;
		if(! TryParseVector(valStr, out value))
			value = defaultValue;
		return value;
	}
	
	public void SetVector3(String key, Vector3 value)
	{
		String valueStr = VectorToStr(value);
		Set(key, valueStr);
	}
	
	public Vector3 GetVector3(String key, Vector3 defaultValue = new Vector3())
	{
		String defaultStr = VectorToStr(defaultValue);
		String valStr = Get(key,defaultStr);
		Vector3 value;
		if(! TryParseVector(valStr, out value))
			value = defaultValue;
		return value;
	}
	
	public void SetVector4(String key, Vector4 value)
	{
		String valueStr = VectorToStr(value);
		Set(key, valueStr);
	}
	
	public Vector4 GetVector4(String key, Vector4 defaultValue = new Vector4())
	{
		String defaultStr = VectorToStr(defaultValue);
		String valStr = Get(key,defaultStr);
		Vector4 value;
		if(! TryParseVector(valStr, out value))
			value = defaultValue;
		return value;
	}
	#endregion
	
	#region Color Ops
	public void SetColor(String key, Color value)
	{
		// The cast maps r, g, b and a to x, y, z and w. For example, Color(1,0,0,1) is stored as
		// "[1,0,0,1]".
		String valueStr = VectorToStr((Vector4)value);
		Set(key, valueStr);
	}
	
	public Color GetColor(String key, Color defaultValue = new Color())
	{
		String defaultStr = VectorToStr((Vector4)defaultValue);
		String valStr = Get(key,defaultStr);
		Vector4 value;
		// Color and Vector4 convert implicitly in both directions, so the default can be assigned
		// here and the parsed vector can be returned as a Color.
		if(! TryParseVector(valStr, out value))
			value = defaultValue;
		return value;
	}
	#endregion

	#region Boolean Query Methods
	public bool HasKey( String key )
	{
		return registryMap.ContainsKey(key);
	}
	#endregion

	#region Deletion methods
	public void DeleteKey(String key)
	{
		// Removing a key that is not present does nothing.
		registryMap.Remove(key);
	}
	
	public void DeleteMatching( Regex regex )
	{
		// The keys are copied out first because removing entries while enumerating the
		// dictionary's Keys would throw.
		String[] keys = new String[registryMap.Count];
		registryMap.Keys.CopyTo(keys,0);
		
		foreach(String key in keys)
		{
			if( regex.IsMatch(key) )
				registryMap.Remove(key);
		}
	}
	#endregion
	
	#region Helpers
	
	/// <summary>
	/// Removing first lets an existing key be replaced, because Add alone throws on a key already
	/// present.
	/// </summary>
	void Set(String key, String value)
	{
		// Deal properly with modifying of values ...
		registryMap.Remove(key);
		registryMap.Add(key, value);
	}
	
	String Get(String key, String defaultValue)
	{
		String value;
		bool status = registryMap.TryGetValue(key, out value);
		if(! status)
			value = defaultValue;
		return value;
	}
	
	String VectorToStr(Vector2 value)
	{
		// Clears what the previous conversion left in the shared buffer.
		stringBuilder.Remove(0,stringBuilder.Length);
		stringBuilder.AppendFormat("[{0},{1}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture));
		return stringBuilder.ToString();
	}
	
	String VectorToStr(Vector3 value)
	{
		stringBuilder.Remove(0,stringBuilder.Length);
		stringBuilder.AppendFormat("[{0},{1},{2}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture),value[2].ToString(CultureInfo.InvariantCulture));
		return stringBuilder.ToString();
	}
	
	String VectorToStr(Vector4 value)
	{
		stringBuilder.Remove(0,stringBuilder.Length);
		stringBuilder.AppendFormat("[{0},{1},{2},{3}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture),value[2].ToString(CultureInfo.InvariantCulture),value[3].ToString(CultureInfo.InvariantCulture));
		return stringBuilder.ToString();
	}
	
	bool TryParseVector(String valueStr, out Vector2 value)
	{
		bool ok = false;
		value = new Vector2();

		if(valueStr != null &&
			valueStr.StartsWith("[") &&
			valueStr.EndsWith("]")
		){
			// Removes the brackets and splits on commas, so "[1.5,-2]" becomes "1.5" and "-2". A
			// different count, such as Vector3 text, leaves ok false and the caller returns its
			// default.
			String[] vectorCoords = valueStr.Substring(1,valueStr.Length - 2).Split(',');
			
			if(vectorCoords.Length == 2)
			{
				float coord;
				for(int i = 0; i < 2; i++)
				{
					// ok is set true before each coordinate and reset on any failure, so it ends
					// true only when every coordinate parses. A partly filled value is then
					// replaced by the caller's default.
					ok = true;
					if(float.TryParse(vectorCoords[i],NumberStyles.Float,CultureInfo.InvariantCulture,out coord))
					{
						value[i] = coord;
					}
					else
					{
						ok = false;
						break;
					}
				}
			}
		}
		return ok;
	}
	
	bool TryParseVector(String valueStr, out Vector3 value)
	{
		bool ok = false;
		value = new Vector3();
		
		if(valueStr != null &&
			valueStr.StartsWith("[") &&
			valueStr.EndsWith("]")
		){
			String[] vectorCoords = valueStr.Substring(1,valueStr.Length - 2).Split(',');
			
			if(vectorCoords.Length == 3)
			{
				float coord;
				for(int i = 0; i < 3; i++)
				{
					ok = true;
					if(float.TryParse(vectorCoords[i],NumberStyles.Float,CultureInfo.InvariantCulture,out coord))
					{
						value[i] = coord;
					}
					else
					{
						ok = false;
						break;
					}
				}
			}
		}
		return ok;
	}
	
	bool TryParseVector(String valueStr, out Vector4 value)
	{
		bool ok = false;
		value = new Vector4();
		
		if(valueStr != null &&
			valueStr.StartsWith("[") &&
			valueStr.EndsWith("]")
		){
			String[] vectorCoords = valueStr.Substring(1,valueStr.Length - 2).Split(',');
			
			if(vectorCoords.Length == 4)
			{
				float coord;
				for(int i = 0; i < 4; i++)
				{
					ok = true;
					if(float.TryParse(vectorCoords[i],NumberStyles.Float,CultureInfo.InvariantCulture,out coord))
					{
						value[i] = coord;
					}
					else
					{
						ok = false;
						break;
					}
				}
			}
		}
		return ok;
	}
	#endregion

	/// <summary>
	/// Creates the buffer that every VectorToStr call uses, so both constructors call this first.
	/// </summary>
	void Init_()
	{
		stringBuilder = new StringBuilder();
	}
}
