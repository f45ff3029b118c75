using System;
using UnityEngine;
using static Builder;

/*
 * The Shianti cube minigame: its scene ("ShantiCubeTemple", named by the trial descriptors), with the cube, its blocks
 * and its lock seen by the main camera, and the GUI seen by its own camera on the GUI layer (the input area behind it
 * that takes the touches for the cube, the miniatures of the blocks, the riddle, the reset and give-up buttons).
 */
public static class ShantiCubeScene
{
	// The blocks of the cube, one on each face: name, place on the cube, turn that makes it face outwards, and whether its ward is set.
	static readonly (string name, Vector3 place, Vector3 turn, bool ward)[] Blocks =
	{
		("SunBlock", new Vector3(0f, 0f, -1.05f), Vector3.zero, true),
		("MoonBlock", new Vector3(0f, 0f, 1.05f), new Vector3(0f, 180f, 0f), false),
		("StarBlock", new Vector3(0f, 1.05f, 0f), new Vector3(90f, 0f, 0f), true),
		("EyeBlock", new Vector3(0f, -1.05f, 0f), new Vector3(-90f, 0f, 0f), false),
		("HandBlock", new Vector3(-1.05f, 0f, 0f), new Vector3(0f, 90f, 0f), true),
		("WaveBlock", new Vector3(1.05f, 0f, 0f), new Vector3(0f, -90f, 0f), false)
	};

	[SceneBuilder("ShantiCubeTemple")]
	static void Build()
	{
		int guiLayer = LayerMask.NameToLayer("GUI");
		new GameObject("Managers").AddComponent<AudioManager>().soundBankDesc = new[] { Resources.Load<SoundBankDesc>("Sound/BookSounds") };

		GameObject camera = new GameObject("MainCamera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().cullingMask = ~(1 << guiLayer);
		camera.transform.position = new Vector3(0f, 0f, -8f);

		GameObject cube = new GameObject("ShantiCube");
		cube.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 2f);
		Render(cube);
		cube.AddComponent<ShantiCube>();
		LockWardMatrix wardMatrix = cube.AddComponent<LockWardMatrix>();
		wardMatrix.wards = new bool[Blocks.Length];
		wardMatrix.blocks = new BlockButton[Blocks.Length];
		for (int i = 0; i < Blocks.Length; ++i)
		{
			BoxCollider block = Add<BoxCollider>(cube, Blocks[i].name);
			block.size = new Vector3(0.8f, 0.8f, 0.1f);
			block.transform.localPosition = Blocks[i].place;
			block.transform.localRotation = Quaternion.Euler(Blocks[i].turn);
			Render(block.gameObject);
			wardMatrix.blocks[i] = block.gameObject.AddComponent<BlockButton>();
			wardMatrix.wards[i] = Blocks[i].ward;
		}

		GameObject gui = new GameObject("ShantiCubeGui");
		ShantiCubeGUI cubeGui = gui.AddComponent<ShantiCubeGUI>();
		cubeGui.camera2D = UiCamera(gui.transform, "Camera");
		cubeGui.camera2D.orthographic = true;
		cubeGui.camera2D.depth = 1f;
		cubeGui.camera2D.cullingMask = 1 << guiLayer;
		cubeGui.camera2D.transform.localPosition = new Vector3(0f, 0f, -10f);

		BoxCollider inputArea = Add<BoxCollider>(gui, "InputArea");
		inputArea.size = new Vector3(20f, 20f, 1f);
		inputArea.transform.localPosition = new Vector3(0f, 0f, 10f);
		inputArea.gameObject.AddComponent<RotationGestureRecognizer>();
		inputArea.gameObject.AddComponent<Scene3DInputManager>();

		GUILocalization strings = GUILocalization.Instance;
		GameObject reset = LockpickingScene.Message(gui, "ResetButton", cube, "OnResetPressed", strings.Localize("SHANTI_CUBE_RESET", "Restart"));
		reset.transform.localPosition = new Vector3(-6f, 4.5f, 0f);
		cubeGui.resetButton = reset.AddComponent<ResetCubeButton>();
		cubeGui.resetButton.icon = Add<UISprite>(reset, "Icon");
		cubeGui.resetButton.onSprite = "reset_on";
		cubeGui.resetButton.pressedSprite = "reset_pressed";
		cubeGui.resetButton.offAlpha = 0.3f;
		LockpickingScene.Message(gui, "GiveUpButton", gui, "OnGiveUpPressed", strings.Localize("SHANTI_CUBE_GIVE_UP", "Give up")).transform.localPosition = new Vector3(6f, 4.5f, 0f);
		Add<UILabel>(gui, "Riddle").text = strings.Localize("SHANTI_CUBE_A1_RIDDLE", "The sun, the star and the hand hold the wards of the cube: turn them, and them alone.");

		for (int i = 0; i < Blocks.Length; ++i)
		{
			GameObject miniature = Button(gui.transform, "Miniatures/" + Blocks[i].name.Replace("Block", "Miniature"), null);
			miniature.transform.localPosition = new Vector3(-3f + 1.2f * i, -4.5f, 0f);
			MiniatureButton button = miniature.AddComponent<MiniatureButton>();
			button.wardMatrix = wardMatrix;
			button.frame = Add<UISprite>(miniature, "Frame");
			button.normalSpriteFrame = "miniature_normal";
			button.pressedSpriteFrame = "miniature_pressed";
		}

		// The input bypass catches the next touch anywhere, while a miniature is looked at.
		BoxCollider bypass = Add<BoxCollider>(gui, "InputBypass");
		bypass.size = new Vector3(20f, 20f, 1f);
		bypass.transform.localPosition = new Vector3(0f, 0f, -1f);
		bypass.enabled = false;
		bypass.gameObject.AddComponent<PageInputBypass>();

		cubeGui.popupRoot = Node(gui, "Popups").transform;
		cubeGui.popupRoot.localPosition = new Vector3(0f, 0f, -2f);
		cubeGui.giveUpPopupPrefab = Resources.Load("Minigame/Prefabs/ShantiCubeGiveupPopup") as GameObject;
		OnGuiLayer(gui);
	}

	// Puts the object and everything under it on the GUI layer, which only the GUI's camera shows.
	static GameObject OnGuiLayer(GameObject root)
	{
		root.SetLayerRecursively(LayerMask.NameToLayer("GUI"));
		return root;
	}

	[PrefabBuilder("Minigame/Prefabs/ShantiCubeGiveupPopup")]
	static GameObject GiveUp()
	{
		return OnGuiLayer(LockpickingScene.GiveUpPopup("ShantiCubeGiveupPopup", GUILocalization.Instance.Localize("SHANTI_CUBE_GIVE_UP_MSG", "Give up the cube?")));
	}
}
