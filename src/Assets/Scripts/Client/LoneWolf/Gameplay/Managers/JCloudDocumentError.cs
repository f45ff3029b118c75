/// <summary>
/// Possible document operation errors.
/// @see JCloudDocumentAPI#ClosingDocumentWithDelegate 
/// @see JCloudDocumentAPI#OpeningDocumentWithDelegate
/// @see JCloudDocumentAPI#CreatingDocumentWithDelegate
/// @see JCloudDocumentAPI#DeletingDocumentWithDelegate
/// @see JCloudDocumentAPI#VersionsOfDocumentWithDelegate
/// @see JCloudDocumentAPI#DeletingVersionOfDocumentWithDelegate
/// @see JCloudDocumentAPI#DeletingVersionsOfDocumentOlderThanContentsOfFileAtPathWithDelegate
/// </summary>
public enum JCloudDocumentError
{
	PluginError,				///< Internal error in C# plugin code.
	InvalidArguments,			///< Invalid arguments.
	DocumentNotFound,			///< Document was not found at the given path.
	OverwriteError,				///< An error occurred while attempting to overwrite existing file.
	NativeError,				///< An error occured in native code. Plese report to developers.
	CloudUnavailable,			///< iCloud is not available.
	InvalidVersionIdentifier,	///< Requested version was not found.
	InvalidVersionsHash,		///< The required version of the file was not available. Call versionsOfDocument() and check the version byte string.
	DownloadTimeout,			///< The file could not be downloaded from iCloud in time.
	InvalidPlatform				///< Platform-specific implementation was not found.
}
