using System;

/// <summary>
/// Describes value change for key.
/// @see JCloudDataAPI#OnKeyValueStoreExternalChange
/// </summary>
public struct JCloudKeyValueChange
{
	/// <summary>
	/// Changed key.
	/// </summary>
	public string Key;
	/// <summary>
	/// Type of old value at this.key.
	/// </summary>
	public JCloudDataValueType OldValueType;
	/// <summary>
	/// Old value at this.key.
	/// </summary>
	public object OldValue;
	/// <summary>
	/// Type of new value at this.key.
	/// </summary>
	public JCloudDataValueType NewValueType;
	/// <summary>
	/// New value at this.key.
	/// </summary>
	public object NewValue;
}
