using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

[Serializable]
public class RegistryDefaults : ScriptableObject
{
	/// <summary>
	/// Each item has the form TYPE#key#value, e.g. "VECTOR2#spawn#[1,2]".
	/// </summary>
	public List<String> entryList;
	
	/// <summary>
	/// Members are written by name and read back with Enum.Parse. Renaming one breaks existing
	/// entries, while reordering does not.
	/// </summary>
	public enum EntryType					// Enumerates the different types of Registry entries
	{
		INTEGER,
		FLOAT,
		STRING,
		VECTOR2,
		VECTOR3,
		VECTOR4,
		COLOR,
		BOOL
	}
	
	/*
	 * Entries are stored as a <type>#<key>#<value> where type, key and value are all represented as strings. This wrapper
	 * contains the parsed components for simpler processing
	 */
	public struct EntryFields
	{
		public EntryType valueType;
		public String key;
		public String valueStr;
	}
	
	private StringBuilder _stringBuilder;
	
	/// <summary>
	/// Created on first use, so encoding works however the instance was created or loaded.
	/// </summary>
	private StringBuilder StringBuilder
	{
		get
		{
			if(_stringBuilder == null)
				_stringBuilder = new StringBuilder();
			return _stringBuilder;
		}
	}
	
	#region Encode methods
	
	/*
	 * Encodes a <bool> value into a defaults entry
	 */
	public String EncodeBool(String key, bool value)
	{
		// "True"/"False" is what bool.Parse in DecodeBool accepts.
		String fields = string.Format("{0}#{1}#{2}",EntryType.BOOL,key,value.ToString());
		return fields;
	}
	
	/*
	 * Encodes an <int> value into a defaults entry
	 */
	public String EncodeInt(String key, int value)
	{
		String fields = string.Format("{0}#{1}#{2}",EntryType.INTEGER,key,value.ToString());
		return fields;
	}
	
	/*
	 * Encodes a <float> value into a defaults entry
	 */
	public String EncodeFloat(String key, float value)
	{
		// Uses the current culture, matching float.Parse in DecodeFloat.
		String fields = string.Format("{0}#{1}#{2}",EntryType.FLOAT,key,value.ToString());
		return fields;
	}
	
	/*
	 * Encodes a <string> value into a defaults entry
	 */
	public String EncodeString(String key, String value)
	{
		// Null becomes "". Only the first three '#' tokens are read back, so in "STRING#title#a#b"
		// the value is just "a".
		value = (value != null) ? value : String.Empty;
		
		String fields = string.Format("{0}#{1}#{2}",EntryType.STRING,key,value);
		return fields;
	}
	
	/*
	 * Encodes a <Vector2> value into a defaults entry
	 */
	public String EncodeVector2(String key, Vector2 value)
	{
		String fields = string.Format("{0}#{1}#{2}", EntryType.VECTOR2 ,key, VectorToStr(value));
		return fields;
	}
	
	/*
	 * Encodes a <Vector3> value into a defaults entry
	 */
	public String EncodeVector3(String key, Vector3 value)
	{
		String fields = string.Format("{0}#{1}#{2}", EntryType.VECTOR3 ,key, VectorToStr(value));
		return fields;
	}
	
	/*
	 * Encodes a <Vector4> value into a defaults entry
	 */
	public String EncodeVector4(String key, Vector4 value)
	{
		String fields = string.Format("{0}#{1}#{2}", EntryType.VECTOR4 ,key, VectorToStr(value));
		return fields;
	}
	
	/*
	 * Encodes a <Color> value into a defaults entry
	 */
	public String EncodeColor(String key, Color value)
	{
		String fields = string.Format("{0}#{1}#{2}", EntryType.COLOR ,key, VectorToStr((Vector4)value));
		return fields;
	}
	#endregion
	
	#region Decode entries methods
	/*
	 * Takes a defaults entry and returns its fields decomposition in an EntryFields struct
	 * NOTE: if defaults entry conversion is wrong, expect the fields assigned in the struct to be inconsistent either: check appropriately!!
	 */
	public EntryFields GetEntryFields(String record)
	{
		// Fewer than three tokens throws IndexOutOfRangeException. A type name that is not an
		// EntryType member makes Enum.Parse throw ArgumentException, and the match is
		// case-sensitive.
		EntryFields record_fields = new EntryFields();
		String[] entry_tokens = record.Split('#');
		record_fields.valueType = (EntryType) Enum.Parse(typeof(EntryType),entry_tokens[0]);
		record_fields.key = entry_tokens[1];
		record_fields.valueStr = entry_tokens[2];
		return record_fields;
	}

