using System;
using UnityEngine;
using static Builder;

/*
 * The visual parts of an arena: its fog, the dynamic light of its shader globals and the dust of the fighters'
 * footsteps, the random cameras of its sides, the ink drape of the death screen, the quality manager with the
 * decorations shown at some quality levels only, the decoration of a single combat session, and the storm over
 * Gunzar's fights, whose bolts strike at random and which his handlers pause and strike.
 */
public static class ArenaEffects
{
	public static void Build(LWShaderGlobals globals, GameObject deathScreen)
	{
		LWGlobalFog fog = new GameObject("GlobalFog").AddComponent<LWGlobalFog>();
		fog.fogStart = 20f;
		fog.fogEnd = 80f;
		fog.fogColor = new Color(0.6f, 0.6f, 0.55f, 1f);
		fog.fogYScale = 0.1f;
		fog.fogYColor = fog.fogColor;

		GameObject light = Node(globals.gameObject, "DynamicLight");
		light.AddComponent<Light>().intensity = 1f;
		globals.dynamicLightAnimator = light.AddComponent<LightAnimator>();
		globals.footstepsPrefabs = new[] { Resources.Load<LWGfx>("Combat/Prefabs/Particles/Footstep_fx") };
		globals.groundImpactPrefab = Resources.Load<LWGfx>("Combat/Prefabs/Particles/GroundImpact_fx");

		GameObject cameras = new GameObject("RandomCameras");
		LWRandomCameraAreaGroup group = cameras.AddComponent<LWRandomCameraAreaGroup>();
		group.area = LWRandomCameraGroupPosition.NOT_POSITIONAL;
		Add<Camera>(cameras, "Camera1");
		group.introCamera = Add<Camera>(cameras, "IntroCamera");

		deathScreen.AddComponent<DrapeAlpha>().color = Color.black;

		// the quality debugger of the cheats page sets the quality level; these follow it
		new GameObject("QualityManager").AddComponent<QualityManager>();
		QualityDependence grass = new GameObject("Grass").AddComponent<QualityDependence>();
		grass.allowedQualities = new[] { "Simple", "Good", "Beautiful", "Fantastic" };
		grass.destroyIfNotAllowed = false;
		QualityDependenceNew details = new GameObject("Details").AddComponent<QualityDependenceNew>();
		details.quality = 2;
		details.objects = new[] { Node(details.gameObject, "Rocks") };

		SessionDependence banner = new GameObject("GiakBanner").AddComponent<SessionDependence>();
		banner.sessions = new[] { "Rockstarn_Giaks_A1" };

		SessionDependence storm = new GameObject("Storm").AddComponent<SessionDependence>();
		storm.sessions = new[] { "Gunzar_Giaks", "Kinds_Enemies_K1" };
		LightningFX lightning = storm.gameObject.AddComponent<LightningFX>();
		lightning.flashLight = Add<Light>(storm.gameObject, "Flash");
		Transform viewPoint = Node(storm.gameObject, "ViewPoint").transform;
		viewPoint.position = new Vector3(0f, 2f, -10f);
		lightning.bolts = new[] { Bolt(storm.gameObject, "Bolt1", -20f, viewPoint), Bolt(storm.gameObject, "Bolt2", 20f, viewPoint) };
	}

	static LightningBoltFX Bolt(GameObject storm, string name, float x, Transform viewPoint)
	{
		LightningBoltFX bolt = Add<LightningBoltFX>(storm, name);
		bolt.transform.position = new Vector3(x, 40f, 40f);
		bolt.targetPos = Node(bolt.gameObject, "Target").transform;
		bolt.targetPos.position = new Vector3(x, 0f, 40f);
		bolt.viewPoint = viewPoint;
		bolt.generations = 5;
		bolt.maxOffset = 6f;
		bolt.boltWidth = 0.5f;
		bolt.branchDimmming = 0.5f;
		bolt.branchProbability = 0.3f;
		return bolt;
	}
}
