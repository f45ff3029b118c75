using System;

/// <summary>
/// Describes external changes to the key-value data store.
/// @see JCloudDataAPI.OnKeyValueStoreExternalChange
/// </summary>
public struct JCloudDataExternalChange
{
	/// <summary>
	/// Determines the event reason.
	/// </summary>
	public JCloudDataChangeReason Reason;

	/// <summary>
	/// Array of all keys that experinced changes.
	/// </summary>
	public JCloudKeyValueChange[] ChangedKeyValues;

}
