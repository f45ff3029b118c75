using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using static Builder;

/*
 * The prefabs of the combat and its fighters: the combat manager, the arena audio, the line-up, Lone Wolf, his wolf,
 * the enemies, the weapons, the timers and the particle effects (Resources "Combat/Prefabs/...", "Combat/Lineups/...",
 * "Combat/Enemies/...", "Combat/Weapons/Prefabs/..."). A fighter's animation clips are the clip assets its techniques
 * name: the builder gives them the length and the events (the hits) that the fighters wait for.
 */
public static class CombatFighterPrefabs
{
	const string LoneWolfClips = "Combat/Animations/LoneWolf/";
	const string GiakClips = "Combat/Animations/Giak/";
	const string WolfClips = "Combat/Animations/Wolf/";

	// Gives the fighter the clip assets of the folder, each given as "name length [loop] [Event[:argument]@time...]": the clip
	// lasts that long, loops or plays once in the given mode, and sends its events (with their string argument) at their times.
	static Animation Animate(GameObject go, string folder, WrapMode wrapMode, params string[] clips)
	{
		Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		animation.playAutomatically = false;
		foreach (string spec in clips)
		{
			string[] parts = spec.Split(' ');
			AnimationClip clip = Resources.Load<AnimationClip>(folder + parts[0]);
			clip.length = float.Parse(parts[1], CultureInfo.InvariantCulture);
			clip.wrapMode = parts.Contains("loop") ? WrapMode.Loop : wrapMode;
			clip.events = parts.Skip(2).Where(p => p.Contains("@")).Select(p => new AnimationEvent
				{ functionName = p.Split('@', ':')[0], stringParameter = p.Contains(":") ? p.Split(':', '@')[1] : null,
					time = float.Parse(p.Split('@')[1], CultureInfo.InvariantCulture) }).ToArray();
			animation.AddClip(clip, clip.name);
		}
		return animation;
	}

	[PrefabBuilder("Combat/Prefabs/Combat")]
	static GameObject Combat()
	{
		GameObject root = new GameObject("Combat");
		Add<LWCombatManager>(root, "CombatManager");
		Add<LWCombatCameraTarget>(root, "CameraTarget");
		return root;
	}

	[PrefabBuilder("Combat/Prefabs/CombatAudio")]
	static GameObject CombatAudio()
	{
		GameObject root = new GameObject("CombatAudio");
		root.AddComponent<AudioManager>().soundBankDesc = new SoundBankDesc[0];
		// the listener of the combat's sounds, following the camera in use
		Add<LWCombatListener>(root, "Listener");
		return root;
	}

	// The place of Lone Wolf and the three places of the enemies, the middle one first.
	[PrefabBuilder("Combat/Lineups/ThreeEnemies")]
	static GameObject ThreeEnemies()
	{
		GameObject root = new GameObject("ThreeEnemies");
		LWCombatLineup lineup = root.AddComponent<LWCombatLineup>();
		lineup.playerSpawnPoint = Node(root, "Player").transform;
		lineup.enemiesSpawnPoints = new List<LWEnemySpawnPoint>();
		Vector3[] places = { new Vector3(0f, 0f, 4.5f), new Vector3(3f, 0f, 3.5f), new Vector3(-3f, 0f, 3.5f) };
		for (int i = 0; i < places.Length; i++)
		{
			LWEnemySpawnPoint point = Add<LWEnemySpawnPoint>(root, "Enemy" + (i + 1));
			point.transform.localPosition = places[i];
			lineup.enemiesSpawnPoints.Add(point);
		}
		return root;
	}

	[PrefabBuilder("Combat/Prefabs/ConsumablePower")]
	static GameObject ConsumablePower()
	{
		GameObject go = new GameObject("ConsumablePower");
		go.AddComponent<LWConsumablePowerUpdater>();
		return go;
	}

	[PrefabBuilder("Combat/Prefabs/TechniqueCooldown")]
	static GameObject TechniqueCooldown()
	{
		GameObject go = new GameObject("TechniqueCooldown");
		go.AddComponent<LWTacticalCooldown>();
		return go;
	}

	[PrefabBuilder("Combat/Prefabs/SimpleShadow")]
	static GameObject SimpleShadow()
	{
		GameObject go = new GameObject("SimpleShadow");
		go.AddComponent<SimpleShadow>();
		Render(Node(go, "Quad"));
		return go;
	}

