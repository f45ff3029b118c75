/*
 * NotifyEvent sends "<name>_<event>" (e.g. "Start_Clicked") to the input handler, needing no
 * receiver, or logs a warning when no handler is set.
 */
using UnityEngine;

public class MenuInputElement : MenuElement {
	public GameObject inputHandler;

	protected void NotifyEvent(string eventName) {
		if (inputHandler != null) {
			inputHandler.SendMessage(string.Format("{0}_{1}", name, eventName), SendMessageOptions.DontRequireReceiver);
		} else {
			Log.LogWarning("{0} has no input handler set!", name);
		}
	}
}
