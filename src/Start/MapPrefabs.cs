using System;
using System.Collections.Generic;
using UnityEngine;
using static Builder;

/*
 * The world map: the map scroll page ("Book/Prefabs/Pages/MapScrollPage") with the pawn, the zoom button, the
 * location label and the icons it lays on the map; the map of the story ("Book/Prefabs/Maps/map_Rockstarn") with
 * its locations and the paths between them; the map popups (confirm a location, meditation) and the full-screen map
 * of the book scene. Map coordinates: the page shows x -280..280, y -380..380; the map spans x -600..600, y -450..450.
 */
public static class MapPrefabs
{
	[PrefabBuilder("Book/Prefabs/Pages/MapScrollPage")]
	static GameObject MapScroll()
	{
		GameObject page = Inactive(new GameObject("MapScrollPage"));
		Margins(page, 280f, 380f);
		page.AddComponent<BoxCollider>().size = new Vector3(560f, 760f, 1f);
		page.AddComponent<DragGestureRecognizerLW>();
		page.AddComponent<PinchGestureRecognizer>();
		Animation clips = Clips(page, 0.5f, "Intro", "Exit");
		clips["Intro"].clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnIntroAnimationEnded" });
		page.AddComponent<MapContentAnimation>().materials = new Material[0];

		MapScrollPage map = page.AddComponent<MapScrollPage>();
		map.mapMovementSpeed = 400f;
		map.iconFlashColor = Color.white;
		map.contentRoot = Node(page, "ContentRoot").transform;
		map.currentLocationIcon = Pawn(page);
		map.zoomButton = BookPagePrefabs.SlotButton(page, "ZoomButton");
		map.zoomButton.transform.localPosition = new Vector3(230f, -330f, 0f);
		map.locationLabel = Add<UniTextBox>(page, "LocationLabel");
		map.locationLabel.transform.localPosition = new Vector3(0f, -350f, 0f);
		map.locationIcon = Inactive(new GameObject("LocationIcon"));
		map.locationIcon.AddComponent<BoxCollider>();
		Add<UISprite>(map.locationIcon, "border");
		Add<UISprite>(map.locationIcon, "patch");
		map.mainQuestIcon = Icon("MainQuestIcon");
		map.sideQuestIcon = Icon("SideQuestIcon");
		map.vendorIcon = Icon("VendorIcon");
		map.scriptedEventIcon = Inactive(new GameObject("ScriptedEventIcon"));
		map.ambushEventIcon = Inactive(new GameObject("AmbushEventIcon"));
		map.cubeEventIcon = Inactive(new GameObject("CubeEventIcon"));
		return page;
	}

	static MapMargins Margins(GameObject go, float halfWidth, float halfHeight)
	{
		MapMargins margins = go.AddComponent<MapMargins>();
		margins.topLeft = new Vector3(-halfWidth, halfHeight, 0f);
		margins.bottomRight = new Vector3(halfWidth, -halfHeight, 0f);
		return margins;
	}

	// Lone Wolf's pawn, with the meditation button it shows where he may rest.
	static MapCurrentLocation Pawn(GameObject page)
	{
		GameObject pawn = Node(page, "CurrentLocation");
		Clips(pawn, 0.5f, "MapMeditationRestore", "MapMeditationIdle", "MapMeditationShrink", "MapIconShake");
		Add<UISprite>(pawn, "iconroot/spriteroot/iconhi");
		GameObject meditation = Button(pawn.transform, "iconroot/meditationpivot/meditationroot", null);
		meditation.transform.localPosition = new Vector3(0f, 60f, 0f);
		Add<UISprite>(meditation, "foreground");
		Add<UISprite>(meditation, "background/iconhi");
		Add<UISprite>(meditation, "background/iconpress");
		return pawn.AddComponent<MapCurrentLocation>();
	}

	// An icon laid on a location (a destination or a merchant), clicked to choose it.
	static GameObject Icon(string name)
	{
		GameObject icon = Inactive(new GameObject(name));
		icon.AddComponent<BoxCollider>();
		Clips(icon, 0.5f, "MapIconAppear", "MapIconIdle", "MapIconShrink", "MapIconShrinkIdle", "MapIconRestore", "MapIconDisappear");
		Add<UISprite>(icon, "iconroot/spriteroot/icon");
		Add<UISprite>(icon, "iconroot/spriteroot/iconhi");
		icon.AddComponent<MapIcon>().offsetWhenLittle = new Vector3(30f, 30f, 0f);
		return icon;
	}

	[PrefabBuilder("Book/Prefabs/Maps/map_Rockstarn")]
	static GameObject Rockstarn()
	{
		GameObject map = Inactive(new GameObject("map_Rockstarn"));
		Margins(map, 600f, 450f);
		map.AddComponent<BoxCollider>().size = new Vector3(1200f, 900f, 1f);
		MapPrefabData data = map.AddComponent<MapPrefabData>();
		data.materialList = new Material[0];
		data.highlightAtlas = Inactive(new GameObject("HighlightAtlas")).AddComponent<UIAtlas>();
		Point(map, "Locations/Monastery", -400f, 250f);
		Point(map, "Locations/Watchtower", -100f, 50f);
		Point(map, "Locations/Village", 250f, 200f);
		Point(map, "Locations/Ruins", 200f, -250f);
		// the ruins' gate, drawn open once Lone Wolf holds the key that opens it
		Add<UISprite>(map, "Locations/Ruins/OpenGate").gameObject.AddComponent<ConditionalObject>().condition = "HasStoryItem('OldKey')";
		Path(map, "Monastery-Watchtower", 0f, null, 0f, new Vector3(-400f, 250f), new Vector3(-250f, 100f), new Vector3(-100f, 50f));
		Path(map, "Watchtower-Village", 0f, null, 0f, new Vector3(-100f, 50f), new Vector3(80f, 160f), new Vector3(250f, 200f));
		// The ruins are guarded: the way there always meets an ambush, fought in the arena, or a Shianti cube half of the times.
		Path(map, "Watchtower-Ruins", 1f, "ShantiCube_A1", 0.5f, new Vector3(-100f, 50f), new Vector3(40f, -150f), new Vector3(200f, -250f));
		return map;
	}