	[PrefabBuilder("Combat/Prefabs/Particles/Lonewolf_Blood_hit_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Lonewolf_BloodSplat_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Death_BloodPool_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/breath_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Giak_Blood_hit_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/DeathPaperBurn_Fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/sparks_oneshot_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Survival_Explosion_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Explosion_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Frenzy_fx")]
	static GameObject Particles()
	{
		return CombatEffects.Particles("Particles");
	}

	// The glow of a buff on an enemy, shown while it stands idle.
	[PrefabBuilder("Combat/Prefabs/Particles/Howl_fx")]
	[PrefabBuilder("Combat/Prefabs/Particles/Refill_fx")]
	static GameObject EnemyIdleParticles()
	{
		GameObject go = Particles();
		go.AddComponent<EnableOnIdleFx>();
		return go;
	}

	// The glow of Survival, shown while Lone Wolf stands idle.
	[PrefabBuilder("Combat/Prefabs/Particles/Survival_fx")]
	static GameObject IdleParticles()
	{
		GameObject go = Particles();
		go.AddComponent<LoneWolfEnableOnIdleFx>();
		CombatEffects.SurvivalRing(go);
		return go;
	}

	// The mark of a crippled enemy, faded in and out with its idle.
	[PrefabBuilder("Combat/Prefabs/Particles/Cripple_fx")]
	static GameObject FadingParticles()
	{
		GameObject go = Particles();
		go.AddComponent<DissolverFx>();
		Render(Node(go, "Mesh"));
		return go;
	}

	// The head, body and foot of a fighter, the target of the camera, and the body's mesh.
	static void Body(LWFighter fighter)
	{
		GameObject go = fighter.gameObject;
		fighter.bodyTransform = Node(go, "Body").transform;
		fighter.headTransform = Node(go, "Body/Head").transform;
		fighter.headTransform.localPosition = new Vector3(0f, 1.7f, 0f);
		fighter.footTransform = Node(go, "Foot").transform;
		fighter.shieldTransform = Node(go, "Body/LeftArm").transform;
		fighter.telekinesisTargetTransform = fighter.bodyTransform;
		fighter.cameraTarget = Node(go, "CameraTarget").transform;
		fighter.cameraTarget.localPosition = new Vector3(0f, 1.2f, 0f);
		fighter.gfxLocators = new Transform[0];
		fighter.soundBankDesc = new SoundBankDesc[0];
		Render(Node(go, "Body/Mesh"));
	}