	/*
	 * Obtains a bool value from a defaults entry
	 */
	public bool DecodeBool(String valueStr)
	{
		// Throws FormatException for anything other than true or false, ignoring case and
		// surrounding whitespace.
		return bool.Parse(valueStr);
	}
	
	/*
	 * Obtains an int value from a defaults entry
	 */
	public int DecodeInt(String valueStr)
	{
		return int.Parse(valueStr);
	}
	
	/*
	 * Obtains a float value from a defaults entry
	 */
	public float DecodeFloat(String valueStr)
	{
		return float.Parse(valueStr);
	}
	
	/*
	 * Obtains a Vector2 from a defaults entry
	 */
	public Vector2 DecodeVector2(String valueStr)
	{
		// Uses the same format rules as Registry.TryParseVector, but throws FormatException
		// instead of returning false.
		bool ok = false;
		Vector2 value = new Vector2();
		
		if(valueStr != null &&
			valueStr.StartsWith("[") &&
			valueStr.EndsWith("]")
		){
			String[] vectorCoords = valueStr.Substring(1,valueStr.Length - 2).Split(',');
			
			if(vectorCoords.Length == 2)
			{
				float coord;
				for(int i = 0; i < 2; i++)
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
		if(! ok)
			throw new FormatException( string.Format("\"{0}\" doesn't represent a valid Vector2", valueStr ));

		return value;
	}
	
	/*
	 * Obtains a Vector3 from a defaults entry
	 */
	public Vector3 DecodeVector3(String valueStr)
	{
		bool ok = false;
		Vector3 value = new Vector3();
		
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
		if(! ok)
			throw new FormatException( string.Format("\"{0}\" doesn't represent a valid Vector3", valueStr ));

		return value;
	}
	
	/*
	 * Obtains a Vector4 from a defaults entry
	 */
	public Vector4 DecodeVector4(String valueStr)
	{
		bool ok = false;
		Vector4 value = new Vector4();
		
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
		if(! ok)
			throw new FormatException( string.Format("\"{0}\" doesn't represent a valid Vector4", valueStr));

		return value;
	}
	
	/*
	 * Obtains a Color from a defaults entry
	 */
	public Color DecodeColor(String valueStr)
	{
		Vector4 vector = DecodeVector4(valueStr);
		// The Vector4 components x, y, z, w become r, g, b, a.
		return (Color) vector;
	}
	#endregion
	
	#region Utilities
	String VectorToStr(Vector2 value)
	{
		StringBuilder.Remove(0,StringBuilder.Length);
		StringBuilder.AppendFormat("[{0},{1}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture));
		return StringBuilder.ToString();
	}
	
	String VectorToStr(Vector3 value)
	{
		StringBuilder.Remove(0,StringBuilder.Length);
		StringBuilder.AppendFormat("[{0},{1},{2}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture),value[2].ToString(CultureInfo.InvariantCulture));
		return StringBuilder.ToString();
	}
	
	String VectorToStr(Vector4 value)
	{
		StringBuilder.Remove(0,StringBuilder.Length);
		StringBuilder.AppendFormat("[{0},{1},{2},{3}]",value[0].ToString(CultureInfo.InvariantCulture),value[1].ToString(CultureInfo.InvariantCulture),value[2].ToString(CultureInfo.InvariantCulture),value[3].ToString(CultureInfo.InvariantCulture));
		return StringBuilder.ToString();
	}
	#endregion
	
	#region Default values
	/// <summary>
	/// Returns only the value part of an entry, not TYPE#key#value. Returns null for an unhandled
	/// type.
	/// </summary>
	public String EncodeDefaultValue(EntryType type)
	{
		String entryValueStr = null;
		switch(type)
		{
			case EntryType.BOOL:
				entryValueStr = false.ToString();
				break;
			
			case EntryType.INTEGER:
				entryValueStr = 0.ToString();
				break;
			
			case EntryType.FLOAT:
				entryValueStr = 0f.ToString();
				break;
			
			case EntryType.STRING:
				// The literal text "default" is returned, not an empty string.
				entryValueStr = "default";
				break;
			
			case EntryType.VECTOR2:
				entryValueStr = VectorToStr(new Vector2());
				break;
			
			case EntryType.VECTOR3:
				entryValueStr = VectorToStr(new Vector3());
				break;
			
			case EntryType.VECTOR4:
			// COLOR shares the Vector4 text "[0,0,0,0]", which DecodeColor reads back as a fully
			// transparent black.
			case EntryType.COLOR:
				entryValueStr = VectorToStr(new Vector4());
				break;
				
			default:
				break;
		}
		return entryValueStr;
	}
	#endregion
}
