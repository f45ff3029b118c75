using System;

/// <summary>
/// Metadata describing available file version.
/// @see JCloudDocumentAPI#VersionsOfDocument
/// </summary>
public struct JCloudDocumentVersionMetadata
{
	public	byte[]			uniqueIdentifier;	///< Unique identifier of the version.
	public	System.DateTime	modificationDate;	///< Date of modification of this version.
	public	bool			isCurrent;			///< Informs whether this is the current version (conflicts may result in more than one current version).
}
