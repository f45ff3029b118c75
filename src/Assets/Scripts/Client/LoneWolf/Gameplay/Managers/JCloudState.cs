/// <summary>
/// Possible reasons of JCloudDataExternalChange events.
/// @see JCloudDataExternalChange#Reason
/// </summary>
public enum JCloudDataChangeReason
{
	/// <summary>
	/// Value(s) were changed by another device on the iCloud account.
	/// </summary>
	JCloudDataServerChange,

	/// <summary>
	/// Initial values received from the iCloud server.
	/// </summary>
	JCloudDataInitialSyncChange,

	/// <summary>
	/// You've been exceeding the data quota (see also JCloudDataAPI.HasQuotaSpaceLeft) and since you're not trying to write additional data anymore your data modifications are accepted again.
	/// </summary>
	JCloudDataQuotaViolationChange,

	/// <summary>
	/// Another device on the iCloud account has been changed, for example logged in a different account.
	/// </summary>
	JCloudDataAccountChange
}
