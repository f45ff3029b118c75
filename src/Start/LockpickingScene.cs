/*
 * Builds the lockpicking scene from code, along with the give-up, pause and hints popup prefabs.
 * Build creates a managers object, the main camera, an inactive Lockpicking root and a GUI. The
 * root's controller, object cache and input share the lock parts, and the GUI's buttons send
 * messages back to that root. The root is switched on only at the end. Difficulty, Handle, Marker
 * and Anchor serve that scene, while Message, GiveUpPopup and PausePopup are public and take their
 * names and texts as parameters. The scene loads the give-up and hints prefabs built below by the
 * same Resources paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static Builder;

/*
 * The lockpicking minigame: its scene ("LockpickingInterior", named by the trial descriptors), with the lock,
 * the knife and the picklock seen by the main camera and the GUI (picklocks left, pause, give up), and its
 * popups (Resources "Minigame/Prefabs/...").
 */
public static class LockpickingScene
{
	[SceneBuilder("LockpickingInterior")]
	static void Build()
	{
		GameObject managers = new GameObject("Managers");
		managers.AddComponent<AudioManager>().soundBankDesc = new[] { Resources.Load<SoundBankDesc>("Sound/BookSounds"), Resources.Load<SoundBankDesc>("Sound/LockpickingSounds") };

		GameObject camera = new GameObject("MainCamera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.transform.position = new Vector3(0f, 0f, -10f);
		camera.AddComponent<HatchFilter>().hatchMaterial = new Material((Shader)null);
		camera.AddComponent<MinigameCameraController>();

		GameObject root = new GameObject("Lockpicking");
		// Unity does not wake components added to an inactive object until it is activated. The
		// controller, cache and input therefore wait for the SetActive(true) at the end of this
		// method, by which time every reference below has been set.
		root.SetActive(false);
		LockpickingController controller = root.AddComponent<LockpickingController>();
		// There are three difficulty levels, each narrower and costlier than the one before. The
		// green bounds go 25–30, 15–20, 8–12 and the yellow 15–20, 10–15, 5–10. Damage per second
		// rises 10, 20, 30 in the yellow and 40, 60, 90 in the red.
		controller.difficultyLevelsDescription = new List<LockpickingDifficultyDescriptor>
		{
			Difficulty(25f, 30f, 15f, 20f, 10f, 40f),
			Difficulty(15f, 20f, 10f, 15f, 20f, 60f),
			Difficulty(8f, 12f, 5f, 10f, 30f, 90f)
		};
		LockpickingGameobjectCache cache = root.AddComponent<LockpickingGameobjectCache>();
		root.AddComponent<LockpickingInput>();

		// The knife turns the keyhole; the picklock, in the keyhole, turns around it. Each is held by its handle.
		cache.keyhole = Node(root, "Lock/Keyhole");
		cache.keyholePivot = Node(cache.keyhole, "Pivot");
		cache.lockPickInsertPoint = Node(cache.keyhole, "InsertPoint");
		cache.knife = Handle(cache.keyhole, "Knife", new Vector3(1f, 0f, 0f), new Vector3(1.4f, 0.6f, 0.6f));
		cache.startKnifeMarker = Marker(cache.keyhole, "KnifeStartMarker", new Vector3(0f, -8f, 0f), 0f);
		cache.resetKnifeMarker = Marker(cache.keyhole, "KnifeResetMarker", Vector3.zero, 0f);
		cache.slideOutKnifeMarker = Marker(cache.keyhole, "KnifeSlideOutMarker", new Vector3(0f, -1f, 0f), 0f);
		// The knife begins at the start marker, 8 units below the keyhole. The reset marker is the
		// keyhole's own origin, and the slide-out marker is 1 unit below it.
		cache.knife.transform.localPosition = cache.startKnifeMarker.transform.localPosition;

		GameObject lockRoot = Node(root, "Lock");
		cache.lockpick = Handle(lockRoot, "Lockpick", new Vector3(0f, -3f, 0f), new Vector3(0.6f, 2f, 0.6f));
		cache.lockpickShakePivot = Node(cache.lockpick, "ShakePivot");
		cache.lockpickIntact = Node(cache.lockpickShakePivot, "Intact");
		// Only the intact lockpick shows at first. The broken one, with its head and tail, waits
		// inactive under the same shake pivot.
		cache.lockpickBroken = Inactive(Node(cache.lockpickShakePivot, "Broken"));
		cache.lockpickBrokenHead = Node(cache.lockpickBroken, "Head");
		cache.lockpickBrokenTail = Node(cache.lockpickBroken, "Tail");
		// Both lockpick markers read lockpickZoneStartingOffset from the controller as it stands
		// right after AddComponent, so they take that field's initial value as a z angle in
		// degrees. The start marker also sits 8 units right of the lock.
		cache.startLockpickMarker = Marker(lockRoot, "LockpickStartMarker", new Vector3(8f, 0f, 0f), controller.lockpickZoneStartingOffset);
		cache.resetLockpickMarker = Marker(lockRoot, "LockpickResetMarker", Vector3.zero, controller.lockpickZoneStartingOffset);
		cache.brokenLockpickFallMarker = Marker(lockRoot, "LockpickFallMarker", new Vector3(0f, -6f, 0f), 0f);
		// Turning the lockpick to the reset marker's rotation makes it begin at that same starting
		// offset.
		cache.lockpick.transform.localRotation = cache.resetLockpickMarker.transform.localRotation;

		GameObject gui = new GameObject("LockpickingGui");
		UiCamera(gui.transform, "Camera").orthographic = true;
		cache.guiLockpick = Node(Anchor(gui, "PicklocksAnchor"), "Picklocks");
		cache.lockpickNumberLabel = Node(cache.guiLockpick, "Counter");
		// The picklocks-left counter is given two digits.
		cache.lockpickNumberLabel.AddComponent<DigitalCounter>().digits = 2;
		// Both buttons send their message to the Lockpicking root, so a component on that object
		// has to handle OnGUIPausePressed and OnGUIGiveUpPressed.
		cache.guiPause = Message(Anchor(gui, "PauseAnchor"), "PauseButton", root, "OnGUIPausePressed", GUILocalization.Instance.Localize("LOCKPICKING_PAUSE", "Pause"));
		cache.guiExit = Message(Anchor(gui, "GiveUpAnchor"), "GiveUpButton", root, "OnGUIGiveUpPressed", GUILocalization.Instance.Localize("LOCKPICKING_GIVE_UP", "Give up"));
		cache.popUpRoot = Node(gui, "Popups");
		// This is the prefab GiveUp builds below at the same path. Popups go under the shared
		// Popups node, which the tutorial manager is also given.
		cache.popUpGiveUpPrefab = Resources.Load("Minigame/Prefabs/LockpickingGiveupPopup") as GameObject;

		MinigameTutorialManager tutorial = Add<MinigameTutorialManager>(gui, "Tutorial");
		tutorial.tutorialPopupPrefab = Resources.Load("Minigame/Prefabs/LockpickingHintsPopup") as GameObject;
		tutorial.popupRoot = cache.popUpRoot;
		root.SetActive(true);
	}

	/// <summary>
	/// Every level keeps a symmetric yellow zone and a green-zone sound hint probability of 1; only
	/// the zone bounds and damage rates differ between levels.
	/// </summary>
	static LockpickingDifficultyDescriptor Difficulty(float greenMin, float greenMax, float yellowMin, float yellowMax, float damageYellow, float damageRed)
	{
		return new LockpickingDifficultyDescriptor
		{
			greenZoneMin = greenMin, greenZoneMax = greenMax, yellowZoneMin = yellowMin, yellowZoneMax = yellowMax,
			simmetricYellowZone = true, greenZoneSoundHintProb = 1f, damagePerSecondYellow = damageYellow, damagePerSecondRed = damageRed
		};
	}

	// A tool whose handle takes the touches: the knife's points right of the keyhole, the picklock's down from it when not turned.
	static GameObject Handle(GameObject parent, string name, Vector3 center, Vector3 size)
	{
		BoxCollider handle = Add<BoxCollider>(parent, name);
		handle.center = center;
		handle.size = size;
		Render(handle.gameObject);
		return handle.gameObject;
	}

	/// <summary>
	/// Places the marker in its parent's space and turns it by angle degrees about z, the axis the
	/// lockpick markers use for their offset.
	/// </summary>
	static GameObject Marker(GameObject parent, string name, Vector3 position, float angle)
	{
		GameObject marker = Node(parent, name);
		marker.transform.localPosition = position;
		marker.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
		return marker;
	}

	// The parent of a GUI element, with the on-screen and off-screen markers it slides between.
	static GameObject Anchor(GameObject gui, string name)
	{
		GameObject anchor = Node(gui, name);
		Node(anchor, "MarkerOnScreenPosition");
		// The off-screen marker lies 200 units below the on-screen one, which stays at the
		// anchor's origin.
		Node(anchor, "MarkerOffScreenPosition").transform.localPosition = new Vector3(0f, -200f, 0f);
		return anchor;
	}

	// A button that sends the message to the target when clicked.
	public static GameObject Message(GameObject parent, string name, GameObject target, string message, string text)
	{
		GameObject button = Button(parent.transform, name, text);
		UIButtonMessage sender = button.AddComponent<UIButtonMessage>();
		sender.target = target;
		sender.functionName = message;
		return button;
	}

	[PrefabBuilder("Minigame/Prefabs/LockpickingGiveupPopup")]
	static GameObject GiveUp()
	{
		return GiveUpPopup("LockpickingGiveupPopup", GUILocalization.Instance.Localize("LOCKPICKING_GIVE_UP_MSG", "Give up the lock?"));
	}

	// A popup asking whether to give up a minigame, with its yes and no buttons.
	public static GameObject GiveUpPopup(string name, string message)
	{
		GameObject popup = Inactive(new GameObject(name));
		// The message label takes the text as given, so callers pass it already localized, as
		// GiveUp does.
		Add<UILabel>(popup, "Message").text = message;
		LockpickingGiveupPopup giveUp = popup.AddComponent<LockpickingGiveupPopup>();
		giveUp.yesButton = Button(popup.transform, "YesButton", GUILocalization.Instance.Localize("POPUP_YES", "Yes"));
		giveUp.noButton = Button(popup.transform, "NoButton", GUILocalization.Instance.Localize("POPUP_NO", "No"));
		return popup;
	}

	[PrefabBuilder("Minigame/Prefabs/LockpickingPausePopup")]
	static GameObject Pause()
	{
		PausePopup pause = PausePopup("LockpickingPausePopup");
		// The hints button of this pause popup opens the same hints prefab the scene's tutorial
		// manager loads.
		pause.hintsPopupPrefab = Resources.Load("Minigame/Prefabs/LockpickingHintsPopup") as GameObject;
		return pause.gameObject;
	}

	// A pause popup with its title and its resume, hints and exit buttons.
	public static PausePopup PausePopup(string name)
	{
		GameObject popup = Inactive(new GameObject(name));
		Add<UILabel>(popup, "Title").text = GUILocalization.Instance.Localize("PAUSE_TITLE", "Pause");
		PausePopup pause = popup.AddComponent<PausePopup>();
		// Each button targets the popup itself, so its message reaches the PausePopup component on
		// that object.
		Message(popup, "ResumeButton", popup, "ResumeButton_Clicked", GUILocalization.Instance.Localize("PAUSE_RESUME", "Resume"));
		Message(popup, "HintsButton", popup, "HintsButton_Clicked", GUILocalization.Instance.Localize("PAUSE_HINTS", "Hints"));
		Message(popup, "ExitButton", popup, "ExitButton_Clicked", GUILocalization.Instance.Localize("PAUSE_EXIT", "Exit"));
		return pause;
	}

	[PrefabBuilder("Minigame/Prefabs/LockpickingHintsPopup")]
	static GameObject Hints()
	{
		HintsPopupController popup = PopupPrefabs.Popup<HintsPopupController>("LockpickingHintsPopup", false, false);
		GUILocalization strings = GUILocalization.Instance;
		popup.objTitleLabel.text = strings.Localize("HINTS_TITLE", "Hints");
		popup.objNextButton = Button(popup.objContentsRoot.transform, "NextButton", strings.Localize("HINTS_NEXT", "Next"));
		popup.objPrevButton = Button(popup.objContentsRoot.transform, "PrevButton", strings.Localize("HINTS_PREV", "Previous"));
		popup.objHintsCtrlsLabel = Add<UniTextBox>(popup.objContentsRoot, "HintsControls/Label");
		PopupPrefabs.Option(Node(popup.objContentsRoot, "ShowTutorialRoot"), "SkipButton", strings.Localize("HINTS_SKIP", "Do not show tutorials"));
		// One hint page is added here, under HintsRoot/Hints_Lockpicking/Page1, with the Next and
		// Previous buttons above to move between pages.
		Add<UniTextBox>(popup.objContentsRoot, "HintsRoot/Hints_Lockpicking/Page1/Text").text = strings.Localize("HINTS_LOCKPICKING_1",
			"Drag the picklock around the keyhole, then turn the knife. Where the knife turns all the way, the lock opens; where it stops, forcing it wears the picklock out.");
		return popup.gameObject;
	}
}
