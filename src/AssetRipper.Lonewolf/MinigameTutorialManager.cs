/*
 * Shows a minigame's tutorial popup once per game state, when a minigame asks for it. The manager
 * is a scene singleton: Awake registers it and OnDestroy clears it. ShowTutorialPopup returns
 * false and shows nothing in four cases: the debug skip setting is on in a debug build, the game
 * came from the cheats page, there is no current game, or the game state says this tutorial can't
 * be shown. Otherwise it marks the tutorial as shown, builds the hints popup under popupRoot and
 * opens it on the one hint named tutorialName.
 */
using System;
using UnityEngine;

/// <summary>
/// Shows the tutorial of a minigame the first time it is played.
/// </summary>
public class MinigameTutorialManager : MonoBehaviour {

	public HintsPopupController.HintsSection hintsSection = HintsPopupController.HintsSection.Lockpicking;
	public string tutorialName = "Lockpicking";		// hint category of the tutorial pages

	public GameObject tutorialPopupPrefab;
	public GameObject popupRoot;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; null while no manager is alive.
	/// </summary>
	private static MinigameTutorialManager instance = null;

	public static MinigameTutorialManager Instance {
		get { return instance; }
	}

	void Awake() {
		// A second manager throws here, so Instance keeps pointing at the first one.
		if (instance != null) {
			throw new Exception(string.Format(
				"An object of type {0} already exists: {1}",
				GetType().ToString(), instance.name));
		}

		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}

	/// <summary>
	/// Shows the tutorial popup if the player has not seen it yet.
	/// </summary>
	/// <returns><c>true</c> if the popup is shown; onClosed is then called when it is closed.</returns>
	public bool ShowTutorialPopup(Action onClosed) {
		LWApplication app = LWApplication.GetInstance();

		if (Debug.isDebugBuild && app.Settings.GetBool("Common/Debug/SkipTutorial", false))
			return false;

		if (app.FromCheatsPage)
			return false;

		GameState game = app.CurrentGame;
		if (game == null || !CanShowTutorial(game))
			return false;

		// The tutorial is recorded as shown before the popup exists, so it counts as seen even if
		// the popup is never closed.
		game.SetTutorialShown(tutorialName);

		GameObject popupInstance = UnityEngine.Object.Instantiate(tutorialPopupPrefab) as GameObject;
		Radical.SetParent(popupInstance, popupRoot);
		// Resets the local transform so the popup sits at popupRoot's origin, unrotated and at
		// unit scale, whatever the prefab held.
		popupInstance.transform.localPosition = Vector3.zero;
		popupInstance.transform.localRotation = Quaternion.identity;
		popupInstance.transform.localScale = Vector3.one;

		HintsPopupController controller = popupInstance.GetComponent<HintsPopupController>();
		controller.SetHintsSection(hintsSection);
		controller.SetSpecificHint(tutorialName);
		controller.Show(new TutorialPopupDelegate(), onClosed);

		return true;
	}

	bool CanShowTutorial(GameState game) {
		// Only these two sections are handled; any other hintsSection set on the component throws
		// here when a popup is requested.
		switch (hintsSection) {
		case HintsPopupController.HintsSection.Lockpicking:
			return game.CanShowTutorialLockpicking(tutorialName);
		case HintsPopupController.HintsSection.ShantiCube:
			return game.CanShowTutorialShantiCube(tutorialName);
		default:
			throw new Exception(string.Format("Unknown minigame tutorial section: {0}", hintsSection));
		}
	}

	/// <summary>
	/// A delegate that reacts to nothing; returning true from ButtonPressed lets every button go
	/// through, and onClosed is the only caller hook.
	/// </summary>
	private class TutorialPopupDelegate : IPopupControllerDelegate {
		public void PopupControllerWillAppear(PopupController controller) {}
		public void PopupControllerDidAppear(PopupController controller) {}
		public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button) { return true; }
		public void PopupControllerWillDisappear(PopupController controller) {}
		public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo) {}
	}
}