	// Lone Wolf: his clips, the mount points of his weapons, his outfits, the camera controller of his intro;
	// clicking him closes the powers wheel.
	[PrefabBuilder("Combat/Prefabs/LoneWolf")]
	static GameObject LoneWolf()
	{
		GameObject go = new GameObject("LoneWolf");
		Animate(go, LoneWolfClips, WrapMode.ClampForever,
			"lw_idle 2 loop",
			"lw_intro 2",
			"lw_quick_attack 1 DamageEnemy@0.5",
			"lw_heavy_attack 1.4 DamageEnemy@0.8",
			"lw_combo_attack_01 0.8 DamageEnemy@0.4 ActivateQTEFromTimeLine@0.45",
			"lw_combo_attack_02 0.8 DamageEnemy@0.4",
			"lw_sots_01 1.4 ActivateQTEFromTimeLine@0.3",
			"lw_sots_01_blade 1 DamageEnemy@0.5",
			"lw_sots_02 2 ActivateQTEFromTimeLine@0.3",
			"lw_sots_02_rise 1.8 ActivateQTEFromTimeLine@0.1 DamageAll@1.5",
			"lw_sots_03 2.2 ActivateQTEFromTimeLine@0.3",
			"lw_sots_03_storm 3.6 ActivateQTEFromTimeLine@0.1 DamageAll@3.4",
			"lw_back_in_position 0.5",
			"lw_damage 0.8",
			"lw_heavy_damage 1.5",
			"lw_death 2",
			"lw_wake_up 1",
			"lw_miss 0.8",
			"lw_clash 0.8",
			"lw_win_01 2",
			"lw_win_02 2",
			"lw_drink 1.5 ShowBeltItem@0.2 ActivateBuffsFromTimeLine@0.8 HideBeltItem@1.3",
			"lw_dodge 0.6",
			"lw_dodge_idle 1.5",
			"lw_parry 1",
			"lw_counter_attack 1 DamageEnemy@0.5",
			"lw_defense_intro 0.5",
			"lw_defense_idle 2 loop",
			"lw_clash_idle 3 loop",
			"lw_clash_push 0.8",
			"lw_counter_wait 1.5",
			"lw_kai_healing 2 ActivateHealing@0.6 DeactivateHealing@1.6",
			"lw_kai_buff 1.5 ActivateBuffsFromTimeLine@1",
			"lw_kai_animal_kinship 1.5 ActivateAnimalKinship@1",
			"lw_kai_telekinesis_intro 1",
			"lw_kai_telekinesis 2 loop",
			"lw_kai_mindblast_intro 1",
			"lw_kai_mindblast 3 loop",
			"lw_kai_mindblast_attack 1.2 DamageEnemy@0.6",
			"lw_knife_throw 2 ActivateQTEFromTimeLine@0.1 Shoot@1.5",
			"lw_knives_throw 2.6 ActivateQTEFromTimeLine@0.1 Shoot@2.1",
			"lw_crossbow_shoot 1.6 ActivateQTEFromTimeLine@0.1 Shoot@1.4",
			"lw_finishing_gunzar 3",
			"lw_petard 1.6 ShowBeltItem@0.1 HideBeltItem@0.6 NotifyPetardAttack@0.7 NotifyPetardExplosionAttack@0.7 DamageAll@0.8",
			"lw_dust 1.4 ShowBeltItem@0.1 HideBeltItem@0.6 NotifyDustAttack@0.7 DamageAll@0.8");
		go.AddComponent<LWTacticalTime>();
		go.AddComponent<BoxCollider>();
		LoneWolfFxManager fx = go.AddComponent<LoneWolfFxManager>();
		LWPlayer player = go.AddComponent<LWPlayer>();
		go.AddComponent<LWPlayerHandlers>();
		Body(player);
		CombatEffects.LoneWolf(player);
		fx.bodyRenderers = new Renderer[] { Node(go, "Body/Mesh").GetComponent<Renderer>() };
		fx.weaponRenderers = new Renderer[0];
		fx.survivalFlowFxs = new SurvivalFlowFx[3];
		for (int i = 0; i < 3; i++)
		{
			fx.survivalFlowFxs[i] = Add<SurvivalFlowFx>(go, "SurvivalFlow" + (i + 1));
			fx.survivalFlowFxs[i].gameObject.AddComponent<LWGfx>();
			fx.survivalFlowFxs[i].followingCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			CombatEffects.SurvivalTrail(fx.survivalFlowFxs[i]);
		}

		player.mountPoints = new LWMountPoints();
		player.mountPoints.mainHand = Node(go, "Body/RightHand").transform;
		player.mountPoints.secondaryHand = Node(go, "Body/LeftHand").transform;
		player.mountPoints.shield = player.shieldTransform;
		player.mountPoints.mainWeaponSlot = player.mountPoints.mainHand;
		player.mountPoints.secondaryWeaponSlot = player.mountPoints.secondaryHand;
		player.mountPoints.shieldSlot = player.shieldTransform;
		player.mountPoints.rangedWeaponSlot = Node(go, "Body/Back/Ranged").transform;
		player.mountPoints.swordOfTheSunSlot = Node(go, "Body/Back/SwordOfTheSun").transform;
		player.scabbard = Inactive(Node(go, "Body/Scabbard")).transform;
		player.quiver = Inactive(Node(go, "Body/Quiver")).transform;
		player.telekinesisCameraTarget = player.cameraTarget;
		player.outfitGroup = Node(go, "Outfits").transform;
		Render(Node(go, "Outfits/KaiCloak"));

		GameObject controller = Node(go, "CameraController");
		controller.AddComponent<LWAnimatedCameraController>().location = Node(controller, "Location").transform;
		Animate(controller, "Combat/Animations/Cameras/", WrapMode.ClampForever, "lw_intro_camera 2", "lw_kai_telekinesis_camera 1");
		return go;
	}

