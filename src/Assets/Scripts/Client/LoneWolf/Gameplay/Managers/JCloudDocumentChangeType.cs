/// Values for the change field in @see JCloudDocumentExternalChange.
public enum JCloudDocumentChangeType
{
	Added,		///< The file was created.
	Changed,	///< The file contents were changed.
	Removed,	///< The file was removed.
}
