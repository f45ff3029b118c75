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
		Throwable("Rock", new Vector3(2.5f, 0f, 1.5f));
		Throwable("Log", new Vector3(-2.5f, 0f, 1.5f));
	}

	// An object of the arena that Kai focus lifts and throws at the target.
	static void Throwable(string name, Vector3 position)
	{
		GameObject go = new GameObject(name);
		go.transform.position = position;
		go.AddComponent<BoxCollider>();
		Render(go);
		LWTelekinesisThrowable throwable = go.AddComponent<LWTelekinesisThrowable>();
		throwable.floatingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.8f, 1f));
		throwable.damagePoints = 300f;
		throwable.criticProbability = 0.1f;
		throwable.heavyDamageProbability = 0.5f;
		throwable.linkedThrowables = new LWTelekinesisThrowable[0];
		CombatEffects.Throwable(throwable);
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
		manager.playerCamera.telekinesisSettings = Resources.Load<LWCameraSettings>("Combat/Cameras/Telekinesis");
		manager.playerCamera.settings = new LWCameraSettings[] { manager.playerCamera.defaultSettings };
		LWCombatCameraManager.CombatCamera arena = new LWCombatCameraManager.CombatCamera();
		arena.type = LWCameraType.ARENA;
		arena.camera = Add<Camera>(root, "ArenaCamera");
		manager.cameras = new[] { arena };
		manager.shakes = new LWCombatCameraManager.ShakeDescriptor[0];
	}
}