	// The wolf that Animal Kinship summons: hidden until then.
	[PrefabBuilder("Combat/Prefabs/Wolf")]
	static GameObject Wolf()
	{
		GameObject go = new GameObject("Wolf");
		Animate(go, WolfClips, WrapMode.ClampForever,
			"wolf_idle 2 loop",
			"wolf_intro 1.5",
			"wolf_attack 1.2 DamageEnemy@0.6",
			"wolf_exit 1.5");
		LWWolf wolf = go.AddComponent<LWWolf>();
		Body(wolf);
		CombatEffects.Wolf(wolf);
		wolf.wolfPrototype = Resources.Load<WolfStatePrototype>("Combat/Wolf/Wolf");
		wolf.lightWolfMaterialPath = "Combat/Materials/Wolf";
		wolf.darkWolfMaterialPath = "Combat/Materials/DarkWolf";
		return go;
	}

	// The moves that every kind of enemy makes as the Giaks do (their clips, in the Giaks' folder).
	static readonly string[] GiakMoves =
	{
		"giak_idle 2 loop",
		"giak_wait 1.5",
		"giak_spawn 1.2",
		"giak_quick_attack 1.2 NotifyParry@0.2 NotifyDodge@0.2 EndOfQte@0.55 ShowSlashOnDamage@0.55 DamagePlayer@0.6",
		"giak_heavy_attack 1.6 NotifyParry@0.4 NotifyDodge@0.4 EndOfQte@0.95 ShowSlashOnDamage@0.95 DamagePlayer@1",
		"giak_counter_attack 1.2 NotifyParry@0.2 NotifyDodge@0.2 EndOfQte@0.55 ShowSlashOnDamage@0.55 DamagePlayer@0.6",
		"giak_clash 0.8",
		"giak_clash_idle 2 loop",
		"giak_clash_push 0.8",
		"giak_pushed 1",
		"giak_throw_stone 1.8 ShowItem:stone@0.1 NotifyParry@0.6 NotifyDodge@0.6 EndOfQte@1.05 StoneImpact@1.1 DamagePlayer@1.1",
		"giak_back_in_position 0.5",
		"giak_damage 0.8",
		"giak_heavy_damage 1.5",
		"giak_death 2",
		"giak_miss 0.8"
	};

