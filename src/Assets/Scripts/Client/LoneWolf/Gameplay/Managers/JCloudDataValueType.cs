/// <summary>
/// Supported key-value data store value types.
/// @see JCloudDataAPI#SetValue
/// </summary>
public enum JCloudDataValueType
{
	/// <summary>
	/// Null value. Used to delete keys set to this value.
	/// </summary>
	JCloudDataNull,
	/// <summary>
	/// Signed 64-bit integer value.
	/// </summary>
	JCloudDataInt,
	/// <summary>
	/// Signed 32-bit float value.
	/// </summary>
	JCloudDataFloat,
	/// <summary>
	/// UTF-8 string value.
	/// </summary>
	JCloudDataString

}
