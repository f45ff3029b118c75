using System;
using UnityEngine;
using static Builder;

/*
 * The visual effects of the fighters and of the combat's particles (Resources "Combat/Prefabs/Particles/..."): the
 * blood and footsteps of Lone Wolf, the slash that an enemy's blow leaves on him, the enemies' weapons with their
 * fxs, the Gourgaz's saliva and claws, the Dark Lone Wolf's colours, Gunzar's amulet and sacrifice, the Vordak's
 * beating heart, the wolf's ramp shading, the debris of a thrown rock, and the moving parts of some particles.
 */
public static class CombatEffects
{
	const string ParticlesPath = "Combat/Prefabs/Particles/";

	// Lone Wolf's blood on the ground while he bleeds, and the dust of his steps.
	public static void LoneWolf(LWPlayer player)
	{
		player.gameObject.AddComponent<BleedingManager>().particleSystemPrefab = Resources.Load<ParticleSystem>(ParticlesPath + "Ground_Bleeding_fx");
		FootstepsFX steps = player.gameObject.AddComponent<FootstepsFX>();
		steps.characterTransform = player.transform;
		steps.footTransforms = new[] { new FootTransform { transform = Node(player.footTransform, "Left").transform },
			new FootTransform { transform = Node(player.footTransform, "Right").transform } };
		steps.groundImpactTransform = new FootTransform { transform = player.bodyTransform };
	}

	// The slash of an enemy's blow on Lone Wolf, the enemy's own when it fights without a weapon.
	public static void Enemy(LWEnemy enemy)
	{
		enemy.gameObject.AddComponent<LWEnemyWeapon>().slashSeam = Resources.Load<SlashSeam>("Combat/Prefabs/SlashSeam");
		enemy.gameObject.AddComponent<LWEnemySlash>();
	}

	// The enemies' sword: its slash, its poison dripping while its owner stands idle, its glow under Weapon Skill.
	[PrefabBuilder("Combat/Enemies/Weapons/GiakSword")]
	static GameObject GiakSword()
	{
		GameObject go = new GameObject("GiakSword");
		Renderer renderer = Render(go);
		go.AddComponent<LWEnemyWeapon>().slashSeam = Resources.Load<SlashSeam>("Combat/Prefabs/SlashSeam");
		go.AddComponent<LWWeaponSkillFx>().rendererComponent = renderer;
		Add<AcidTearsFx>(go, "AcidTears").acidTears = Add<ParticleSystem>(go, "AcidTears/Drops");
		return go;
	}

	[PrefabBuilder("Combat/Prefabs/SlashSeam")]
	static GameObject Slash()
	{
		GameObject go = new GameObject("SlashSeam");
		SlashSeam slash = go.AddComponent<SlashSeam>();
		slash.slashRenderer = Render(go);
		slash.scaleDownSpeed = 1f;
		return go;
	}

	// The Gourgaz drools while it stands idle.
	public static void Gourgaz(LWEnemy enemy)
	{
		enemy.gameObject.AddComponent<GourgazFx>();
	}

	public static void DarkLoneWolf(LWEnemy enemy)
	{
		enemy.gameObject.AddComponent<ColorizeDarkLoneWolf>();
	}

	// Gunzar's amulet, which cracks (seen by its own camera) as he dies.
	public static void Gunzar(LWEnemy enemy)
	{
		GunzarAmuletFracture amulet = Add<GunzarAmuletFracture>(enemy.bodyTransform, "Amulet");
		Render(amulet.gameObject);
		amulet.fractureCamera = Add<Camera>(amulet.transform, "FractureCamera");
		amulet.duration = 1f;
		amulet.crackCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	}

	// The Vordak's heart throbs.
	public static void VordakHearth(GameObject hearth)
	{
		Render(hearth);
		SoftBodyAnimator throb = hearth.AddComponent<SoftBodyAnimator>();
		throb.timeFactorX = 1f;
		throb.timeFactorY = 0.5f;
	}

	// The wolf's fur is shaded by its own ramps.
	public static void Wolf(LWWolf wolf)
	{
		wolf.gameObject.AddComponent<RampShaderTextures>().renderers = new Renderer[] { wolf.bodyTransform.Find("Mesh").GetComponent<Renderer>() };
	}

	// A Kai focus's rock bursts into debris where it strikes.
	public static void Throwable(LWTelekinesisThrowable throwable)
	{
		throwable.debrisExplosionPrefab = Resources.Load<LWDebrisExplosion>("Combat/Prefabs/RockDebris");
	}

	[PrefabBuilder("Combat/Prefabs/RockDebris")]
	static GameObject RockDebris()
	{
		GameObject go = new GameObject("RockDebris");
		go.AddComponent<DissolveAnimator>();
		LWDebrisExplosion explosion = go.AddComponent<LWDebrisExplosion>();
		explosion.debrises = new[] { Render(Node(go, "Debris1")).gameObject, Render(Node(go, "Debris2")).gameObject };
		explosion.lifeTime = 2f;
		return go;
	}