	// An enemy of a kind: the Giaks' moves and its own (clips of its kind's folder), its handlers, the slots of its weapons
	// and outfit, the skeleton the player clicks to target it, its frenzy's rim light.
	static LWEnemy Enemy<T>(string kind, params string[] moves) where T : LWEnemyHandlers
	{
		GameObject go = new GameObject(kind);
		Animate(go, GiakClips, WrapMode.Once, GiakMoves);
		Animate(go, "Combat/Animations/" + kind + "/", WrapMode.Once, moves);
		go.AddComponent<LWTacticalTime>();
		DissolveAnimator dissolve = go.AddComponent<DissolveAnimator>();
		dissolve.ColorFadeCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f));
		dissolve.fadeOutCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		LWEnemy enemy = go.AddComponent<LWEnemy>();
		go.AddComponent<T>();
		FrenzyFx frenzy = go.AddComponent<FrenzyFx>();
		frenzy.frenzyRamps = new Texture2D[2];
		frenzy.animationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		Body(enemy);
		CombatEffects.Enemy(enemy);
		enemy.dissolveAnimator = dissolve;
		enemy.skeletonMaster = Node(go, "Skeleton");
		enemy.skeletonMaster.AddComponent<BoxCollider>();
		enemy.mainHandSlot = Node(go, "Body/RightHand").transform;
		enemy.secondaryHandSlot = Node(go, "Body/LeftHand").transform;
		enemy.shieldSlot = enemy.shieldTransform;
		enemy.outfitSlot = Node(go, "Outfits").transform;
		Render(Node(go, "Outfits/GiakArmor"));
		enemy.items = new EnemyItem[0];
		enemy.bloodGfx = "Giak_Blood_hit_fx";
		enemy.bloodSplatGfx = "Giak_BloodSplat_fx";
		enemy.breathGfx = "Giak_breath_fx";
		enemy.damageCounterYOffset = 0.3f;
		return enemy;
	}

	// A Giak, which throws stones and may be sent into a frenzy.
	[PrefabBuilder("Combat/Enemies/Prefabs/Giak")]
	static GameObject Giak()
	{
		LWEnemy enemy = Enemy<LWGiakHandlers>("Giak", "giak_frenzy 1.2");
		enemy.items = new[] { new EnemyItem { name = "stone", itemPrefab = Resources.Load<Transform>("Combat/Enemies/Items/Stone"), itemLocator = enemy.mainHandSlot } };
		return enemy.gameObject;
	}

	// A Gourgaz, whose roar sends the Giaks beside it into a frenzy.
	[PrefabBuilder("Combat/Enemies/Prefabs/Gourgaz")]
	static GameObject Gourgaz()
	{
		LWEnemy enemy = Enemy<LWGourgazHandlers>("Gourgaz", "gourgaz_roar 2 ApplyFrenzy@1");
		CombatEffects.Gourgaz(enemy);
		return enemy.gameObject;
	}

	// A Doom Wolf, whose howl spurs on the Doom Wolves; its eyes glow in its rage.
	[PrefabBuilder("Combat/Enemies/Prefabs/DoomWolf")]
	static GameObject DoomWolf()
	{
		LWEnemy enemy = Enemy<LWDoomWolfHandlers>("DoomWolf", "doomwolf_howl 2 loop EndHowl@1.5");
		LWDoomWolfHandlers handlers = enemy.GetComponent<LWDoomWolfHandlers>();
		handlers.eyesRenderer = Render(Node(enemy.headTransform, "Eyes"));
		handlers.eyesGlowAnimation = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		handlers.eyesGlowSeconds = 1f;
		handlers.eyesGlowEndValue = 1f;
		return enemy.gameObject;
	}

	// A Drakkar, whose horn sends the Giaks beside it to attack.
	[PrefabBuilder("Combat/Enemies/Prefabs/Drakkar")]
	static GameObject Drakkar()
	{
		return Enemy<LWDrakkarHandlers>("Drakkar", "drakkar_horn_call 2 ForceAttack@1").gameObject;
	}

	// A Vordak, which heals the enemies beside it; its heart shows its spells.
	[PrefabBuilder("Combat/Enemies/Prefabs/Vordak")]
	static GameObject Vordak()
	{
		LWEnemy enemy = Enemy<LWVordakHandlers>("Vordak", "vordak_cure_all 2 ApplyCureAll@1");
		GameObject hearth = new GameObject("VordakHearth");
		Clips(hearth, 1f, "vordak_hearth");
		hearth.AddComponent<VordakHearth>();
		CombatEffects.VordakHearth(hearth);
		enemy.GetComponent<LWVordakHandlers>().vordakHearthPrefab = hearth;
		return enemy.gameObject;
	}

	// Gunzar, who calls Giaks to his side with his horn once he stands alone; his armour and weapons glow with his powers.
	[PrefabBuilder("Combat/Enemies/Prefabs/Gunzar")]
	static GameObject Gunzar()
	{
		LWEnemy enemy = Enemy<LWGunzarHandlers>("Gunzar", "gunzar_horn_call 2.5 loop HornCallStart@0.1 CallGiaks@1 HornCallEnd@2",
			"gunzar_finishing_death 3 StartFractureFX@1");
		LWGunzarHandlers handlers = enemy.GetComponent<LWGunzarHandlers>();
		CombatEffects.Gunzar(enemy);
		handlers.armorRenderer = Render(Node(enemy.bodyTransform, "Armor"));
		GameObject flow = CombatEffects.Particles("SurvivalFlow");
		flow.AddComponent<SurvivalFlowFx>();
		handlers.survivalFlowPrefab = flow;
		enemy.gameObject.AddComponent<LWSpecialSession>().specialCombatSessions = new[] { Resources.Load<LWCombatSession>("Combat/CombatSessions/Gunzar_Giaks") };
		return enemy.gameObject;
	}

	// The Dark Lone Wolf, who heals himself with the Kai; his knives' scabbard on his back, his quiver put away.
	[PrefabBuilder("Combat/Enemies/Prefabs/DarkLoneWolf")]
	static GameObject DarkLoneWolf()
	{
		LWEnemy enemy = Enemy<LWDarkLoneWolfHandlers>("DarkLoneWolf", "dlw_healing 3 loop StartHealing@0.1 ActivateHealing@1 DeactivateHealing@2 EndHealing@2.8");
		enemy.gameObject.AddComponent<LoneWolfFX>();
		CombatEffects.DarkLoneWolf(enemy);
		LWDarkLoneWolfHandlers handlers = enemy.GetComponent<LWDarkLoneWolfHandlers>();
		handlers.rangedWeaponPrefab = Resources.Load("Combat/Weapons/Prefabs/Scabbard") as GameObject;
		handlers.rangedWeaponMountPoint = Node(enemy.bodyTransform, "Back/Ranged").transform;
		handlers.scabbard = Render(Node(enemy.bodyTransform, "Scabbard")).transform;
		handlers.quiver = Render(Node(enemy.bodyTransform, "Quiver")).transform;
		return enemy.gameObject;
	}

	// The stone a Giak throws, in its hand from the throw until the impact.
	[PrefabBuilder("Combat/Enemies/Items/Stone")]
	static GameObject GiakSword()
	{
		GameObject go = new GameObject("GiakSword");
		Render(go);
		return go;
	}

	// Lone Wolf's weapons: melee ones, and the ranged ones that throw projectiles.
	[PrefabBuilder("Combat/Weapons/Prefabs/Sword")]
	[PrefabBuilder("Combat/Weapons/Prefabs/Axe")]
	[PrefabBuilder("Combat/Weapons/Prefabs/Mace")]
	[PrefabBuilder("Combat/Weapons/Prefabs/Dagger")]
	[PrefabBuilder("Combat/Weapons/Prefabs/SwordOfTheSun")]
	static GameObject Weapon()
	{
		GameObject go = new GameObject("Weapon");
		LWInteractiveWeapon weapon = go.AddComponent<LWInteractiveWeapon>();
		weapon.rendererComponent = Render(Node(go, "Mesh"));
		weapon.parryGfxLocator = Node(go, "ParryLocator").transform;
		return go;
	}

	[PrefabBuilder("Combat/Weapons/Prefabs/Scabbard")]
	static GameObject Scabbard()
	{
		GameObject go = new GameObject("Scabbard");
		LWInteractiveRangedWeapon weapon = go.AddComponent<LWInteractiveRangedWeapon>();
		weapon.rendererComponent = Render(Node(go, "Mesh"));
		weapon.shootPoints = new[] { Node(go, "ShootPoint1").transform, Node(go, "ShootPoint2").transform, Node(go, "ShootPoint3").transform };
		weapon.projectilePrefab = Resources.Load<LWLineTraveller>("Combat/Weapons/Prefabs/Knife");
		return go;
	}

	// The crossbow, which plays its shot and shoots its arrow from its bolt.
	[PrefabBuilder("Combat/Weapons/Prefabs/Crossbow")]
	static GameObject Crossbow()
	{
		GameObject go = new GameObject("Crossbow");
		Animation clips = Clips(go, 0.5f, "crossbow_idle", "crossbow_shoot");
		LWInteractiveRangedWeapon weapon = go.AddComponent<LWInteractiveRangedWeapon>();
		weapon.rendererComponent = Render(Node(go, "Mesh"));
		weapon.shootingWeapon = true;
		weapon.idleClip = clips.GetClip("crossbow_idle");
		weapon.shootingClip = clips.GetClip("crossbow_shoot");
		weapon.shootPoints = new[] { Node(go, "ShootPoint").transform };
		weapon.projectilePrefab = Resources.Load<LWLineTraveller>("Combat/Weapons/Prefabs/Arrow");
		return go;
	}

	// The belt items Lone Wolf holds while he uses them.
	[PrefabBuilder("Items/Prefabs/Petard")]
	[PrefabBuilder("Items/Prefabs/Dust")]
	[PrefabBuilder("Items/Prefabs/Laumspur")]
	static GameObject Potion()
	{
		GameObject go = new GameObject("Potion");
		go.AddComponent<PotionDrinkFx>().potionRenderer = Render(go);
		return go;
	}

	// A knife or an arrow, flying in a line to its target.
	[PrefabBuilder("Combat/Weapons/Prefabs/Knife")]
	[PrefabBuilder("Combat/Weapons/Prefabs/Arrow")]
	static GameObject Knife()
	{
		GameObject go = new GameObject("Knife");
		LWLineTraveller knife = go.AddComponent<LWLineTraveller>();
		knife.rendererComponent = Render(go);
		knife.speed = 20f;
		knife.hitDistance = 0.3f;
		return go;
	}
}
