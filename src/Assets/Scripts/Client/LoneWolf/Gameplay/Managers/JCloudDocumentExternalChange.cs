/// <summary>
/// External change to open document. When a file that is open at some path is externally changed it is closed. Also when a document is deleted from an external device it is closed. @see JCloudDocumentAPI#DocumentOpenAtPath
/// @see OnJCloudDocumentOpenAtPathExternalChange.
/// </summary>
public struct JCloudDocumentExternalChange
{
	public string			path;	///< Path to file on which change occurred.
	public JCloudDocumentChangeType change; ///< Information about what happened to the file.
}
