using System;
using UnityEngine;
using static Builder;

/*
 * The combat scenes: the loaders between the book and the arena ("BookToCombat", "CombatToBook") and the arenas
 * named by the combat sessions. An arena holds its shader globals, the combat locator (which instantiates the
 * combat, its GUI and its audio), the arena manager and the combat cameras, created in the order they wake up.
 */
public static class CombatScenes
{
	[SceneBuilder("BookToCombat")]
	static void BookToCombat()
	{
		new GameObject("BookToCombatLoader").AddComponent<BookToCombatLoader>();
	}

	[SceneBuilder("CombatToBook")]
	static void CombatToBook()
	{
		new GameObject("CombatToBookLoader").AddComponent<CombatToBookLoader>();
	}

	[SceneBuilder("LW_Rockstarn_Arena")]
	static void RockstarnArena()
	{
		Arena();
	}

	static void Arena()
	{
		GameObject globals = new GameObject("ShaderGlobals");
		Add<Camera>(globals, "Projector");
		MeshRenderer deathScreen = Render(new GameObject("DeathScreen"));
		deathScreen.enabled = false;
		ArenaEffects.Build(globals.AddComponent<LWShaderGlobals>(), deathScreen.gameObject);

		GameObject locatorObject = new GameObject("CombatLocator");
		LWCombatLocator locator = locatorObject.AddComponent<LWCombatLocator>();
		locator.combatPrefab = Resources.Load("Combat/Prefabs/Combat") as GameObject;
		locator.combatGuiPrefab = Resources.Load("Combat/Prefabs/Gui/CombatGui") as GameObject;
		locator.combatAudioPrefab = Resources.Load("Combat/Prefabs/CombatAudio") as GameObject;
		locator.soundBankDesc = new SoundBankDesc[0];
		locator.introOutroDescriptor = Resources.Load<IntroOutroDescriptor>("Combat/IntroOutro");

		new GameObject("ArenaManager").AddComponent<LWArenaManager>();
		Cameras(locatorObject.transform);
	}

	// The player camera that orbits the fighters (and takes the clicks on the enemies) and an arena camera.
	static void Cameras(Transform locator)
	{
		GameObject root = Node(locator, "Cameras");
		LWCombatCameraManager manager = root.AddComponent<LWCombatCameraManager>();
		GameObject playerCamera = Node(root, "PlayerCamera");
		UiCamera(root.transform, "PlayerCamera").depth = 0f;
		HatchFilter hatch = playerCamera.AddComponent<HatchFilter>();
		hatch.hatchMaterial = new Material((Shader)null) { name = "Hatch" };
		manager.playerCamera = playerCamera.AddComponent<LWPlayerCamera>();
		manager.playerCamera.defaultSettings = Resources.Load<LWCameraSettings>("Combat/Cameras/Default");
		manager.playerCamera.settings = new LWCameraSettings[] { manager.playerCamera.defaultSettings };
		LWCombatCameraManager.CombatCamera arena = new LWCombatCameraManager.CombatCamera();
		arena.type = LWCameraType.ARENA;
		arena.camera = Add<Camera>(root, "ArenaCamera");
		manager.cameras = new[] { arena };
		manager.shakes = new LWCombatCameraManager.ShakeDescriptor[0];
	}
}
