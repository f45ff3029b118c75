/// <summary>
/// Possible document states.
/// @see JCloudDocumentAPI#StateOfOpenDocumentAtPath
/// @see JCloudDocumentAPI#ManualNotificationOfStateChange
/// </summary>
public enum JCloudDocumentState
{
	JCloudDocumentStateClosed,			///<This state means that either the document is closed (state can only be queried for the created document object and doesn't mean anything for the opened one) or that the file doesn't exist (either due to an error or iCloud availability changes).
	JCloudDocumentStateOpening,			///<The document is being opened.
	JCloudDocumentStateNormal,			///<Normal open document state. Editing is permitted.
	JCloudDocumentStateInConflict,		///<The document is in conflict.
	JCloudDocumentStateEditingDisabled	///<Editing is disabled. This is a temporary situation, State will switch back.
}