	[PrefabBuilder(ParticlesPath + "Ground_Bleeding_fx")]
	static GameObject GroundBleeding()
	{
		GameObject go = new GameObject("Ground_Bleeding_fx");
		go.AddComponent<ParticleSystem>();
		return go;
	}

	// A particle effect: an object of the given name with its LWGfx.
	public static GameObject Particles(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<LWGfx>();
		return go;
	}

	// The dust of a step and of a fall, emitted where the foot or the body meets the ground.
	[PrefabBuilder(ParticlesPath + "Footstep_fx")]
	[PrefabBuilder(ParticlesPath + "GroundImpact_fx")]
	static GameObject Dust()
	{
		return Particles("Dust");
	}

	[PrefabBuilder(ParticlesPath + "Gourgaz_Saliva_Fx")]
	static GameObject Saliva()
	{
		return Particles("Gourgaz_Saliva_Fx");
	}

	// The marks of claws across Lone Wolf, turned by the direction of the blow.
	[PrefabBuilder(ParticlesPath + "Claw_FX")]
	static GameObject Claw()
	{
		GameObject go = Particles("Claw_FX");
		go.AddComponent<ClawFx>();
		return go;
	}

	// The flows of life from Gunzar's two Giaks to him, each stopped when its Giak falls.
	[PrefabBuilder(ParticlesPath + "Gunzar_Sacrifice_fx")]
	static GameObject Sacrifice()
	{
		GameObject go = Particles("Gunzar_Sacrifice_fx");
		GunzarSacrificeFx sacrifice = Add<GunzarSacrificeFx>(go, "Flows");
		sacrifice.leftFlow = Add<ParticleSystem>(sacrifice.transform, "Left").gameObject;
		sacrifice.rightFlow = Add<ParticleSystem>(sacrifice.transform, "Right").gameObject;
		return go;
	}

	// The Giak's breath, which stops when it dies.
	[PrefabBuilder(ParticlesPath + "Giak_breath_fx")]
	static GameObject Breath()
	{
		GameObject go = Particles("Giak_breath_fx");
		go.AddComponent<DisableOnDeathFX>();
		return go;
	}

	// The blood splashed on the ground, lying flat whichever way the fighter turns.
	[PrefabBuilder(ParticlesPath + "Giak_BloodSplat_fx")]
	static GameObject BloodSplat()
	{
		GameObject go = Particles("Giak_BloodSplat_fx");
		go.AddComponent<LockRotationFx>();
		return go;
	}

	// The flash of a stone's impact, facing the camera.
	[PrefabBuilder(ParticlesPath + "Stone_impact_fx")]
	static GameObject StoneImpact()
	{
		GameObject go = Particles("Stone_impact_fx");
		Render(Node(go, "Flash")).gameObject.AddComponent<LWBillboard>();
		return go;
	}

	// The ring of the Kai's healing, turning about Lone Wolf.
	[PrefabBuilder(ParticlesPath + "Kai_Healing_fx")]
	static GameObject Healing()
	{
		GameObject go = Particles("Kai_Healing_fx");
		Render(Node(go, "Ring")).gameObject.AddComponent<RotateThisFx>().rotationSpeedY = 90f;
		return go;
	}

	// The smoke of Camouflage, drifting.
	[PrefabBuilder(ParticlesPath + "Camouflage_fx")]
	static GameObject Camouflage()
	{
		GameObject go = Particles("Camouflage_fx");
		Render(Node(go, "Smoke")).gameObject.AddComponent<TexturePan>().panSpeed = new Vector2(0.1f, 0.05f);
		return go;
	}

	// The glow of Weapon Skill, rippling.
	[PrefabBuilder(ParticlesPath + "WeaponSkill_fx")]
	static GameObject WeaponSkill()
	{
		GameObject go = Particles("WeaponSkill_fx");
		Render(Node(go, "Glow")).gameObject.AddComponent<TexturePan_NM>().panSpeed = new Vector2(0f, 0.2f);
		return go;
	}

	// The aura of a frenzy, drawn over the fighter.
	[PrefabBuilder(ParticlesPath + "Frenzy_loop_fx")]
	static GameObject FrenzyLoop()
	{
		GameObject go = Particles("Frenzy_loop_fx");
		Render(Node(go, "Aura")).gameObject.AddComponent<RenderQueueModifier>().queueModifier = 1;
		return go;
	}

	// The ring of Survival, spinning under Lone Wolf.
	public static void SurvivalRing(GameObject survival)
	{
		SpinAnimator spin = Render(Node(survival, "Ring")).gameObject.AddComponent<SpinAnimator>();
		spin.axis = Vector3.up;
		spin.speed = 90f;
	}

	// The trail of a flow of Survival, following it as it goes.
	public static void SurvivalTrail(SurvivalFlowFx flow)
	{
		Add<SmoothTargetFollow>(flow.transform, "Trail").target = flow.transform;
	}
}
