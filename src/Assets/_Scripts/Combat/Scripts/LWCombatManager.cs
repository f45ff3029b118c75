/*
 * Runs one combat encounter. It reads the current combat session's enemy waves, spawns the player,
 * the wolf and the enemies into lineup slots, and decides which fighter holds the combat lock and
 * may act. Four state objects (Init, Unlocked, Locked, Ending) reach the manager's private fields
 * through their owner reference. The public entry points forward to the current state and turn a
 * thrown LWChangeStateException into a StateTransition. A wave is queued once its delay has
 * elapsed, and queued enemies spawn only when a slot that fits them is free. Awake must build the
 * states and the lineup before Start enters Init.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combat manager class.
/// </summary>
public class LWCombatManager : LWActorFSM
{
	/// <summary>
	/// These static state fields are shared by every instance. Awake reassigns them to states bound
	/// to the newest manager, and OnDestroy nulls them.
	/// </summary>
	private static LWCombatManagerState INIT;
	private static LWCombatManagerState UNLOCKED;
	private static LWCombatManagerState LOCKED;
	private static LWCombatManagerState ENDING;

	/// <summary>
	/// Awake copies one of these three into afterPlayerAttackWait according to the difficulty
	/// level. For a level not matched by the switch, afterPlayerAttackWait stays at its default of
	/// 0.
	/// </summary>
	public float afterPlayerAttackWaitEasy = 2.0f;
	public float afterPlayerAttackWaitNormal = 1.0f;
	public float afterPlayerAttackWaitHard = 0.5f;
	/// <summary>
	/// RandomizeAttackWait uses this for every lock holder that is not the player, including the
	/// wolf.
	/// </summary>
	public float afterEnemyAttackWait = 2.0f;
	private Transform combatLocator;

	/// <summary>
	/// Raised by the state's OnCombatFinished just before it switches to the Ending state.
	/// </summary>
	public static event Action OnCombatFinishedEvent;
	[HideInInspector]
	public LWCombatSession combatSession;
	private LWCombatSession mainCombatSession;
	/// <summary>
	/// The wait set after the player's own attack, chosen by difficulty in Awake.
	/// </summary>
	private float afterPlayerAttackWait;
	[HideInInspector]
	private LWFighter attackingFighter;
	[HideInInspector]
	private LWFighter attackingEnemy;
	[HideInInspector]
	public LWCombatCameraTarget combatCameraTarget;
	private LWFighter player;
	private LWFighter wolf;
	private List<LWFighter> enemies;
	/// <summary>
	/// Holds one entry per EnemyType, counting enemies of that type that are not yet dead across
	/// all waves, spawned or not. OnEnemyDeath decrements it, and CanFinishingBeExecuted checks
	/// whether a type is down to its last enemy.
	/// </summary>
	private List<EnemyCounter> enemiesCounters;
	private LWCombatLineup lineup;
	/// <summary>
	/// Holds enemies from applied waves that are waiting for a lineup slot they fit.
	/// </summary>
	private List<QueuedEnemy> enemyQueue;
	private LWEnemyWave currentWave;
	private Vector3 spawnedEnemiesMiddlePoint;
	/// <summary>
	/// Time accumulated toward currentWave.delay. TryInstantiateWave advances it only while
	/// canActivateNextWave is true.
	/// </summary>
	private float elapsedSessionTime;
	[HideInInspector]
	public float attackWait;
	private float lastAttackTime;
	private int currentWaveIndex;
	/// <summary>
	/// The number of non-null enemy entries across all waves. OnEnemyDeath decrements it, and
	/// reaching 0 ends the combat.
	/// </summary>
	private int totalEnemies;
	private bool canActivateNextWave;
	[HideInInspector]
	public bool debugOn;
	/// <summary>
	/// Set while an enemy is being spawned and cleared by the public Lock. While it is set,
	/// CanExecuteTechnique and CanDefense return false.
	/// </summary>
	private bool instantiatingEnemy;
	public AchievementsInfo achievementsInfo;
	[HideInInspector]
	public float globalWaitTimer;
	private List<EnemyPrefab> enemyPrefabs;
	/// <summary>
	/// While this is set, CanExecuteTechnique lets only this fighter act, whatever the lock or the
	/// wait state.
	/// </summary>
	private LWFighter blocker;
	public bool playingOutro;
	[HideInInspector]
	public float deathCameraPanOffset;

	/// <summary>
	/// Records the prototype of the enemy most recently chosen for spawning; GetEnemyStatePrototype
	/// returns it.
	/// </summary>
	private EnemyStatePrototype lastSpawnedEnemyPrototype;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// Each state object receives this manager as its owner, which gives it access to the
		// private fields.
		INIT = new Init(this);
		UNLOCKED = new Unlocked(this);
		LOCKED = new Locked(this);
		ENDING = new Ending(this);

		enemies = new List<LWFighter>();

		LWApplication application = LWApplication.GetInstance();
		// combatSession and mainCombatSession start as the same session; only
		// AddSpecialCombatSession later makes them differ.
		combatSession = mainCombatSession = application.CurrentGame.CurrentCombatSession;
		
		Log.LogInfo("Using combat session: {0}, waves: {1}", combatSession.name, combatSession.enemyWaves.Count.ToString());
		
		// Reset previous combat session
		application.CurrentGame.CurrentCombatSession = null;

		enemyPrefabs = new List<EnemyPrefab>();

		// Gather all enemy types involved in the combat to keep track of their individual counters
		enemiesCounters = new List<EnemyCounter>();

		// Counts every non-null wave entry by type. For example, waves [GIAK, GIAK, null] and
		// [GIAK, DRAKKAR] give GIAK 3 and DRAKKAR 1.
		foreach (LWEnemyWave enemyWave in combatSession.enemyWaves)
		{
			foreach (var c in enemyWave.enemies)
			{
				if (c != null)
				{
					// Normal enemy management
					EnemyCounter counter = GetEnemyCounter(c.EnemyType);
					if (counter == null)
					{
						counter = new EnemyCounter(c.EnemyType);
						enemiesCounters.Add(counter);
					}
					counter.counter++;
				}
			}
		}

		foreach (EnemyCounter c in enemiesCounters)
		{
			Log.LogDebug("{0}: {1}\n", c.enemyType.ToString(), c.counter);
		}

		enemyQueue = new List<QueuedEnemy>();
		elapsedSessionTime = 0;
		currentWaveIndex = 0;
		// This line assumes the session has at least one wave; an empty wave list throws here.
		currentWave = combatSession.enemyWaves[0];

		combatCameraTarget = FindObjectOfType(typeof(LWCombatCameraTarget)) as LWCombatCameraTarget;
		combatLocator = transform.parent;

		// Produces the same total as the sum of all the enemy counters built above.
		totalEnemies = 0;
		for (int i = 0; i < combatSession.enemyWaves.Count; i++)
		{
			foreach (var c in combatSession.enemyWaves[i].enemies)
			{
				if (c != null)
					totalEnemies++;
			}
		}
		
		canActivateNextWave = false;

		instantiatingEnemy = false;

		// The lineup is instantiated from the session's prefab and placed at the combat locator
		// with zero local offset and rotation. The session's prefab reference is then cleared.
		lineup = Instantiate(combatSession.lineupPrefab) as LWCombatLineup;
		combatSession.lineupPrefab = null;
		lineup.transform.parent = combatLocator;
		lineup.transform.localPosition = Vector3.zero;
		lineup.transform.localRotation = Quaternion.identity;

		lineup.AdjustSpawnPointDistance();

		achievementsInfo = new AchievementsInfo();

		// The difficulty level decides how long the combat stays on cooldown after the player's
		// own attack.
		switch (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel)
		{
		case GameState.DifficultyLevel.Easy:
			afterPlayerAttackWait = afterPlayerAttackWaitEasy;
			break;
		case GameState.DifficultyLevel.Normal:
			afterPlayerAttackWait = afterPlayerAttackWaitNormal;
			break;
		case GameState.DifficultyLevel.Hard:
			afterPlayerAttackWait = afterPlayerAttackWaitHard;
			break;
		default:
			break;
		}

		PostProcessingManagerCSharp.ApplyPostEffects();
	}

	public bool IsAttackerWolf()
	{
		// Also true while both references are null, before Init has spawned the wolf and before
		// anyone has locked.
		return attackingFighter == wolf;
	}

	/// <summary>
	/// Ondestroy this instance.
	/// </summary>
	public void OnDestroy()
	{
		// Nulling the static states drops their references to this manager, so the states no
		// longer keep it reachable after destruction.
		INIT = null;
		UNLOCKED = null;
		LOCKED = null;
		ENDING = null;
		attackingFighter = null;
		attackingEnemy = null;
		combatCameraTarget = null;
		player = null;
		wolf = null;
		enemies = null;
		lineup = null;
		enemyQueue = null;
		currentWave = null;
		blocker = null;
	}

	public void BruteForceUnloadAssets()
	{
	}


	// Keeps lastAttackTime referenced
	void WarningSilencer()
	{
		Log.LogInfo("{0}", this.lastAttackTime);
	}

	private void AddTextureToUnload(List<Texture> textureList, Material m, string textureName)
	{
		// Adds the material's texture under the given property name, skipping materials without
		// that property and textures already in the list.
		if (m.HasProperty(textureName))
		{
			Texture tex = m.GetTexture(textureName);
			if (!textureList.Contains(tex))
			{
				textureList.Add(tex);
			}
		}
	}

	public void SetBlock(LWFighter blocker)
	{
		this.blocker = blocker;
	}

	public void UnsetBlock()
	{
		this.blocker = null;
	}

	private void OnMemoryWarning()
	{
		// Unloads unused assets and then forces a garbage collection.
		Log.LogWarning("LWCombatManager.OnMemoryWarning");
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	/// <summary>
	/// The base state class. By default Lock, Unlock and OnEnemyClicked do nothing and CanAttack
	/// returns false. The death bookkeeping and the switch to Ending are shared by every state.
	/// </summary>
	private class LWCombatManagerState : LWActorState
	{
		protected LWCombatManager owner;

		public LWCombatManagerState(LWCombatManager owner)
		{
			this.owner = owner;
		}

		public virtual void Lock(LWFighter fighter)
		{
		}

		public virtual void Unlock(LWFighter fighter)
		{
		}

		public virtual void OnEnemyDeath(LWFighter enemy)
		{
			// Counts kills made while the player is not in cooldown. The achievement fires only at
			// exactly the second such kill, so later kills do not fire it again.
			if (!owner.player.IsInCooldown())
			{
				owner.achievementsInfo.numEnemiesKilledInATurn++;
				if (owner.achievementsInfo.numEnemiesKilledInATurn==2) //two by chance
				{
					Log.LogInfo("ACHIEVEMENT 02 UNLOCKED! UNSTOPPABLE!");
					Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.022", true);
				}
			}
			// The comparisons use the fighter's own GetType, which returns an EnemyType, to update
			// a lifetime kill tally for each known type.
			if (enemy.GetType() == EnemyType.GIAK)
			{
				Achievements.IncreaseTotalGiaksKilled();
			}
			else if (enemy.GetType() == EnemyType.DRAKKAR)
			{
				Achievements.IncreaseTotalDrakkarimKilled();
			}
			else if (enemy.GetType() == EnemyType.GOURGAZ)
			{
				Achievements.IncreaseTotalGourgazKilled();
			}
			else if (enemy.GetType() == EnemyType.VORDAK)
			{
				Achievements.IncreaseTotalVordakKilled();
			}
			else if (enemy.GetType() == EnemyType.DOOM_WOLF)
			{
				
				Achievements.IncreaseTotalDoomwolvesKilled();
			}

			// The order of these steps matters. The slot must be freed before CanActivateNextWave
			// runs so that the check can see the empty slot, and the type counter must already
			// exist for the dead enemy's type.
			--owner.totalEnemies;
			
			owner.enemies.Remove(enemy);

			owner.FreeLineupSlot(enemy);

			owner.GetEnemyCounter(enemy.GetType()).counter--;
			owner.canActivateNextWave = owner.CanActivateNextWave();
			
			if (owner.totalEnemies == 0)
			{
				// OnAllEnemiesKilled throws the change to Ending. The exception leaves this method
				// and is caught by the manager's OnEnemyDeath wrapper.
				owner.OnAllEnemiesKilled();
			}
			else
			{
				if (owner.IsLineupEmpty())
				{
					owner.player.Target = owner.player.SelectedTarget = null;
					if (owner.currentWave != null) {
						// Setting the elapsed time equal to the delay makes the next
						// TryInstantiateWave apply the next wave at once. For example, with a
						// delay of 5 the check 5 >= 5 passes on the next call, so an empty arena
						// does not wait.
						owner.elapsedSessionTime = owner.currentWave.delay;
					}
				}
				else if (owner.player.SelectedTarget == enemy)
				{
					// If the selected target just died, the player retargets to the first occupied
					// slot holding a living enemy, or to null.
					owner.player.SelectedTarget = owner.player.Target = owner.GetFirstAvailableEnemy();
				}
				
				// New enemies spawn only while no fighter holds the lock.
				if (owner.IsCombatUnlocked())
				{
					owner.TryInstantiateWave();
				}
			}
		}

		/// <summary>
		/// This handler is not virtual, so every state reacts to a spawn the same way: it tries to
		/// instantiate again.
		/// </summary>
		public void OnEnemySpawned(LWFighter enemy)
		{
			owner.TryInstantiateWave();
		}

		public virtual void OnEnemyClicked(LWFighter enemy)
		{
		}

		public virtual void OnCombatFinished()
		{
			LWCombatManager.OnCombatFinishedEvent();
			throw new LWChangeStateException(LWCombatManager.ENDING);
		}
		
		public virtual bool CanAttack()
		{
			return false;
		}

	}

	/// <summary>
	/// The intro state. It spawns the player and the wolf on entry, may spawn the first wave on its
	/// first update, and waits for the first Lock before moving to LOCKED.
	/// </summary>
	private class Init : LWCombatManagerState
	{
		private enum IntroState { INSTANTIATE_ENEMIES, WAITING_FOR_START };
		private IntroState state;
		private bool combatStarted;

		public Init(LWCombatManager owner) : base(owner)
		{
		}
		
		public override void OnEnter()
		{
			// Combat music starts after 0.5 seconds of real time.
			TimeManager.WaitForRealTimeSeconds(owner,0.5f,()=>
			{
				AudioManager.instance.PlayCombatMusic(owner.combatSession.combatMusicIntro, owner.combatSession.combatMusic);
			});
			this.state = IntroState.INSTANTIATE_ENEMIES;

			LWApplication application = LWApplication.GetInstance();

			//
			// Spawn player
			GameObject playerObject;

			Vector3 spawnPosition = owner.lineup.playerSpawnPoint.position;
			playerObject = Instantiate(application.CurrentPlayerState.Prefab) as GameObject;
			playerObject.transform.parent = owner.combatLocator;
			playerObject.transform.position = spawnPosition;
			playerObject.transform.localRotation = Quaternion.identity;
			owner.player = playerObject.GetComponent<LWFighter>();

			// Face the first enemy of the wave
			for (int i = 0; i < owner.currentWave.enemies.Count; i++)
			{
				if (owner.currentWave.enemies[i] != null)
				{
					Vector3 pos = owner.LineUp.enemiesSpawnPoints[i].transform.position;
					pos.y = owner.player.transform.position.y;
					owner.player.transform.LookAt(pos);
					break;
				}
			}

			//
			// Spawn wolf
			spawnPosition = owner.lineup.playerSpawnPoint.position;
			playerObject = Instantiate(Resources.Load("Combat/Prefabs/" + application.CurrentPlayerState.WolfPrefabPath)) as GameObject;
			playerObject.transform.parent = owner.combatLocator;
			playerObject.transform.position = spawnPosition;
			playerObject.transform.localRotation = Quaternion.identity;
			owner.wolf = playerObject.GetComponent<LWFighter>();
		}

		public override void Lock(LWFighter fighter)
		{
			// Records the holder and its wait, but does not notify the fighters. The next OnUpdate
			// moves to LOCKED directly.
			owner.attackingFighter = fighter;
			owner.RandomizeAttackWait();

			combatStarted = true;
		}

		public override void OnUpdate()
		{
			// The INSTANTIATE_ENEMIES phase lasts exactly one update. When the first wave's delay
			// is nonzero, nothing spawns here, and its enemies appear later through
			// Unlocked.OnUpdate.
			switch (state)
			{
			case IntroState.INSTANTIATE_ENEMIES:
			{
				state = IntroState.WAITING_FOR_START;

				if (owner.currentWave.delay == 0)
				{
					owner.TryInstantiateWave();
					for(int i=0; i<owner.LineUp.enemiesSpawnPoints.Count; i++)
					{
						LWFighter enemy = owner.LineUp.enemiesSpawnPoints[i].enemy;
						if (enemy!=null)
						{
							// The intro delays are indexed by slot, so enemiesIntroDelays must be
							// at least as long as the spawn point list.
							enemy.IntroDelay = owner.combatSession.enemiesIntroDelays[i];
						}
					}
				}

				break;
			}

			case IntroState.WAITING_FOR_START:
				if (combatStarted) {
					throw new LWChangeStateException(LWCombatManager.LOCKED);
				}
				break;
			}
		}
	}

	/// <summary>
	/// In this state nobody holds the lock. Pending enemies keep spawning, the post-attack timer
	/// counts up, and the first Lock moves the combat to LOCKED.
	/// </summary>
	private class Unlocked : LWCombatManagerState
	{
		public Unlocked(LWCombatManager owner) : base(owner)
		{
		}

		public override void OnEnter()
		{
			Log.LogInfo("CombatManager: enter UNLOCKED");
		}

		public override void OnUpdate()
		{
			// Try to instantiate enemies
			if (!owner.AllEnemiesInstantiated())
			{
				owner.TryInstantiateWave();
			}

			// The timer stops growing at attackWait, and Lock resets it to 0.
			if (owner.globalWaitTimer < owner.attackWait)
			{
				owner.globalWaitTimer += Time.deltaTime;
			}
			
		
		}

		public override bool CanAttack()
		{
			return true;
		}

		public override void Lock(LWFighter fighter)
		{
			Log.LogInfo("FIGHTER " + fighter + " LOCK THE COMBAT");

			owner.attackingFighter = fighter;

			// The timer must be reset before the wait is chosen. RandomizeAttackWait reads
			// attackingFighter, so the holder is assigned first. For example, a player lock on
			// Hard sets attackWait to 0.5.
			owner.globalWaitTimer = 0;
			owner.RandomizeAttackWait();


			if ( (fighter != owner.player) && (fighter != owner.wolf) )
			{
				owner.attackingEnemy = fighter;
			}

			// Every fighter is told about the lock before the state changes.
			owner.NotifyLock(fighter);

			throw new LWChangeStateException(LWCombatManager.LOCKED);
		}

		public override void OnEnemyClicked(LWFighter enemy)
		{
			owner.player.OnFighterClicked(enemy);
		}
	}

	/// <summary>
	/// While one fighter holds the lock, new Lock calls are ignored and only the holder can release
	/// it.
	/// </summary>
	private class Locked : LWCombatManagerState
	{
		public Locked(LWCombatManager owner) : base(owner)
		{
		}

		public override void OnEnter()
		{
			Log.LogInfo("CombatManager: enter LOCKED");
		}

		public override void OnUpdate()
		{
		}

		public override void Lock(LWFighter fighter)
		{
		}

		public override void Unlock(LWFighter fighter)
		{
			// An Unlock from any fighter other than the holder is ignored. The inner null check
			// stops a null caller from matching a null holder.
			if (owner.attackingFighter == fighter)
			{
				Log.LogInfo("FIGHTER " + fighter + " UNLOCK THE COMBAT");
				if (owner.attackingFighter != null) {
				
					owner.attackingFighter = owner.attackingEnemy = null;

					// When another fighter accepts, the lock passes to it directly. The state
					// stays LOCKED and the wait timer is not reset. Only when nobody accepts are
					// the fighters notified and the combat returned to UNLOCKED.
					LWFighter nextLocker = owner.TryToPassLock(fighter);
					if (nextLocker != null)
					{
						Log.LogInfo("FIGHTER " + nextLocker + " LOCK THE COMBAT");
						owner.attackingFighter = nextLocker;
						if ( (nextLocker != owner.player) && (nextLocker != owner.wolf) )
						{
							owner.attackingEnemy = nextLocker;
						}

						owner.NotifyLock(nextLocker);
					}
					else
					{
						owner.NotifyUnlock(fighter);

						throw new LWChangeStateException(LWCombatManager.UNLOCKED);
					}
				}
			}
		}

		public override void OnEnemyClicked(LWFighter enemy)
		{
			// During a lock, enemy clicks reach the player only while the powers wheel is open and
			// the difficulty is not Hard.
			if (LWArenaManager.guiManager.powersWheel.IsOpen() && LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel != GameState.DifficultyLevel.Hard)
			{
				owner.player.OnFighterClicked(enemy);
			}
		}

	}

	private class Ending : LWCombatManagerState 
	{
		/// <summary>
		/// These fields are set by the game over menu's callback; the coroutine polls
		/// gameOverDecisionMade.
		/// </summary>
		private bool gameOverDecisionMade;
		private Action gameOverActionToCall;

		public Ending(LWCombatManager owner) : base(owner)
		{
			gameOverDecisionMade = false;
			gameOverActionToCall = null;
		}

		public override void OnEnter()
		{
			Log.LogInfo("CombatManager: enter ENDING");
			
			LWArenaManager.Instance.isFading = true;

			// The decision fields are cleared on every entry, and the sequence then runs as a
			// coroutine on the manager.
			gameOverDecisionMade = false;
			gameOverActionToCall = null;
			LightningFX.Pause();
			
			owner.StartCoroutine(EndingSequence());
		}

		private IEnumerator EndingSequence()
		{
			// The outcome is fixed when Ending is entered: the combat counts as won if the player
			// is alive at that moment.
			bool win = ! owner.player.IsDead();

			IntroOutroDescriptor desc = IntroOutroDescriptor.instance;

			// This first wait uses scaled time; the later waits go through TimeManager in real
			// time.
			yield return new WaitForSeconds(win ? desc.winDelay : desc.failDelay);

			HatchFilter filter = LWArenaManager.cameraManager.playerCamera.GetComponent<HatchFilter>();

			if (win)
			{
				yield return owner.StartCoroutine(
					filter.FadeToPaper(desc.winDuration, desc.winWeights, null, () => LWArenaManager.Instance.pauseFade)
				);

				AudioManager.instance.StopMusic();

				yield return TimeManager.Instance.WaitForRealTimeSeconds(desc.winStillTime);
				
				if (LoadingScreen.Instance() != null)
				{
					// On a win, the loading screen calls TransitionToBook when it is ready.
					// Without a loading screen the sequence stops here.
					LoadingScreen.Instance().ShowLoadingNoWait(TransitionToBook);
				}
				
			}
			else
			{
				// On a loss, the player's death effects and the paper fade run for the same
				// failDuration.
				owner.player.SetShadowVisible(false);

				LoneWolfFxManager fx = owner.player.GetComponent<LoneWolfFxManager>();
				fx.PlayDeathFx(desc.failDuration, desc.failFinalBodyColor, desc.failFinalWeaponColor);

				yield return owner.StartCoroutine(
					filter.FadeToPaper(desc.failDuration, desc.failWeights, null, () => LWArenaManager.Instance.pauseFade)
				);

				AudioManager.instance.StopMusic(6);
				GameObject deathScreen = GameObject.Find("DeathScreen");
				if(deathScreen != null)
					deathScreen.renderer.enabled = true;
				
				LWShaderGlobals shaderGlobals = GameObject.Find("ShaderGlobals").GetComponent<LWShaderGlobals>();
				
				float initialBrightness = shaderGlobals.brightness;
				yield return TimeManager.AnimateValueRealTime(
					owner,
					desc.failStillTime,
					true,
					(float t) => {
						// Squaring t eases the brightness in slowly. At t = 0.5 it has moved only
						// 25% of the way from its initial value to 1.
						shaderGlobals.brightness = Mathf.Lerp(initialBrightness, 1, t*t);
						shaderGlobals.UpdateShader();
					},
					null,
					() => LWArenaManager.Instance.pauseFade
				);

				LWArenaManager.Instance.isGameOver = true;
				LWArenaManager.guiManager.playerGui.ShowDeathMessage();
				yield return TimeManager.Instance.WaitForRealTimeSeconds(1f);

				// The camera is parented under a new pivot, and the pivot is moved along local z
				// when the camera's right vector is closer to the locator's backward vector,
				// otherwise along local x. A callback value of 1 puts the pivot at (0,0,-1) or
				// (-1,0,0) respectively.
				if (owner.deathCameraPanOffset == 0) {
					Transform cameraPan = new GameObject("CameraPan").transform;
					cameraPan.parent = owner.combatLocator.transform;
					cameraPan.localPosition = Vector3.zero;
					cameraPan.localRotation = Quaternion.identity;

					Camera cam = LWArenaManager.cameraManager.CurrentCamera;
					cam.transform.parent = cameraPan.transform;
					
					float x = 0;
					float z = 0;
					
					float angle1 = Vector3.Angle(cam.transform.right, -owner.combatLocator.transform.forward);
					float angle2 = Vector3.Angle(cam.transform.right, -owner.combatLocator.transform.right);
					
					if (angle1 < angle2) {
						z = 1;
					} else {
						x = 1;
					}
				
					yield return TimeManager.AnimateValueRealTime(
						owner,
						1.5f,
						true,
						(float t) => {
							cameraPan.localPosition = new Vector3(x * -t, 0f, z * -t);
						}
					);
				}
				else {
					yield return TimeManager.AnimateValueRealTime(
						owner,
						1.5f,
						true,
						(float t) => {
							filter.SetHorizontalOffset(t * owner.deathCameraPanOffset);
						}
					);
				}
			
				// The menu callback sets gameOverDecisionMade; the coroutine checks it once per
				// frame.
				LWArenaManager.guiManager.playerGui.ShowGameOverMenu(GameOverMenuDecisionMade);
				while (!gameOverDecisionMade) {
					yield return null;
				}
				
				// Load next level
				if (LoadingScreen.Instance() != null && gameOverActionToCall != null)
				{
					LoadingScreen.Instance().ShowLoadingForLandscape(gameOverActionToCall);
				}
				Log.LogInfo("Game Over sequence ended");
			}
		}

		private void TransitionToBook()
		{
			// The time scale and TimeManager are restored before the scene load. If the setting is
			// missing, the scene name falls back to an empty string.
			Time.timeScale = 1.0f;
			TimeManager.Instance.Reset();

			LWApplication application = LWApplication.GetInstance();
			if (application.FromCheatsPage)
			{
				application.ClearCurrentGame();
			}
			Application.LoadLevelAsync(application.Settings.GetString("Book/CombatToBookScene", string.Empty));
		}

		private void GameOverMenuDecisionMade(Action actionToCall)
		{
			gameOverActionToCall = actionToCall;
			gameOverDecisionMade = true;
		}
	}

	public Transform CombatLocator
	{
		get { return combatLocator; }
	}

	public bool BossIntro
	{
		get { return combatSession.bossIntro; }
	}

	public bool FirstWave
	{
		// Subtracting one is needed because NextWave increments the index right after a wave is
		// applied. While the first wave is spawning, the index is already 1. The result is false
		// for any special session.
		get { return ((currentWaveIndex - 1) == 0) && (combatSession == mainCombatSession); }
	}

	private EnemyCounter GetEnemyCounter(EnemyType type)
	{
		// A linear search that returns null for a type that appears in no session. Callers that
		// dereference the result need the type to be present.
		foreach (EnemyCounter c in enemiesCounters)
		{
			if (c.enemyType == type)
				return c;
		}
		return null;
	}

	private EnemyPrefab GetEnemyPrefab(String prefabId)
	{
		foreach (var p in enemyPrefabs)
		{
			if (p.prefabId == prefabId)
				return p;
		}
		return null;
	}

	private bool CanActivateNextWave()
	{
		// Returns true if some empty slot can take some entry of the current wave.
		// Position-independent entries fit any slot; the others fit only the slot with their own
		// index. For example, if only slot 2 is empty, a fixed entry at index 0 does not fit but
		// one at index 2 does.
		if (currentWave != null)
		{
			for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
			{
				if (lineup.enemiesSpawnPoints[i].enemy == null)
				{
					for (int j = 0; j < currentWave.enemies.Count; j++)
					{
						if (currentWave.enemies[j] != null)
						{
							if (currentWave.positionIndependent[j] || (!currentWave.positionIndependent[j] && (i == j)))
							{
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	public Vector3 SpawnedEnemiesMiddlePoint
	{
		get { return spawnedEnemiesMiddlePoint; }
	}

	public LWCombatLineup LineUp
	{
		get { return lineup; }
	}

	public LWFighter[] GetEnemiesInRow()
	{
		// The array is sized for three slots. Entries are placed in row order through GetRowIndex,
		// and empty slots leave null.
		LWFighter[] row = new LWFighter[3];
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			row[GetRowIndex(i)] = lineup.enemiesSpawnPoints[i].enemy;
		}
		return row;
	}

	public int GetRowIndex( int lineUpIndex )
	{
		// Maps slot to row: 0 goes to 1, 1 goes to 2, and 2 goes to 0. Slot 2 therefore comes
		// first in the row.
		return (lineUpIndex == 2) ? 0 : ( lineUpIndex + 1 );
	}

	protected override void Start()
	{
		base.Start();
		// The combat enters INIT only after the base Start has run.
		InitialTransition(LWCombatManager.INIT);
	}



	public Transform GetEnemySpawnPoint(int index)
	{
		return LineUp.enemiesSpawnPoints[index].transform;
	}

	public bool IsCombatUnlocked()
	{
		return (attackingFighter == null);
	}

	public bool CanExecuteTechnique(LWFighter fighter)
	{
		// If a blocker is set, only it can attack
		if (blocker != null)
		{
			// A blocker overrides every other condition, including the lock and the wait.
			return fighter == blocker;
		}

		return IsCombatUnlocked() && (!instantiatingEnemy) && IsAttackWaitElapsed();
	}

	public bool CanDefense(LWFighter fighter)
	{
		// A defense is allowed only if the combat is free and the player and every other enemy
		// currently allow one.
		if (IsCombatUnlocked() && (!instantiatingEnemy) && IsAttackWaitElapsed())
		{
			bool canDefend = player.CanFighterDefence();
			foreach (var enemy in enemies)
			{
				if (enemy != fighter)
					canDefend = canDefend && enemy.CanFighterDefence();
			}
			return canDefend;
		}
		return false;
	}

	public bool CanExecuteWaitAnimation(LWFighter fighter)
	{
		// A wait animation is allowed when the combat is unlocked, or, during a lock, for any
		// fighter that is not the player's target.
		return ( IsCombatUnlocked() || player.Target != fighter ) && player.CanWaitAnimationBeExecuted();
	}

	private bool CanSpawnFighter()
	{
		return player.CanFighterBeenSpawned();
	}

	public Vector3 GetCombatCameraTarget()
	{
		// With no lock holder, the camera follows the player's camera target.
		if (attackingFighter == null)
		{
			return player.cameraTarget.position;
		}
		else
		{
			return attackingFighter.cameraTarget.position;
		}	
	}

	public LWEnemySpawnPoint GetEnemySpawnPoint( LWFighter fighter )
	{
		foreach (var posX in lineup.enemiesSpawnPoints)
		{
			if (fighter == posX.enemy)
				return posX;
		}
		return null;
	}

	public int GetEnemySpawnPointIndex( LWFighter fighter )
	{
		for (int index=0; index<lineup.enemiesSpawnPoints.Count; index++)
		{
			if (fighter == lineup.enemiesSpawnPoints[index].enemy)
				return index;
		}
		// Returns -1 for a fighter that is in no slot.
		return -1;
	}

	public LWFighter GetEnemyAtIndex( int index )
	{
		// Returns null instead of throwing when the index is out of range.
		for (int i=0; i<lineup.enemiesSpawnPoints.Count; i++)
		{
			if ( i == index)
				return lineup.enemiesSpawnPoints[i].enemy;
		}
		return null;
	}

	public LWFighter GetPlayer()
	{
		return player;
	}

	public List<LWFighter> GetAllEnemies()
	{
		return enemies;
	}

	public List<LWFighter> GetEnemyAllies( LWFighter attacker )
	{
		List<LWFighter> allies = new List<LWFighter>();
		
		foreach (var enemy in enemies)
		{
			if (enemy != attacker)
				allies.Add(enemy);
		}
		return allies;
	}

	public List<LWFighter> GetSixthSenseTargets()
	{
		List<LWFighter> priorities = new List<LWFighter>(); 

		foreach(LWFighter enemy in enemies)
		{
			if ( enemy.CanFighterBeSixthSenseTarget() )
				priorities.Add(enemy);
		}

		return priorities;
	}

	public LWFighter GetAttackingEnemy()
	{
		return attackingEnemy;
	}

    public LWFighter GetAttackingFighter()
    {
        return attackingFighter;
    }

    public LWFighter GetPlayerTarget()
	{
		return player.Target;
	}
	
	public LWFighter GetPlayerSelectedTarget()
	{
		return player.SelectedTarget;
	}

	public LWFighter GetWolf()
	{
		return wolf;
	}

	public bool IsPlayerTarget(LWFighter enemy)
	{
		return player.Target == enemy;
	}

	public LWFighter GetFirstAvailableEnemy()
	{
		// Scans slots in index order and returns the first live occupant.
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy != null && !lineup.enemiesSpawnPoints[i].enemy.IsDead()) {
				return lineup.enemiesSpawnPoints[i].enemy;
			}
		}
		return null;
	}

	public void ShowPlayerTargetGui()
	{
		foreach (var enemy in enemies)
		{
			if (player.Target != enemy)
			{
				enemy.OnSelected( false );
			}
			else
			{
				enemy.OnSelected( true );
			}
		}
	}

	/// <summary>
	/// Sets the attack time.
	/// </summary>
	private void SetAttackTime()
	{
		// Stores the current level time and then reselects the wait from the present lock holder.
		lastAttackTime = Time.timeSinceLevelLoad;
		RandomizeAttackWait();
	}

	public bool IsAttackWaitElapsed()
	{
		return globalWaitTimer >= attackWait;
	}

	public void RandomizeAttackWait()
	{
		// The choice is deterministic: the player gets the difficulty wait, and every other
		// holder, including the wolf and a null holder, gets afterEnemyAttackWait.
		attackWait = ( attackingFighter == player ) ? afterPlayerAttackWait : afterEnemyAttackWait;
	}

	/// <summary>
	/// Damages the target.
	/// </summary>
	/// <param name="target">Target.</param>
	/// <param name="damagePoints">Damage points.</param>
	public void DamageTarget(LWFighter target, float damagePoints = 0)
	{
		target.OnDamage(damagePoints);
	}

	/// <summary>
	/// Damages the fighter.
	/// </summary>
	/// <param name="fighter">Fighter.</param>
	/// <param name="damagePoints">Damage points.</param>
	public void DamageFighter( LWFighter fighter, float damagePoints = 0 )
	{
		fighter.OnDamage(damagePoints);
	}

	/// <summary>
	/// Damages the target and its middle one.
	/// </summary>
	/// <param name="middleTarget">Middle target.</param>
	/// <param name="damagePoints">Damage points.</param>
	public void DamageArea(LWFighter middleTarget, float damagePoints = 0)
	{
		// The middle target itself is not damaged here. A target in slot 0 damages slots 1 and 2;
		// any other index, including -1, damages slot 0. At least three spawn points are needed.
		int index = GetEnemySpawnPointIndex(middleTarget);
		if (index == 0) {
			LWEnemySpawnPoint spawnPoint = lineup.enemiesSpawnPoints[1];
			if (spawnPoint.enemy != null) {
				spawnPoint.enemy.OnDamage(damagePoints);
			}
			spawnPoint = lineup.enemiesSpawnPoints[2];
			if (spawnPoint.enemy != null) {
				spawnPoint.enemy.OnDamage(damagePoints);
			}
		}
		else {
			LWEnemySpawnPoint spawnPoint = lineup.enemiesSpawnPoints[0];
			if (spawnPoint.enemy != null) {
				spawnPoint.enemy.OnDamage(damagePoints);
			}
		}
	}

	public IEnumerator DamageAll( LWFighter attacker, float damagePoints, float waitingSeconds ) 
	{
		var enemiesInRow = GetEnemiesInRow();
		// Enemies are hit in row order (slot 2, then 0, then 1), with a pause in scaled time after
		// each hit. Each entry is cast to LWEnemy.
		foreach (LWEnemy enemy in enemiesInRow)
		{
			if (enemy != null)
			{
				enemy.OnDamage(damagePoints);
				yield return new WaitForSeconds(waitingSeconds);
			}
		}
	}

	/// <summary>
	/// Damages the attacker's target and every other enemy.
	/// </summary>
	/// <param name="attacker">Attacker.</param>
	/// <param name="damagePoints">Damage points.</param>
	public void DamageTargetAndAllies(LWFighter attacker, float damagePoints)
	{
		// The attacker's target is hit first, then each entry of the enemy list except the
		// attacker.
		attacker.Target.OnDamage(damagePoints);
		foreach (var c in enemies)
		{
			LWEnemy e = (LWEnemy)c;
			if (e != attacker)
			{
				e.OnDamage(damagePoints);
			}
		}
	}

	/// <summary>
	/// Sends OnPostDamage to target.
	/// </summary>
	/// <param name="target">Target.</param>
	public void PostDamageTarget(LWFighter target)
	{
		target.OnPostDamage();
	}

	/// <summary>
	/// Sends OnPostDeath to target.
	/// </summary>
	/// <param name="target">Target.</param>
	public void PostDeathTarget(LWFighter target)
	{
		target.OnPostDeath();
	}

	public void NotifyAttackToFighter(LWFighter fighter, AttackData attackData )
	{
		fighter.OnAttackNotification(attackData);
	}

	public void NotifyAttackToAreaTarget(LWFighter middleTarget, AttackData attackData )
	{
		// Uses the same slot mapping as DamageArea, but sends an attack notification instead of
		// damage.
		int index = GetEnemySpawnPointIndex(middleTarget);
		if (index == 0) {
			LWEnemySpawnPoint spawnPoint = lineup.enemiesSpawnPoints[1];
			if (spawnPoint.enemy != null) {
				NotifyAttackToFighter(spawnPoint.enemy, attackData);
			}
			spawnPoint = lineup.enemiesSpawnPoints[2];
			if (spawnPoint.enemy != null) {
				NotifyAttackToFighter(spawnPoint.enemy, attackData);
			}
		}
		else {
			LWEnemySpawnPoint spawnPoint = lineup.enemiesSpawnPoints[0];
			if (spawnPoint.enemy != null) {
				NotifyAttackToFighter(spawnPoint.enemy, attackData);
			}
		}
	}

	public void NotifyAttackToAllEnemies(AttackData attackData )
	{
		foreach (var enemy in enemies)
		{
			NotifyAttackToFighter(enemy, attackData);
		}
	}

	public void ApplySunderArmorToTarget(LWFighter attacker)
	{
		attacker.Target.ApplySunderArmor();
	}

	public void NotifyTarget(LWFighter attacker, string message)
	{
		attacker.Target.OnNotification(message);
	}

	public void NotifyFighter(LWFighter fighter, string message, LWFighter sender = null)
	{
		fighter.OnNotification(message, sender);
	}

	public void NotifyAllEnemies(string message)
	{
		foreach( var enemy in enemies)
		{
			enemy.OnNotification( message );
		}
	}

	public void ShowEnemiesHiddenBars( bool show )
	{
		foreach (var enemy in enemies)
		{
			enemy.ShowHiddenBars( show );
		}
	}

	public void ApplyDebuffToAllEnemies(BuffId type)
	{
		foreach (var enemy in enemies)
		{
			enemy.ApplyDebuff(type, true);
		}
	}

	public void ApplyDebuffToAllies( LWFighter attacker, BuffId type )
	{
		foreach( var enemy in enemies )
		{
			if( enemy != attacker )
			{
				enemy.ApplyDebuff( type, true );
			}
		}
	}

	public void ApplyDebuffToTarget( LWFighter attacker, BuffId type )
	{
		attacker.Target.ApplyDebuff(type, true);
	}

	public void ApplyDebuffToFighter( LWFighter fighter, BuffId type )
	{
		// Applies the debuff only if the fighter is in the enemy list, so the player or the wolf
		// passed here receive nothing.
		foreach( var enemy in enemies )
		{
			if( enemy == fighter )
			{
				enemy.ApplyDebuff( type, true );
			}
		}
	}

	public void ApplyBuffToFighter( LWFighter fighter, BuffId type )
	{
		foreach( var enemy in enemies )
		{
			if( enemy == fighter )
			{
				enemy.ApplyBuff( type, true );
			}
		}
	}

	public int EnemyActiveDebuffCount( BuffId buffId )
	{
		int count = 0;
		foreach (var enemy in enemies)
		{
			if (enemy.HasActiveDebuff(buffId))
			{
				++count;
			}
		}
		return count;
	}

	public bool EnemiesHaveActiveDebuffs()
	{
		foreach (var enemy in enemies)
		{
			// A non-null Behaviour also counts as an active debuff here.
			if (enemy.ActiveDebuffs.Count > 0 || enemy.Behaviour!=null)
			{
				return true;
			}
		}
		return false;
	}

	public bool CanFighterForceAttack( LWFighter attacker )
	{
		foreach (var enemy in enemies)
		{
			// Uses the same condition as ForceEnemiesAttack: an enemy other than the attacker, of
			// lower grade than the attacker, that can run a forced attack.
			if (enemy != attacker && attacker.HasHigherGrade(enemy) && enemy.CanFighterExecuteForcedAttack() )
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// /////////////////////// SPECIAL COMBAT SESSIONS - BEGIN ///////////////////////////////////
	/// </summary>
	
	public void AddSpecialCombatSession(LWCombatSession specialCombatSession, BuffId ambientBuff)
	{
		// Instantiating a copy keeps the edits below, such as the ambient buff added to
		// initialBuffs, off the source session.
		LWCombatSession tempCombatSession = Instantiate(specialCombatSession) as LWCombatSession;
		
		foreach (LWEnemyWave enemyWave in tempCombatSession.enemyWaves)
		{	
			enemyWave.MakeWriteable(true);
			foreach (var c in enemyWave.enemies)
			{
				if (c != null)
				{
					if (ambientBuff != BuffId.NONE)
						c.initialBuffs.Add(ambientBuff);
					
					// Counters and totalEnemies are added to rather than reset, so enemies still
					// left from the previous session keep counting toward the end of the combat.
					EnemyCounter counter = GetEnemyCounter(c.EnemyType);
					if (counter == null)
					{
						counter = new EnemyCounter(c.EnemyType);
						enemiesCounters.Add(counter);
					}
					counter.counter++;
				}
			}
		}

		foreach (EnemyCounter c in enemiesCounters)
		{
			Log.LogInfo("{0}: {1}\n", c.enemyType.ToString(), c.counter);
		}

		// The wave index and timer restart for the new session. The enemy queue is kept, and
		// mainCombatSession is unchanged.
		elapsedSessionTime = 0;
		currentWaveIndex = 0;
		currentWave = tempCombatSession.enemyWaves[0];
		
		for (int i = 0; i < tempCombatSession.enemyWaves.Count; i++)
		{
			foreach (var c in tempCombatSession.enemyWaves[i].enemies)
			{
				if (c != null)
					totalEnemies++;
			}
		}
		
		canActivateNextWave = false;
		
		combatSession = tempCombatSession;
		
		// Tries to spawn at once, so a wave with delay 0 is queued in this same call.
		TryInstantiateWave();
	}
	
	/// <summary>
	/// /////////////////////// SPECIAL COMBAT SESSIONS - END ///////////////////////////////////
	/// </summary>
	
	private void ApplyCurrentWave()
	{
		// Queues each non-null entry with its wave index, which TryInstantiateEnemies uses as the
		// slot for position-dependent enemies.
		for (int i = 0; i < currentWave.enemies.Count; i++)
		{
			if (currentWave.enemies[i] == null)
			{
				Log.LogWarning("{0}.enemyWave[{1}].enemy[{2:D}] is null", combatSession.name, currentWaveIndex, i);
			}
			else
			{
				// We enqueue them to instantiate them when needed (ie. when the slot they belong to is free)
				enemyQueue.Add(new QueuedEnemy(currentWave.enemies[i], i, currentWave.positionIndependent[i]));
			}
		}
	}

	private void NextWave()
	{
		currentWaveIndex++;
		// After the last wave, currentWave becomes null. AllEnemiesInstantiated and
		// CanActivateNextWave both treat null as having no more waves.
		if (currentWaveIndex < combatSession.enemyWaves.Count) {
			currentWave = combatSession.enemyWaves[currentWaveIndex];
		}
		else {
			// Wait until player to face last enemy
			currentWave = null;
		}
	}

	private void TryInstantiateWave()
	{
		// Once elapsed currentWave.delay, apply current wave and select another one as current
		if (currentWave != null && elapsedSessionTime >= currentWave.delay)
		{
			ApplyCurrentWave();
			NextWave();
			elapsedSessionTime = 0;
		}
		else if (canActivateNextWave) {
			elapsedSessionTime += Time.deltaTime;
		}
			
		// Then instantiate enqueued enemies if not blocked waiting for another action to complete
		if (enemyQueue.Count > 0)
		{
			// Spawns first and then recomputes the flag, so the slots just filled are taken into
			// account.
			TryInstantiateEnemies();
			
			// For the first instantiated wave let's check whether to activate the next wave
			canActivateNextWave = CanActivateNextWave();
		}
	}

	private void TryInstantiateEnemies()
	{
		if (CanSpawnFighter())
		{
			// Fills at most one enemy per slot on each call. For each slot in order, it takes the
			// first queued enemy that fits, so earlier waves and lower indices come first.
			for (int i = 0; (i < lineup.enemiesSpawnPoints.Count) && (enemyQueue.Count > 0); i++)
			{
				QueuedEnemy nextEnemy = null;
				foreach (var e in enemyQueue)
				{
					if (lineup.enemiesSpawnPoints[i].enemy == null)
					{
						if ( e.positionIndependent || (!e.positionIndependent && e.waveIndex==i) ) 
						{
							nextEnemy = e;
							lastSpawnedEnemyPrototype = nextEnemy.enemy;
							break;
						}
					}
				}

				if (nextEnemy != null)
				{
					// This flag blocks techniques and defenses until the next Lock clears it.
					instantiatingEnemy = true;

					Vector3 spawnPosition = lineup.enemiesSpawnPoints[i].transform.position;
					GameObject enemyObject = Instantiate(Resources.Load(nextEnemy.enemy.PrefabString)) as GameObject;
					enemyObject.transform.parent = combatLocator;
					enemyObject.transform.position = spawnPosition;
					enemyObject.transform.localRotation = Quaternion.identity;
					
					LWFighter enemy = enemyObject.GetComponent<LWFighter>();
					lineup.enemiesSpawnPoints[i].enemy = enemy;

					enemies.Add(enemy);

					if (i == 0)   // Bottom spawn
					{
						// Slot 0 resets the middle point; each later spawn averages with the
						// running value. For example, x=0 at slot 0, then x=4 at slot 1, gives 2,
						// and then x=-2 at slot 2 gives 0.
						spawnedEnemiesMiddlePoint = spawnPosition;
					}
					else
					{
						spawnedEnemiesMiddlePoint = (spawnedEnemiesMiddlePoint + spawnPosition) * 0.5f;
					}

					// Target (first) spawned enemy
					if (player.Target == null || player.SelectedTarget == null)
					{
						player.SelectedTarget = player.Target = enemy;
					}

					LWArenaManager.cameraManager.playerCamera.ApplyBestSettings(true, !FirstWave);

					enemyQueue.Remove(nextEnemy);
					// The queue entry is removed and its prototype reference is dropped;
					// lastSpawnedEnemyPrototype still holds the prototype.
					nextEnemy.enemy = null;
				}
			}
		}
	}

	public EnemyStatePrototype GetEnemyStatePrototype()
	{
		return lastSpawnedEnemyPrototype;
	}

	public bool AllEnemiesInstantiated()
	{
		// True only when no wave is pending and the queue is empty. Spawned enemies may still be
		// alive.
		return (currentWave == null) && (enemyQueue.Count == 0);
	}

	public int GetEnemyCount()
	{
		int count = 0;
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy != null)
			{
				count++;
			}
		}
		return count;
	}

	public int GetFightingEnemyCount(EnemyType type)
	{
		int count = 0;
		foreach (var enemy in enemies)
		{
			if (enemy.GetType() == type)
			{
				count++;
			}
		}
		return count;
	}

	public float GetMaxEnemiesBoundarySize()
	{
		// Returns the diagonal of the local x/z bounding box of the occupied slots. With 0 or 1
		// occupants it returns 0. For example, points at (-2,0) and (2,1) give sqrt(16+1), about
		// 4.12.
		float minX = 0;
		float maxX = 0;
		float minZ = 0;
		float maxZ = 0;
		bool init = false;
		int count = 0;
		
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy != null)
			{
				Transform posX = lineup.enemiesSpawnPoints[i].transform;
				
				if ( ! init )
				{
					minX = maxX = posX.localPosition.x;
					minZ = maxZ = posX.localPosition.z;
					init = true;
				}
				
				if (posX.localPosition.x < minX) {
					minX = posX.localPosition.x;
				}
				else if (posX.localPosition.x > maxX) {
					maxX = posX.localPosition.x;
				}
				
				if (posX.localPosition.z < minZ) {
					minZ = posX.localPosition.z;
				}
				else if (posX.localPosition.z > maxZ) {
					maxZ = posX.localPosition.z;
				}
				
				count++;
			}
		}

		if (count == 0 || count == 1)
			return 0;
		
		Vector2 minPoint = new Vector2(minX, minZ);
		Vector2 maxPoint = new Vector2(maxX, maxZ);

		return Vector2.Distance(minPoint, maxPoint);
	}

	public Vector3 GetEnemiesMiddlePoint()
	{
		Vector3 middlePosition = Vector3.zero;
		int count = 0;
		
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy != null)
			{
				middlePosition += lineup.enemiesSpawnPoints[i].transform.position;
				count++;
			}
		}
		
		// Averages the world positions of the occupied slots. With none occupied, it falls back to
		// slot 0's position.
		if (count > 0) {
			return middlePosition / count;
		}
		else {
			return lineup.enemiesSpawnPoints[0].transform.position;
		}
	}
	
	private bool IsLineupEmpty()
	{
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy != null)
				return false;
		}
		return true;
	}

	private void FreeLineupSlot(LWFighter enemy)
	{
		for (int i = 0; i < lineup.enemiesSpawnPoints.Count; i++)
		{
			if (lineup.enemiesSpawnPoints[i].enemy == enemy)
			{
				lineup.enemiesSpawnPoints[i].enemy = null;
				// The camera settings are reapplied each time a slot is freed.
				LWArenaManager.cameraManager.playerCamera.ApplyBestSettings(true, true);
			}
		}
	}

	private void OnAllEnemiesKilled()
	{
		// The player gets OnWin before the throw moves the combat to Ending.
		player.gameObject.SendMessage("OnWin");
		throw new LWChangeStateException(ENDING);
	}

	private void NotifyLock(LWFighter locker)
	{
		// The player and the wolf are told first, then each enemy in list order.
		player.OnCombatLocked( locker );
		wolf.OnCombatLocked( locker );
		
		foreach (var enemy in enemies)
		{
			enemy.OnCombatLocked( locker );
		}
	}

	private void NotifyUnlock(LWFighter unlocker)
	{
		player.OnCombatUnlocked( unlocker );
		wolf.OnCombatUnlocked( unlocker );
		
		foreach( var enemy in enemies )
		{
			enemy.OnCombatUnlocked( unlocker );
		}
	}

	private LWFighter TryToPassLock(LWFighter unlocker)
	{
		LWFighter locker = null;
		
		// The lock is offered in priority order: player, then wolf, then enemies in list order.
		// The first fighter to accept takes it.
		if ( player.AcceptLockRequest( unlocker ) )
		{
			locker = player;
		}
		else if( wolf.AcceptLockRequest( unlocker ) )
		{
			locker = wolf;
		}
		else
		{
			foreach( var enemy in enemies )
			{
				if( enemy.AcceptLockRequest( unlocker ) )
				{
					locker = enemy;
					break;
				}
			}
		}
		
		return locker;
	}

	public bool CanFinishingBeExecuted( EnemyType type )
	{
		// Requires that the wolf is not the lock holder, that exactly one enemy of the type
		// remains (unspawned ones included), and that both the player and the player's target
		// allow a finishing move. The type must have a counter.
		bool canBeExecuted = ( attackingFighter != wolf ) && ( GetEnemyCounter(type).counter == 1 ) && player.CanFinishingBeExecuted();
		
		canBeExecuted = canBeExecuted && player.Target.CanFinishingBeExecuted();
		
		return canBeExecuted;
	}

	public LWItemTechnique GetTechniqueFromTarget( LWFighter attacker, LWItemTechniqueTags techniqueTag )
	{
		return attacker.Target.GetTechniqueFromTarget( techniqueTag );
	}
	
	public LWItemTechnique GetTechniqueFromFighter( LWFighter fighter, LWItemTechniqueTags techniqueTag )
	{
		return fighter.GetTechniqueFromTarget( techniqueTag );
	}

	public int GetRemainingEnemiesCount(EnemyType type)
	{
		foreach (EnemyCounter counter in enemiesCounters)
		{
			if (counter.enemyType == type)
			{
				return counter.counter;
			}
		}
		// Returns -1 for a type that appears in no session, which is different from 0 for a type
		// that has been fully killed.
		return -1;
	}

	public void ForceEnemiesAttack( LWFighter attacker )
	{
		foreach (LWEnemy enemy in enemies)
		{
			if (enemy != attacker && attacker.HasHigherGrade(enemy) && enemy.CanFighterExecuteForcedAttack() )
			{
				NotifyFighter( enemy, "WaitForAttack" );
			}
		}
	}

	public void ShowEnemiesGui()
	{
		foreach (var enemy in enemies)
		{
			enemy.ShowGui();
		}
	}

	public void HideEnemiesGui()
	{
		foreach (var enemy in enemies)
		{
			enemy.HideGui();
		}
	}

	public void MixUpEnemies(bool changeLastPosition)
	{
		List<int> oldPositions = new List<int>();
		List<int> newPositions = new List<int>();
		
		for ( int i=0; i < 3; i++)
		{ 
			oldPositions.Add(i);
		}
		
		// Builds a random permutation of 0 to 2 by picking one of three, then one of the remaining
		// two, then taking the last; each of the six orders is equally likely.
		newPositions.Add(oldPositions[UnityEngine.Random.Range(0, oldPositions.Count)]);
		oldPositions.Remove(newPositions[0]);
		newPositions.Add(oldPositions[UnityEngine.Random.Range(0, oldPositions.Count)]);
		oldPositions.Remove(newPositions[1]);
		newPositions.Add(oldPositions[0]);
		
		LWFighter[] enemiesInRow = GetEnemiesInRow();

		// Records which slot holds the player's target before the shuffle. Afterwards, the player
		// retargets to whoever ends up in that slot.
		int lookAtIndex = GetEnemySpawnPointIndex(player.Target);
		
		for ( int i = 0; i < enemiesInRow.Length; i++ )
		{
			// Row entry i moves to slot newPositions[i] and turns to face its own target at the
			// same height. All three row entries and their targets must be non-null.
			lineup.enemiesSpawnPoints[newPositions[i]].enemy = enemiesInRow[i];
			enemiesInRow[i].SpawnPoint = lineup.enemiesSpawnPoints[newPositions[i]];
			
			enemiesInRow[i].transform.position = lineup.enemiesSpawnPoints[newPositions[i]].transform.position;
			enemiesInRow[i].transform.localRotation = Quaternion.identity;

			Vector3 pos = enemiesInRow[i].Target.transform.position;
			pos.y = enemiesInRow[i].transform.position.y;
			enemiesInRow[i].transform.LookAt(pos);
		}
		
		LWFighter enemy = lineup.enemiesSpawnPoints[lookAtIndex].enemy;
		
		player.Target = enemy;
		player.SelectedTarget = enemy;
	}

	public void OnCombatFinished()
	{
		try {
			(currentState as LWCombatManagerState).OnCombatFinished();
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}

	public void Lock(LWFighter fighter)
	{
		try {
			// instantiatingEnemy is cleared before forwarding in every state, so any Lock call
			// ends the spawn block.
			instantiatingEnemy = false;
			(currentState as LWCombatManagerState).Lock(fighter);
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}
	
	public void Unlock(LWFighter fighter)
	{
		try {
			(currentState as LWCombatManagerState).Unlock(fighter);
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}
	
	public void OnEnemyDeath(LWFighter enemy)
	{
		try {
			(currentState as LWCombatManagerState).OnEnemyDeath(enemy);
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}
	
	public void OnEnemySpawned(LWFighter enemy)
	{
		try {
			(currentState as LWCombatManagerState).OnEnemySpawned(enemy);
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}

	public void OnEnemyClicked(LWFighter enemy)
	{
		(currentState as LWCombatManagerState).OnEnemyClicked( enemy );
	}
	
	protected override void Update()
	{
		// Each frame runs the current state's OnUpdate, and any thrown change becomes a
		// transition.
		try {
			(currentState as LWCombatManagerState).OnUpdate();
		} catch (LWChangeStateException e) {
			StateTransition(e.GetNextState());
		}
	}
}
