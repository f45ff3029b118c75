using System;
using UnityEngine;

/// <summary>
/// Asks the player whether to give up the lock.
/// The game is paused while the popup is shown, and goes on when it is closed.
/// </summary>
public class LockpickingGiveupPopup : MonoBehaviour {

	public GameObject yesButton;
	public GameObject noButton;

	private Action onYes;
	private Action onNo;

	private AndroidBackManager.Token backHandler;

	void Awake() {
		UIEventListener.Get(yesButton).onClick = OnYesClicked;
		UIEventListener.Get(noButton).onClick = OnNoClicked;
	}

	public void Show(Action onYesDelegate, Action onNoDelegate) {
		onYes = onYesDelegate;
		onNo = onNoDelegate;

		gameObject.SetActive(true);
		AudioManager.instance.PlaySound("sfx_popup_in");

		backHandler = AndroidBackManager.PushHandler(() => { OnNoClicked(null); }, 50);
	}

	void OnYesClicked(GameObject sender) {
		Close("sfx_paper_select", onYes);
	}

	void OnNoClicked(GameObject sender) {
		Close("sfx_paper_cancel", onNo);
	}

	void Close(string sound, Action action) {
		AudioManager.instance.PlaySound(sound);
		backHandler.Pop();
		gameObject.SetActive(false);
		Time.timeScale = 1f;

		if (action != null) {
			action();
		}
	}
}