	// A path between two locations ("Source-Target"), the spline through the points and its ambush chances.
	static void Path(GameObject map, string name, float ambush, string cube, float cubeChance, params Vector3[] points)
	{
		GameObject path = Node(map, "Paths/" + name);
		LWSpline spline = path.AddComponent<LWSpline>();
		spline.epsilon = 0.05f;
		spline.maxSegmentLength = 20f;
		spline.width = 6f;
		spline.material = new Material((Shader)null) { name = name };
		spline.controlPoints = new List<Vector3>(points);
		spline.controlPoints.Insert(0, points[0]);
		spline.controlPoints.Add(points[points.Length - 1]);
		MapPath mapPath = path.AddComponent<MapPath>();
		mapPath.ambushProbability = ambush;
		mapPath.ambushArena = "LW_Rockstarn_Arena";
		mapPath.shiantiCubeDescriptor = cube;
		mapPath.shiantiCubeProbability = cubeChance;
	}

	// A popup asking whether to go on with the story from a location (or talk to its merchant), its buttons book page buttons.
	static T Confirm<T>(string name, bool two) where T : PopupController
	{
		T popup = PopupPrefabs.Popup<T>(name, true, two);
		PopupPrefabs.PageButton(popup.objContentsRoot.transform, "YesButton", null);
		if (two)
			PopupPrefabs.PageButton(popup.objContentsRoot.transform, "NoButton", null);
		return popup;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ConfirmPopupMap")]
	static GameObject ConfirmMap()
	{
		return Confirm<PopupController>("ConfirmPopupMap", false).gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/ConfirmPopupMapTwo")]
	static GameObject ConfirmMapTwo()
	{
		return Confirm<ConfirmPopupMapTwo>("ConfirmPopupMapTwo", true).gameObject;
	}

	[PrefabBuilder("Book/Prefabs/Popups/MeditatePopup")]
	static GameObject Meditate()
	{
		MeditatePopupController popup = Confirm<MeditatePopupController>("MeditatePopup", true);
		popup.maxMeditationTime = 10f;
		popup.kaiHealingMultiplier = 0.5f;
		popup.kaiSixthSenseMultiplier = 0.5f;
		// The chance of an ambush over a whole meditation, by the danger of the place.
		popup.ambushProbability = new[] { 0f, 0.25f, 0.5f, 0.75f };
		popup.messageRoot = popup.objMessageLabel.gameObject;
		// the meditation shown once begun, with the button that cuts it short
		popup.actionRoot = Inactive(Node(popup.objContentsRoot, "Action"));
		popup.objNoButton.transform.SetParent(popup.actionRoot.transform, false);
		popup.iconLeft = MeditationIcon(popup.actionRoot, "IconLeft", -100f);
		popup.iconRight = MeditationIcon(popup.actionRoot, "IconRight", 100f);
		popup.iconCenter = Inactive(MeditationIcon(popup.actionRoot, "IconCenter", 0f).gameObject).transform;
		popup.iconAmbush = Inactive(MeditationIcon(popup.actionRoot, "IconAmbush", 0f).gameObject).transform;
		popup.healthBar = CombatGuiPrefabs.Bar(popup.actionRoot, "HealthBar");
		popup.enduranceBar = CombatGuiPrefabs.Bar(popup.actionRoot, "EnduranceBar");
		popup.kaiBar = CombatGuiPrefabs.Bar(popup.actionRoot, "KaiBar");
		return popup.gameObject;
	}

	static Transform MeditationIcon(GameObject parent, string name, float x)
	{
		Transform icon = Point(parent, name, x, 0f);
		Add<UISprite>(icon, "icon");
		return icon;
	}

	// The full-screen map of the book scene, shown by the map page's zoom button and closed by a tap.
	public static void FullscreenMap()
	{
		GameObject root = new GameObject("FullscreenMap");
		root.SetActive(false);
		Camera camera = root.AddComponent<Camera>();
		camera.orthographic = true;
		FullscreenStretch background = Add<FullscreenStretch>(root, "Background");
		background.refCamera = camera;
		// the map's large texture, loaded only when the full-screen map is built
		LoadTextureOnAwake texture = background.gameObject.AddComponent<LoadTextureOnAwake>();
		texture.target = Render(background.gameObject);
		texture.textures = new[] { new TextureEntry { propertyName = "_MainTex", texturePath = "Book/Textures/Maps/map_Rockstarn" } };
		FullscreenMap map = root.AddComponent<FullscreenMap>();
		map.rootObj = Node(root, "Root").transform;
		Margins(map.rootObj.gameObject, 512f, 384f);
		map.label = Add<UniTextBox>(root, "Label");
		root.SetActive(true);
	}
}
