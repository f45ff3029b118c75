using System;

/// <summary>
/// Versions of file, with hash sum.
/// @see JCloudDocumentAPI#VersionsOfDocument
/// </summary>
public struct JCloudDocumentVersions
{
	public string versionsHash;	///< Hash sum describing whether any of the versions changed.
	public JCloudDocumentVersionMetadata[] versionsMetadata;	///< Array of available versions metadata.
}
