/// <summary>
/// Scatters a set of debris objects with random physics impulses, then dissolves and destroys them;
/// it also holds the handler methods of two enemy types. Awake gives each piece a Rigidbody and
/// disables the component, so Update does nothing until Fire detaches and pushes the pieces,
/// records the fire time and re-enables it. After lifeTime has passed, Update starts a fade on the
/// DissolveAnimator and destroys everything once the fade reports Done. The handler classes keep no
/// loop of their own: each method reads or sets state on the inherited enemy and on the shared
/// combat manager.
/// </summary>
public class LWDebrisExplosion : UnityEngine.MonoBehaviour {
    private float fireTime;
    public UnityEngine.GameObject[] debrises;
    private UnityEngine.Vector3 direction;
    private DissolveAnimator dissolveAnimator;
    private bool toBeDestroyed;
    public float minForce = 10f;
    public float maxForce = 20f;
    /// <summary>
    /// Update only checks expiry when lifeTime is above -1, so the default -1 keeps the pieces
    /// forever, while 0 or more makes them expire.
    /// </summary>
    public float lifeTime = -1f;
    public bool randomDebrisPosition = true;
    public LWDebrisExplosion() {
    }
    private void Awake() {
        dissolveAnimator = base.GetComponent<DissolveAnimator>();
        foreach (UnityEngine.GameObject debris in debrises) {
            debris.AddComponent<UnityEngine.Rigidbody>();
        }
        toBeDestroyed = false;
        // Staying disabled keeps Update from measuring lifeTime against an unset fireTime.
        base.enabled = false;
    }
    private void Start() {
        System.Collections.Generic.List<UnityEngine.Renderer> renderers = new System.Collections.Generic.List<UnityEngine.Renderer>();
        for (int i = 0; i < debrises.Length; i++) {
            renderers.Add(debrises[i].renderer);
        }
        // The animator receives every piece's renderer so one fade covers all of them, not this
        // object's own renderer.
        dissolveAnimator.SetRenderers(renderers);
    }
    private void Update() {
        // Example: with lifeTime 3 and Fire at 10 s, from 13 s on FadeOut is called once (state
        // NotStarted), other states are waited out, and Done triggers destruction.
        if (lifeTime > -1f && UnityEngine.Time.timeSinceLevelLoad - fireTime >= lifeTime) {
            if (dissolveAnimator != null) {
                switch (dissolveAnimator.state) {
                case DissolveAnimator.State.NotStarted:
                    dissolveAnimator.FadeOut();
                    break;
                case DissolveAnimator.State.Done:
                    toBeDestroyed = true;
                    break;
                }
            } else {
                toBeDestroyed = true;
            }
        }
        if (toBeDestroyed) {
            // Fire unparents the pieces, so destroying this object alone would leave them in the
            // scene.
            foreach (UnityEngine.GameObject debris in debrises) {
                UnityEngine.Object.Destroy(debris);
            }
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
    public void Fire(UnityEngine.Vector3 direction) {
        UnityEngine.Vector3 force;
        UnityEngine.Vector3 offset = UnityEngine.Vector3.zero;
        direction = direction.normalized;
        foreach (UnityEngine.GameObject debris in debrises) {
            debris.transform.parent = null;
            // With random positions each piece gets its own upward direction (y 1 to 2, x and z -1
            // to 1), normalized, and is placed one unit from this object along it; otherwise every
            // piece shares the passed direction and keeps its position.
            if (randomDebrisPosition) {
                direction.x = UnityEngine.Random.Range(-1f, 1f);
                direction.y = UnityEngine.Random.Range(1f, 2f);
                direction.z = UnityEngine.Random.Range(-1f, 1f);
                direction.Normalize();
                debris.transform.position = base.transform.position + direction * 1f;
            }
            force = direction;
            force.x += UnityEngine.Random.Range(-0.1f, 0.1f);
            // The vertical part is replaced rather than jittered, so the push stays near
            // horizontal: direction (0.6, 0.8, 0) can become about (0.6, 0.1, 0), which normalizes
            // to roughly (0.99, 0.16, 0) before scaling by a random force between minForce and
            // maxForce.
            force.y = UnityEngine.Random.Range(-0.1f, 0.3f);
            force.z += UnityEngine.Random.Range(-0.1f, 0.1f);
            force = force.normalized * UnityEngine.Random.Range(minForce, maxForce);
            // Applying the impulse up to 0.6 units off each piece's position gives it spin as well
            // as travel.
            offset.x = UnityEngine.Random.Range(-0.6f, 0.6f);
            offset.y = UnityEngine.Random.Range(-0.6f, 0.6f);
            offset.z = UnityEngine.Random.Range(-0.6f, 0.6f);
            // Clearing velocity first makes the impulse alone decide the motion.
            debris.rigidbody.velocity = UnityEngine.Vector3.zero;
            debris.rigidbody.AddForceAtPosition(force, debris.transform.position + offset, UnityEngine.ForceMode.Impulse);
        }
        fireTime = UnityEngine.Time.timeSinceLevelLoad;
        base.enabled = true;
    }
}
public class LWDoomWolfHandlers : LWEnemyHandlers {
    public UnityEngine.Renderer eyesRenderer;
    /// <summary>
    /// Renderer.material yields a per-renderer instance, so glow changes affect only this wolf's
    /// eyes.
    /// </summary>
    private UnityEngine.Material eyesMaterial;
    public UnityEngine.AnimationCurve eyesGlowAnimation;
    public float eyesGlowEndValue;
    public float eyesGlowSeconds;
    private float eyesGlowStartValue;
    private UnityEngine.Vector3 idlePosition;
    public LWDoomWolfHandlers() {
    }
    private void OnDestroy() {
        // The damage event is static, so a subscription left by StartProtectGoTo would otherwise
        // keep calling this destroyed handler.
        LWEnemy.OnEnemyDamageEvent -= DamageOnProtect;
    }
    private void Awake() {
        base.Awake();
        eyesMaterial = eyesRenderer.material;
        eyesGlowStartValue = eyesMaterial.GetFloat("_Emission");
    }
    private void Start() {
        base.Start();
    }
    private void ShowSlashOnDamage() {
    }
    private void ActivateClawFx(int clawDir) {
        SkirmishData skirmishData = enemy.Target.skirmishData;
        if (skirmishData.defenseData.responseType == AttackResponseType.DAMAGE) {
            enemy.GetGfx("Claw_FX").GetComponent<ClawFx>().Show(clawDir);
            enemy.ActivateGfx("Claw_FX");
        }
    }
    private void CanHowl() {
        foreach (LWFighter fighter in LWArenaManager.combatManager.GetAllEnemies()) {
            // The special technique is allowed as soon as one doom wolf, this one included, has no
            // active HOWL buff and no STUNNED behaviour.
            if (fighter.GetType() == EnemyType.DOOM_WOLF && !fighter.HasActiveBuff(BuffId.HOWL) && !fighter.HasBehaviour(BuffId.STUNNED)) {
                enemy.canExecuteSpecialTechnique = true;
                return;
            }
        }
        enemy.canExecuteSpecialTechnique = false;
    }
    private void EndHowl() {
        foreach (LWFighter fighter in LWArenaManager.combatManager.GetAllEnemies()) {
            if (fighter.GetType() == EnemyType.DOOM_WOLF && !fighter.HasActiveBuff(BuffId.HOWL) && !fighter.HasBehaviour(BuffId.STUNNED)) {
                // Every wolf meeting the same test as CanHowl receives HOWL, then the technique
                // ends.
                LWArenaManager.combatManager.ApplyBuffToFighter(fighter, BuffId.HOWL);
            }
        }
        enemy.FinishTechnique();
    }
    private void OnRageSet(LWFighter.OnSetHandlerArgs args) {
        base.StartCoroutine(GlowEyes(true));
        base.GetComponent<FrenzyFx>().StartFrenzyFx(0);
        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
        LWCombatBehaviour behaviour = (object)args.buff as LWCombatBehaviour;
        // The rage enter animation plays first; its end callback returns the wolf to idle.
        enemy.animationSequence.CrossFade(behaviour.onEnterAnimation, OnRageEnterAnimationEnded, (AnimationSequence)null);
    }
    private void OnRageEnterAnimationEnded() {
        enemy.PlayIdleAnimation(true);
    }
    private System.Collections.IEnumerator GlowEyes(bool turnOn) {
        float timer = 0f;
        float startGlow = turnOn ? eyesGlowStartValue : eyesGlowEndValue;
        float endGlow = turnOn ? eyesGlowEndValue : eyesGlowStartValue;
        // The frame is yielded before the timer grows, so the first value is set a frame later and
        // the last step can overshoot: with 0.5 s and 0.2 s frames the curve is read at 0.4, 0.8
        // and 1.2. With eyesGlowSeconds at 0 nothing changes.
        while (timer < eyesGlowSeconds) {
            yield return null;
            timer += UnityEngine.Time.deltaTime;
            eyesMaterial.SetFloat("_Emission", UnityEngine.Mathf.Lerp(startGlow, endGlow, eyesGlowAnimation.Evaluate(timer / eyesGlowSeconds)));
        }
    }
    private void StartQuick() {
        if (enemy.HasBehaviour(BuffId.RAGE)) {
            // Rage is removed at the next idle start; UnsetRage unsubscribes itself so it runs
            // only once.
            enemy.OnIdleAnimationStart += UnsetRage;
        }
    }
    private void UnsetRage() {
        enemy.OnIdleAnimationStart -= UnsetRage;
        enemy.UnsetBehaviour(enemy.Behaviour, true);
    }
    private void OnRageUnset() {
        base.StartCoroutine(GlowEyes(false));
        base.GetComponent<FrenzyFx>().EndFrenzyFx();
    }
    private void OnHowlSet(LWFighter.OnSetHandlerArgs args) {
        enemy.PlaySound("sfx_debuff_enhanced_agility");
        enemy.ActivateGfx(args.buff.gfxDescriptors[0].gfx);
        enemy.GetGfx(args.buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = true;
    }
    private void OnHowlUnset(LWBuff buff) {
        // The glow objects are found through the currently active HOWL buff, while the idle effect
        // is switched off on the passed buff's gfx.
        enemy.DeactivateAllGfx(enemy.GetActiveBuffByType(BuffId.HOWL).gfxDescriptors[0].gfx);
        enemy.GetGfx(buff.gfxDescriptors[0].gfx).GetComponent<EnableOnIdleFx>().enabled = false;
    }
    private void EndBiteGoTo() {
        enemy.StartTechnique(enemy.currentTechnique.ChildTechniques[0], false, true);
    }
    private void EndProtectGoTo() {
        // The wolf snaps to spawn point 0 plus its offset and skips the crossfade to idle.
        base.transform.position = LWArenaManager.combatManager.GetEnemySpawnPoint(0).position;
        base.transform.localPosition += enemy.offset;
        enemy.crossfadeToIdle = false;
        enemy.FinishTechnique();
        Log.LogInfo("WOLF END PROTECT GO TO", new object[0]);
    }
    private void StartProtectGoTo() {
        // Damage during the protect move is caught through the static event; the current position
        // is kept for the later return.
        LWEnemy.OnEnemyDamageEvent += DamageOnProtect;
        idlePosition = base.transform.position;
    }
    private void DamageOnProtect(LWFighter enemyDamaged) {
        // Only damage to this wolf counts; it snaps to spawn point 0 and unsubscribes. A
        // non-mortal hit waits for idle before returning, a mortal one only notifies the enemy at
        // index 0.
        if (enemy == enemyDamaged) {
            enemy.crossfadeToIdle = true;
            base.transform.position = LWArenaManager.combatManager.GetEnemySpawnPoint(0).position;
            base.transform.localPosition += enemy.offset;
            LWEnemy.OnEnemyDamageEvent -= DamageOnProtect;
            if (!enemy.skirmishData.defenseData.isMortalAttack) {
                enemy.OnIdleAnimationStart += StartProtectBackInPosition;
            } else {
                LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetEnemyAtIndex(0), "StartProtectBackInPosition", null);
            }
        }
    }
    private void StartProtectBackInPosition() {
        enemy.OnIdleAnimationStart -= StartProtectBackInPosition;
        LWArenaManager.combatManager.NotifyFighter(LWArenaManager.combatManager.GetEnemyAtIndex(0), "StartProtectBackInPosition", null);
        base.StartCoroutine(PlayProtectBackInPositionAnimation());
    }
    private System.Collections.IEnumerator PlayProtectBackInPositionAnimation() {
        // After one frame the wolf goes back to the stored position and runs the Right protect
        // return at spawn index 1, the Left one otherwise.
        yield return null;
        if (LWArenaManager.combatManager.GetEnemySpawnPointIndex(enemy) == 1) {
            base.transform.position = idlePosition;
            enemy.StartTechnique(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DoomWolf_Protect_GoTo_Right).technique.ChildTechniques[0], false, true);
        } else {
            base.transform.position = idlePosition;
            enemy.StartTechnique(enemy.enemyState.GetSpecialTechnique(LWItemTechniqueTags.DoomWolf_Protect_GoTo_Left).technique.ChildTechniques[0], false, true);
        }
    }
    private void EndBiteBackInPosition() {
        enemy.StartTechnique(enemy.currentTechnique.BackInPositionTechnique, false, true);
    }
}
public class LWDrakkarHandlers : LWEnemyHandlers {
    public LWDrakkarHandlers() {
    }
    private void Awake() {
        base.Awake();
    }
    private void Start() {
        base.Start();
    }
    private void CanUseHorn() {
        // The horn is allowed only when this is the sole enemy and every enemy has been
        // instantiated.
        enemy.canExecuteSpecialTechnique = LWArenaManager.combatManager.GetEnemyCount() == 1 && LWArenaManager.combatManager.AllEnemiesInstantiated();
    }
    private void UseHorn() {
        LWArenaManager.combatManager.AddSpecialCombatSession(base.GetComponent<LWSpecialSession>().GetCombatSession(), enemy.GetActiveAmbientBuff());
    }
    private void CanForceAttack() {
        enemy.canExecuteSpecialTechnique = LWArenaManager.combatManager.CanFighterForceAttack(enemy);
    }
    private void ForceAttack() {
        LWArenaManager.combatManager.ForceEnemiesAttack(enemy);
    }
    private void CanUseExplosiveBomb() {
        // The two bomb checks are complementary around 0.5: an Amount of 0.4 allows the explosive
        // bomb, while 0.5 or more allows the stun bomb.
        enemy.canExecuteSpecialTechnique = LWArenaManager.combatManager.GetPlayer().GetHealth().Amount < 0.5f;
    }
    private void CanUseStunBomb() {
        enemy.canExecuteSpecialTechnique = LWArenaManager.combatManager.GetPlayer().GetHealth().Amount >= 0.5f;
    }
}
