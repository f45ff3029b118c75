/*
 * Equips and runs the player character in combat. ApplyEquipment builds each weapon from
 * playerState.Equipment on its mount point, registering the animations, sound banks, gfx and
 * cooldown objects for every technique it carries, then sets up the belt items and the outfit.
 * InitPlayerGui then binds the health, kai and endurance bars, the belt buttons and the ranged
 * weapon panel to the objects ApplyEquipment created, so it has to run after it. During a fight,
 * ExecuteTechnique selects the next state by throwing LWChangeStateException. ApplyTechnique
 * spends endurance and kai, taking any shortfall out of health, and plays the animation and camera
 * work. The QTE activators slow time and set executingQte, which keeps the current technique from
 * counting as complete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class LWPlayer : LWFighter
{
    public PlayerState playerState;

    private void ApplyEquipment()
    {
        // Each weapon gets one tag so it can be told apart later. The Sword of the Sun is still
        // instantiated while disabled, and only its GameObject is hidden.
        swordOfTheSun = InstantiateWeapon(playerState.Equipment.SwordOfTheSun, mountPoints.swordOfTheSunSlot, new[] { LWInteractiveWeapon.swordOfTheSunTag });
        swordOfTheSun.SetSoundBank(playerState.Equipment.SwordOfTheSun.SoundBankDesc);
        if (swordOfTheSunDisabled)
        {
            swordOfTheSun.gameObject.SetActive(false);
        }

        // The selectors start unselectable; EnableWeapons turns them on later. Each click goes to
        // OnWeaponSelected with the weapon as sender.
        gui.sosActionSelector.SetTarget(swordOfTheSun.transform);
        gui.sosActionSelector.SetClickAction(new EventHandler(this.OnWeaponSelected), swordOfTheSun);
        gui.sosActionSelector.Selectable = false;
        gui.kaiActionSelector.GetComponent<LWGameButton>().onClickMethod = new Action<LWGameButton>(this.OnKaiButtonPressed);
        mainWeapon = InstantiateWeapon(playerState.Equipment.MainWeapon, mountPoints.mainHand, new[] { LWInteractiveWeapon.mainWeaponTag });
        mainWeapon.SetSoundBank(playerState.Equipment.MainWeapon.SoundBankDesc);
        gui.weaponsActionSelector.SetTarget(mainWeapon.transform);
        gui.weaponsActionSelector.SetClickAction(new EventHandler(this.OnWeaponSelected), mainWeapon);
        gui.weaponsActionSelector.Selectable = false;
        Transform secondaryWeaponSlot;
        // A secondary weapon that uses the shield locator is mounted on the shield point, and any
        // other goes in the secondary hand.
        if (playerState.UseShieldLocator(playerState.Equipment.SecondaryWeapon))
        {
            secondaryWeaponSlot = mountPoints.shield;
        }
        else
        {
            secondaryWeaponSlot = mountPoints.secondaryHand;
        }
        secondaryWeapon = InstantiateWeapon(playerState.Equipment.SecondaryWeapon, secondaryWeaponSlot, new[] { LWInteractiveWeapon.secondaryWeaponTag });
        secondaryWeapon.SetSoundBank(playerState.Equipment.SecondaryWeapon.SoundBankDesc);
        // The defense technique is the last Defense-tagged off-hand technique in the list. When it
        // has child techniques, its last child is used instead. If none is tagged,
        // defenseTechnique keeps its previous value.
        foreach (LWItemTechnique technique in playerState.GetOffHandTechniques(playerState.Equipment.SecondaryWeapon))
        {
            if (technique.HasTag(LWItemTechniqueTags.Defense))
            {
                if (technique.ChildTechniques.Count == 0)
                {
                    defenseTechnique = technique;
                }
                else
                {
                    defenseTechnique = technique.ChildTechniques[technique.ChildTechniques.Count - 1];
                }
            }
        }

        // The ranged weapon is cast to LWInteractiveRangedWeapon, and the next lines use the
        // result without a null check, so the ranged prefab must carry that component.
        this.rangedWeapon = InstantiateWeapon(playerState.Equipment.RangedWeapon, mountPoints.rangedWeaponSlot, new[] { LWInteractiveWeapon.rangedWeaponTag }) as LWInteractiveRangedWeapon;
        this.rangedWeapon.SetSoundBank(playerState.Equipment.RangedWeapon.SoundBankDesc);

        // A scabbard weapon gets one projectile slot (knives) and a crossbow gets three (arrows,
        // poisoned, explosive). If neither tag is present, projectilesInfo is left as it was.
        if (this.rangedWeapon.weaponData.HasTag(ItemTag.Scabbard))
        {
            this.scabbard.gameObject.SetActive(true);
            this.projectilesInfo = new ProjectileInfo[1];
            this.projectilesInfo[0] = new ProjectileInfo();
            // The knife level comes from the weapon class, so a higher-class scabbard draws
            // higher-level knives from the equipment.
            this.projectilesInfo[0].projectile = playerState.Equipment.GetItem<LWProjectileItem>(ItemTag.Knife, playerState.Equipment.GetProjectileLevel(this.rangedWeapon.weaponData.WeaponClassId), false);
            this.projectilesInfo[0].count = playerState.Equipment.GetItemCount(ItemTag.Knife, playerState.Equipment.GetProjectileLevel(this.rangedWeapon.weaponData.WeaponClassId), false);
        }
        else if (this.rangedWeapon.weaponData.HasTag(ItemTag.CrossBow))
        {
            this.quiver.gameObject.SetActive(true);
            this.projectilesInfo = new ProjectileInfo[3];
            this.projectilesInfo[0] = new ProjectileInfo();
            // Only plain arrows follow the weapon's projectile level. Poisoned and explosive
            // arrows are always looked up at level 0.
            this.projectilesInfo[0].projectile = playerState.Equipment.GetItem<LWProjectileItem>(ItemTag.Arrow, playerState.Equipment.GetProjectileLevel(this.rangedWeapon.weaponData.WeaponClassId), false);
            this.projectilesInfo[0].count = playerState.Equipment.GetItemCount(ItemTag.Arrow, playerState.Equipment.GetProjectileLevel(this.rangedWeapon.weaponData.WeaponClassId), false);

            this.projectilesInfo[1] = new ProjectileInfo();
            this.projectilesInfo[1].projectile = playerState.Equipment.GetItem<LWProjectileItem>(ItemTag.PoisonedArrow, 0, false);
            this.projectilesInfo[1].count = playerState.Equipment.GetItemCount(ItemTag.PoisonedArrow, 0, false);

            this.projectilesInfo[2] = new ProjectileInfo();
            this.projectilesInfo[2].projectile = playerState.Equipment.GetItem<LWProjectileItem>(ItemTag.ExplosiveArrow, 0, false);
            this.projectilesInfo[2].count = playerState.Equipment.GetItemCount(ItemTag.ExplosiveArrow, 0, false);
        }

        SetRangedWeaponSelectorVisibility();
        LWItemContainer playerBeltSlots = playerState.Equipment.Belt;
        int numSlots = playerBeltSlots.Slots;
        // beltItemsObjects and beltTechniquesCooldown run parallel to the belt slots. An empty
        // slot adds null to both, so index i always matches slot i, and InitPlayerGui relies on
        // that.
        this.beltItemsObjects = new List<GameObject>();
        this.beltTechniquesCooldown = new List<LWTacticalCooldown>();
        for (int i = 0; i < numSlots; i++)
        {
            LWItem belt = playerBeltSlots.GetSlotContent(i);
            if (belt != null)
            {
                // Belt actions always use ClampForever, whatever their Loop flag says, so the last
                // frame is held when the clip ends.
                AddAnimations(belt.BeltAction.AnimationClips, UnityEngine.WrapMode.ClampForever);
                AddTechniqueGfx(belt.BeltAction);
                AddTechniqueSoundCues(belt.BeltAction);
                GameObject beltItemObject;
                // A belt item with no prefab path has no visible object; null is stored to keep
                // the index aligned.
                if (!string.IsNullOrEmpty(belt.PrefabPath))
                {
                    beltItemObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(Resources.Load("Items/Prefabs/" + belt.PrefabPath), Vector3.zero, Quaternion.identity);
                    // The item is parked in the main hand at zero offset and hidden until its belt
                    // action shows it.
                    beltItemObject.transform.parent = this.mountPoints.mainHand;
                    beltItemObject.transform.localPosition = Vector3.zero;
                    beltItemObject.transform.localRotation = Quaternion.identity;
                    beltItemObject.SetActive(false);
                }
                else
                {
                    beltItemObject = null;
                }
                this.beltItemsObjects.Add(beltItemObject);
                GameObject techniqueCooldown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown"));
                techniqueCooldown.transform.parent = this.transform;
                LWTacticalCooldown newTacticalCooldown = techniqueCooldown.GetComponent<LWTacticalCooldown>();
                newTacticalCooldown.technique = belt.BeltAction;
                // Cooldown time is set on the shared technique object from the item's main tag.
                // Any other holder of the same technique sees the new value.
                newTacticalCooldown.technique.CooldownTime = GetBeltCooldownTime(belt.MainTag);
                this.beltTechniquesCooldown.Add(newTacticalCooldown);
            }
            else
            {
                this.beltItemsObjects.Add(null);
                this.beltTechniquesCooldown.Add(null);
            }
        }

        ApplyOutfit();
    }

    private void InitPlayerGui()
    {
        // Everything below reads objects made in ApplyEquipment (beltTechniquesCooldown,
        // rangedWeapon, projectilesInfo), so that method must run first.
        this.gui.tacticalProgressBar.TacticalTime = this.tacticalTime;
        this.gui.healthBar.ConsumablePower = this.playerState.Health;
        this.gui.kaiBar.ConsumablePower = this.playerState.KaiPower;
        this.gui.enduranceBar.ConsumablePower = this.playerState.Endurance;
        LWBeltGui beltGui = this.gui.beltGui.GetComponent<LWBeltGui>();
        LWItemContainer playerBeltSlots = this.playerState.Equipment.Belt;
        int belSlots = playerBeltSlots.Slots;
        // The buttons are indexed by belt slot, so beltGui.beltButtons needs at least as many
        // entries as the belt has slots.
        for (int i = 0; i < belSlots; i++)
        {
            LWItem item = playerBeltSlots.GetSlotContent(i);
            if (item != null)
            {
                beltGui.beltButtons[i].item = item;
                // IsInCountdown is passed as the condition that enables the button; the cooldown
                // shown is the one created for the same slot.
                beltGui.beltButtons[i].Setup(this.beltTechniquesCooldown[i], new Action<LWGameButton>(this.OnBeltActionButtonPressed), new BeltButtonEnabledConditionDelegate(this.IsInCountdown));
            }
            else
            {
                beltGui.beltButtons[i].item = null;
            }
        }

        this.gui.SetBeltBag(this.playerState.Equipment.Belt);
        this.gui.kaiActionSelector.GetComponent<LWKaiButton>().Setup(this.kaiGlobalCooldown, new Action(this.KaiGlobalCooldownFinished));
        this.gui.rangedWeaponGui.Init(this.rangedWeapon.weaponData, this.projectilesInfo);
        this.gui.rangedWeaponGui.UpdateProjectileLevel();
        this.gui.rangedActionSelector.SetTarget(this.rangedWeapon.transform);
        this.gui.rangedActionSelector.SetClickAction(new EventHandler(this.OnWeaponSelected), this.rangedWeapon);
        this.gui.rangedActionSelector.Selectable = false;
        LWArenaManager.guiManager.powersWheel.endurance = this.playerState.Endurance;
        LWArenaManager.guiManager.powersWheel.kai = this.playerState.KaiPower;
    }

    /// <summary>
    /// Only one buff is removed, the first active one in this order: animal kinship, survival,
    /// weapon skill, camouflage. With both survival and camouflage active, only survival ends. For
    /// animal kinship, the wolf is sent away before the buff is removed.
    /// </summary>
    private void KaiGlobalCooldownFinished()
    {
        if (HasActiveBuff(BuffId.ANIMAL_KINSHIP))
        {
            ((LWWolf)LWArenaManager.combatManager.GetWolf()).Exit();
            RemoveBuff(GetActiveBuffByType(BuffId.ANIMAL_KINSHIP));
        }
        else if (HasActiveBuff(BuffId.SURVIVAL))
        {
            RemoveBuff(GetActiveBuffByType(BuffId.SURVIVAL));
        }
        else if (HasActiveBuff(BuffId.WEAPON_SKILL))
        {
            RemoveBuff(GetActiveBuffByType(BuffId.WEAPON_SKILL));
        }
        else if (HasActiveBuff(BuffId.CAMOUFLAGE))
        {
            RemoveBuff(GetActiveBuffByType(BuffId.CAMOUFLAGE));
        }
        this.gui.kaiActionSelector.GetComponent<LWKaiButton>().OnCoolDownComplete();
    }

    /// <summary>
    /// The weapon's modifiers are parented to the player's, and CreateWeaponTechniquesCooldown
    /// parents each technique's modifiers to the weapon's. That forms a chain from technique to
    /// weapon to player.
    /// </summary>
    private LWInteractiveWeapon InstantiateWeapon(LWWeapon weaponData, Transform parent, params string[] tags)
    {
        weaponData.ModifierManager.Parent = this.playerState.ModifierManager;
        // The logged path uses GetPrefabName, while the load below uses PrefabPath.
        Log.LogDebug("Combat/Weapons/Prefabs/" + weaponData.GetPrefabName());
        GameObject weaponPrefab = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Combat/Weapons/Prefabs/" + weaponData.PrefabPath));
        LWInteractiveWeapon weapon = weaponPrefab.GetComponent<LWInteractiveWeapon>();
        weapon.transform.parent = parent;
        weapon.transform.localPosition = Vector3.zero;
        weapon.transform.localRotation = Quaternion.identity;
        weapon.weaponData = weaponData;
        // Callers pass an explicit array, which C# hands straight to the params parameter, so one
        // tag is added per element.
        foreach (string tag in tags)
        {
            weapon.AddTag(tag);
        }

        // Animations, sound cues, cooldowns and gfx are registered for the weapon's techniques.
        // Sound cues cover only the main techniques; off-hand sound banks are not set up here.
        AddWeaponAnimations(weaponData);
        AddWeaponSoundCues(weaponData);
        CreateWeaponTechniquesCooldown(weapon);
        CreateWeaponTechniquesGfxs(weapon);
        return weapon;
    }

    private void AddWeaponSoundCues(LWWeapon weaponData)
    {
        List<LWItemTechnique> techniques = playerState.GetTechniques(weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            technique.InitSoundBank(this.headTransform);
        }
    }

    /// <summary>
    /// Mirror of AddWeaponSoundCues, releasing the same weapon's technique sound banks.
    /// </summary>
    private void DisposeWeaponSoundCues(LWWeapon weaponData)
    {
        List<LWItemTechnique> techniques = playerState.GetTechniques(weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            technique.DisposeSoundBank();
        }
    }

    /// <summary>
    /// Main and off-hand techniques and their overrides keep their own Loop flag. Dodge, parry and
    /// both counter-attack techniques are always added non-looping (ClampForever), and each may be
    /// null for this weapon.
    /// </summary>
    private void AddWeaponAnimations(LWWeapon weaponData)
    {
        List<LWItemTechnique> techniques = playerState.GetTechniques(weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            AddTechniqueAnimations(technique, technique.Loop);
        }

        List<LWItemTechnique> offHandTechniques = playerState.GetOffHandTechniques(weaponData);
        foreach (LWItemTechnique technique in offHandTechniques)
        {
            AddTechniqueAnimations(technique, technique.Loop);
        }

        LWItemTechnique dodgeTechnique = playerState.GetDodgeTechnique(weaponData);
        if (dodgeTechnique != null)
        {
            AddTechniqueAnimations(dodgeTechnique, false);
        }

        LWItemTechnique parryTechnique = playerState.GetParryTechnique(weaponData);
        if (parryTechnique != null)
        {
            AddTechniqueAnimations(parryTechnique, false);
        }

        LWItemTechnique clashTechnique = playerState.GetCounterAttackFromClashTechnique(weaponData);
        if (clashTechnique != null)
        {
            AddTechniqueAnimations(clashTechnique, false);
        }

        LWItemTechnique dodgeCounterAttackTechnique = playerState.GetCounterAttackFromDodgeTechnique(weaponData);
        if (dodgeCounterAttackTechnique != null)
        {
            AddTechniqueAnimations(dodgeCounterAttackTechnique, false);
        }

        foreach (LWItemTechnique overrideTechnique in playerState.GetParryOverrides(weaponData).Values)
        {
            AddTechniqueAnimations(overrideTechnique, overrideTechnique.Loop);
        }

        foreach (LWItemTechnique overrideTechnique in playerState.GetCounterAttackFromDodgeOverrides(weaponData).Values)
        {
            AddTechniqueAnimations(overrideTechnique, overrideTechnique.Loop);
        }
    }

    private void CreateWeaponTechniquesCooldown(LWInteractiveWeapon weapon)
    {
        // Main techniques fill the array first and off-hand techniques follow, so index i runs
        // across both lists. GetNumTechniques must be at least their combined count, or the index
        // goes past the array.
        int techniquesNum = playerState.GetNumTechniques(weapon.weaponData);
        weapon.techniquesCooldown = new LWTacticalCooldown[techniquesNum];
        int i = 0;
        List<LWItemTechnique> techniques = playerState.GetTechniques(weapon.weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            // Each technique's modifiers are parented to the weapon's before its cooldown object
            // is made.
            technique.ModifierManager.Parent = weapon.weaponData.ModifierManager;
            GameObject techniqueCooldown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown"));
            // Cooldown objects are children of the weapon, so they follow its transform.
            techniqueCooldown.transform.parent = weapon.transform;
            weapon.techniquesCooldown[i] = techniqueCooldown.GetComponent<LWTacticalCooldown>();
            weapon.techniquesCooldown[i].technique = technique;
            i++;
        }

        List<LWItemTechnique> offHandTechniques = playerState.GetOffHandTechniques(weapon.weaponData);
        foreach (LWItemTechnique technique in offHandTechniques)
        {
            technique.ModifierManager.Parent = weapon.weaponData.ModifierManager;
            GameObject techniqueCooldown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown"));
            techniqueCooldown.transform.parent = weapon.transform;
            weapon.techniquesCooldown[i] = techniqueCooldown.GetComponent<LWTacticalCooldown>();
            weapon.techniquesCooldown[i].technique = technique;
            i++;
        }
    }

    private void InstantiateKaiTechniquesUpdaters()
    {
        // One cooldown object per kai technique, in the order of playerState.KaiTechniques,
        // parented to the player.
        int consumablePowersNum = playerState.KaiTechniques.Length;
        this.kaiTechniquesCooldown = new LWTacticalCooldown[consumablePowersNum];
        int i = 0;
        foreach (LWItemTechnique technique in this.playerState.KaiTechniques)
        {
            GameObject techniqueCooldown = (GameObject)UnityEngine.Object.Instantiate(Resources.Load("Combat/Prefabs/TechniqueCooldown"));
            techniqueCooldown.transform.parent = this.transform;
            this.kaiTechniquesCooldown[i] = techniqueCooldown.GetComponent<LWTacticalCooldown>();
            this.kaiTechniquesCooldown[i].technique = technique;
            i++;
        }
    }

    private void CreateWeaponTechniquesGfxs(LWInteractiveWeapon weapon)
    {
        List<LWItemTechnique> techniques = playerState.GetTechniques(weapon.weaponData);
        foreach (LWItemTechnique technique in techniques)
        {
            AddTechniqueGfx(technique);
        }

        List<LWItemTechnique> offHandTechniques = playerState.GetOffHandTechniques(weapon.weaponData);
        foreach (LWItemTechnique technique in offHandTechniques)
        {
            AddTechniqueGfx(technique);
        }
    }

    /// <summary>
    /// Recurses into the back-in-position technique and every child, and each uses its own Loop
    /// flag rather than the parent's. Example: a non-looping attack whose child loops gets
    /// ClampForever for itself and Loop for the child.
    /// </summary>
    private void AddTechniqueAnimations(LWItemTechnique technique, bool loop)
    {
        Log.LogDebug("Adding technique {0} animation", technique.Name);
        UnityEngine.WrapMode mode = loop ? UnityEngine.WrapMode.Loop : UnityEngine.WrapMode.ClampForever;
        AddAnimations(technique.AnimationClips, mode);
        if (technique.BackInPositionTechnique != null)
        {
            AddTechniqueAnimations(technique.BackInPositionTechnique, technique.BackInPositionTechnique.Loop);
        }

        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            AddTechniqueAnimations(childTechnique, childTechnique.Loop);
        }

        // Camera clips take the wrap mode of this call, so camera and body clips of one technique
        // share looping behaviour.
        foreach (AnimationClip animationClip in technique.CameraAnimationClips)
        {
            animationClip.wrapMode = mode;
        }

        // The player camera is only given clips when the technique has any.
        if (technique.CameraAnimationClips.Length > 0)
        {
            playerCamera.AddAnimations(technique.CameraAnimationClips);
        }
    }

    /// <summary>
    /// Same recursion as AddTechniqueAnimations: the sound bank is attached at the head transform
    /// for the technique, its back-in-position technique and every child.
    /// </summary>
    private void AddTechniqueSoundCues(LWItemTechnique technique)
    {
        technique.InitSoundBank(this.headTransform);
        if (technique.BackInPositionTechnique != null)
        {
            AddTechniqueSoundCues(technique.BackInPositionTechnique);
        }

        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            AddTechniqueSoundCues(childTechnique);
        }
    }

    /// <summary>
    /// Releases sound banks down the same tree that AddTechniqueSoundCues walked.
    /// </summary>
    private void DisposeTechniqueSoundCues(LWItemTechnique technique)
    {
        technique.DisposeSoundBank();
        if (technique.BackInPositionTechnique != null)
        {
            DisposeTechniqueSoundCues(technique.BackInPositionTechnique);
        }

        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            DisposeTechniqueSoundCues(childTechnique);
        }
    }

    private void InitConsumablePowers()
    {
        // The updaters and the GUI bars in InitPlayerGui are given the same playerState power
        // objects.
        this.healthUpdater.ConsumablePower = this.playerState.Health;
        this.enduranceUpdater.ConsumablePower = this.playerState.Endurance;
        this.kaiUpdater.ConsumablePower = this.playerState.KaiPower;
    }

    private void AddTechniqueGfx(LWItemTechnique technique)
    {
        foreach (GfxDescriptor gfxDesc in technique.GfxDescs)
        {
            Log.LogDebug("Adding gfx " + gfxDesc.gfx);
            // Each locator name is resolved to a transform on this character, in the descriptor's
            // order, so emittersTransform[i] matches locatorsDescs[i].
            Transform[] emittersTransform = new Transform[gfxDesc.locatorsDescs.Count];
            for (int i = 0; i < emittersTransform.Length; i++)
            {
                emittersTransform[i] = GetGfxLocator(gfxDesc.locatorsDescs[i].name);
            }

            // Gfx are registered under the LONEWOLF type.
            this.gfxManager.AddGfx(gfxDesc.gfx, emittersTransform, gfxDesc.locatorsDescs, EnemyType.LONEWOLF);
        }

        // Recurses into back-in-position and child techniques, so a whole technique tree is
        // registered from its root.
        if (technique.BackInPositionTechnique != null)
        {
            AddTechniqueGfx(technique.BackInPositionTechnique);
        }

        foreach (LWItemTechnique childTechnique in technique.ChildTechniques)
        {
            AddTechniqueGfx(childTechnique);
        }
    }

    private void PlayDamageEffect()
    {
        // Heavy damage always plays the fixed blood splat effect; any other hit uses the
        // configurable damageFx.
        if (this.skirmishData.attackData.causeHeavyDamage)
        {
            this.ActivateGfx("Lonewolf_BloodSplat_fx");
        }
        else
        {
            this.ActivateGfx(this.damageFx);
        }
    }

    private void ApplyOutfit()
    {
        if (this.playerState.Equipment.Outfit == null)
        {
            Log.LogWarning("Lone Wolf is NAKED!");
        }
        else
        {
            // Every child of outfitGroup whose name differs from the equipped ArmorName is
            // destroyed, and the matching one is kept as outfitEquipped. Unity defers Destroy
            // until after the current update, so destroying children during the loop does not
            // disturb it.
            foreach (Transform outfitTransform in this.outfitGroup.transform)
            {
                if (outfitTransform.name != this.playerState.Equipment.Outfit.ArmorName)
                {
                    UnityEngine.Object.Destroy(outfitTransform.gameObject);
                }
                else
                {
                    this.outfitEquipped = outfitTransform;
                    // Material loading is optional: only outfits that carry an
                    // LWArmorMaterialLoader get it.
                    LWArmorMaterialLoader materialLoader = outfitTransform.GetComponent<LWArmorMaterialLoader>();
                    if (materialLoader != null)
                    {
                        materialLoader.LoadMaterial();
                    }
                }
            }
        }
    }

    private void CrossFadeToIdle()
    {
        this.animationSequence.CrossFade(this.playerState.IdleAnimation);
    }

    /// <summary>
    /// With resetTransform false, the object keeps its current local position and rotation values
    /// under the new parent.
    /// </summary>
    private void SetMountPoint(Transform objectTransform, Transform mountPoint, bool resetTransform = true)
    {
        objectTransform.parent = mountPoint;
        if (resetTransform)
        {
            objectTransform.localPosition = Vector3.zero;
            objectTransform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Reports whether any other object in telekinesisObjects links to this throwable. An object
    /// only linked to itself does not count.
    /// </summary>
    private bool IsTelekinesisObjectLinked(LWTelekinesisThrowable throwable)
    {
        foreach (LWTelekinesisThrowable other in this.telekinesisObjects)
        {
            if (throwable != other && other.HasLinkedThrowable(throwable))
            {
                return true;
            }
        }

        return false;
    }

    private void InitTelekinesisObjects()
    {
        foreach (LWTelekinesisThrowable telekinesisObject in this.telekinesisObjects)
        {
            telekinesisObject.thrower = this.gameObject;
            // Only throwables that no other object links to compute their own selector transform.
            if (!IsTelekinesisObjectLinked(telekinesisObject))
            {
                telekinesisObject.ComputeSelectorTransform();
            }
        }
    }

    private void EnableTelekinesisObjects()
    {
        foreach (LWTelekinesisThrowable telekinesisObject in this.telekinesisObjects)
        {
            // Null entries and throwables without a selector transform are skipped. Each remaining
            // one gets a generic selector that calls back into that throwable.
            if (telekinesisObject != null && telekinesisObject.SelectorTransform != null)
            {
                gui.ShowGenericSelector(telekinesisObject.SelectorTransform, new EventHandler(telekinesisObject.OnThrowableSelected));
            }
        }
    }

    private void SetTelekinesisObjectsTarget()
    {
        foreach (LWTelekinesisThrowable telekinesisObject in this.telekinesisObjects)
        {
            if (telekinesisObject != null)
            {
                // Every throwable aims at the current target's head position as it is at call
                // time, so this must be called again if the target moves.
                telekinesisObject.TargetPosition = target.headTransform.position;
            }
        }
    }

    private void DisableTelekinesisObjects()
    {
        gui.HideAllGenericSelectors();
    }

    private void EnableWeapons()
    {
        gui.weaponsActionSelector.Selectable = true;
        gui.rangedActionSelector.Selectable = true;
        // While the Sword of the Sun is disabled its selector is never touched, so it stays
        // unselectable as ApplyEquipment left it.
        if (!swordOfTheSunDisabled)
        {
            gui.sosActionSelector.Selectable = true;
        }

        this.gui.kaiActionSelector.GetComponent<LWKaiButton>().MakeActive(true);
    }

    private void DisableWeapons()
    {
        UnselectAllItems();
        gui.weaponsActionSelector.Selectable = false;
        gui.rangedActionSelector.Selectable = false;
        if (!swordOfTheSunDisabled)
        {
            gui.sosActionSelector.Selectable = false;
        }

        this.gui.kaiActionSelector.GetComponent<LWKaiButton>().MakeActive(false);
    }

    private void UnselectAllItems()
    {
    }

    private void ClosePowersWheel(string action)
    {
        // Only the animated close clears lockedByPowersWheel; ClosePowersWheelImmediately leaves
        // the flag unchanged.
        lockedByPowersWheel = false;
        LWArenaManager.guiManager.powersWheel.Close(action);
    }

    private void ClosePowersWheelImmediately()
    {
        LWArenaManager.guiManager.powersWheel.CloseImmediate();
    }

    public bool IsPowersWheelOpened()
    {
        return LWArenaManager.guiManager.powersWheel.IsOpen();
    }

    private bool IsPowersWheelCompletelyOpened()
    {
        return LWArenaManager.guiManager.powersWheel.IsCompletelyOpen();
    }

    private bool IsExecutingQTE()
    {
        return this.executingQte;
    }

    private bool CurrentTechniqueComplete()
    {
        // A looping technique never reports complete here. Otherwise the animation must have ended
        // and no QTE may be running.
        return !this.currentTechnique.Loop && this.animationSequence.animationEnded && !this.IsExecutingQTE();
    }

    private bool AnimationComplete(AnimationClip clip)
    {
        return this.animationSequence.animationEnded;
    }

    public void SetCurrentTechnique(LWItemTechnique technique)
    {
        this.currentTechnique = technique;
    }

    /// <summary>
    /// Sets the current technique, then switches state by throwing LWChangeStateException; Attack
    /// is checked before Belt_Action and Defense. A technique with none of these tags only becomes
    /// current, and no state change happens.
    /// </summary>
    private void ExecuteTechnique(LWItemTechnique technique)
    {
        this.SetCurrentTechnique(technique);
        if (technique.HasTag(LWItemTechniqueTags.Attack))
        {
            throw new LWChangeStateException(ATTACK);
        }
        else if (technique.HasTag(LWItemTechniqueTags.Belt_Action))
        {
            throw new LWChangeStateException(BELT_ACTION);
        }
        else if (technique.HasTag(LWItemTechniqueTags.Defense))
        {
            throw new LWChangeStateException(DEFENSE);
        }
    }

    private bool CanExecuteTechnique(LWItemTechnique technique)
    {
        // Only endurance is compared here; kai cost is not checked.
        return technique.EnduranceMod <= this.playerState.Endurance.Value;
    }

    private bool IsHealthConsumingTechnique(LWItemTechnique technique)
    {
        // True when either the endurance or the kai cost is larger than what is left, which means
        // ApplyTechnique will take the difference from health.
        return technique.EnduranceMod > this.playerState.Endurance.Value || technique.KaiMod > this.playerState.KaiPower.Value;
    }

    private void ShowQTETutorial(LWItemTechnique technique)
    {
        // A tutorial appears only when the technique's timeline has an ActivateQTEFromTimeLine
        // event at a time above zero.
        if (technique.TimeOfEvent("ActivateQTEFromTimeLine") > 0f)
        {
            List<string> tutorials = new List<string>();
            if (technique.QTEDescriptor is LWPrecisionQTEDescriptor)
            {
                tutorials.Add("CombatPrecisionQTE");
            }
            else if (currentTechnique.QTEDescriptor is LWMultiplePrecisionQTEDescriptor)
            {
                tutorials.Add("CombatPrecisionQTE");
            }
            else if (currentTechnique.QTEDescriptor is LWChargeQTEDescriptor)
            {
                tutorials.Add("CombatChargeQTE");
            }
            else if (currentTechnique.QTEDescriptor is LWSwipeQTEDescriptor)
            {
                tutorials.Add("CombatDirectionalQTE");
            }
            else if (currentTechnique.QTEDescriptor is LWPrecisionSwipeQTEDescriptor)
            {
                tutorials.Add("CombatPrecDirQTE");
            }
            else if (currentTechnique.QTEDescriptor is LWCurvedSwipeQTEDescriptor)
            {
                tutorials.Add("CombatDirectionalQTE");
            }

            // The sacrifice tutorial is added when the first child technique would cost health, as
            // worked out by IsHealthConsumingTechnique.
            bool sacrifice = false;
            if (currentTechnique.ChildTechniques.Count > 0)
            {
                sacrifice = IsHealthConsumingTechnique(technique.ChildTechniques[0]);
            }

            if (sacrifice)
            {
                tutorials.Add("CombatSacrificeQTE");
            }

            LWArenaManager.guiManager.ShowTutorialPopup(tutorials);
        }
    }

    private void ApplyTechnique(LWItemTechnique technique, bool changeCamera = true)
    {
        float enduranceMod = technique.EnduranceMod;
        // A shortfall is taken from health. Example: endurance 10 and cost 15 gives 10 - 15 = -5,
        // so Increase(-5) lowers health by 5, and then endurance is increased by -15.
        if (enduranceMod > this.playerState.Endurance.Value)
        {
            float additionalHealthToConsume = this.playerState.Endurance.Value - enduranceMod;
            this.playerState.Health.Increase(additionalHealthToConsume);
        }

        this.playerState.Endurance.Increase(-enduranceMod);
        float kaiMod = technique.KaiMod;
        // Kai works the same way: kai 3 and cost 8 takes another 5 from health before kai is
        // reduced by 8.
        if (kaiMod > this.playerState.KaiPower.Value)
        {
            float additionalHealthToConsume = this.playerState.KaiPower.Value - kaiMod;
            this.playerState.Health.Increase(additionalHealthToConsume);
        }

        this.playerState.KaiPower.Increase(-kaiMod);
        this.animationSequence.Play(technique.AnimationClips, technique.Crossfade);
        // With changeCamera false the camera is left as it is. A player-camera technique plays its
        // camera clips in sync with the body animation when SynchCamera is set. Scripted cameras
        // are left alone, and every other type activates a random camera of that type at the
        // target's spawn point.
        if (changeCamera)
        {
            if (technique.CameraType == LWCameraType.PLAYER_CAMERA)
            {
                ActivatePlayerCamera();
                if (technique.CameraAnimationClips.Length > 0)
                {
                    playerCamera.PlayAnimation(technique.CameraAnimationClips, false, technique.SynchCamera ? animationSequence : null);
                }
            }
            else if (technique.CameraType != LWCameraType.SCRIPTED_CAMERA)
            {
                LWArenaManager.cameraManager.ActivateRandomCamera(technique.CameraType, Target.SpawnPoint);
            }
        }
    }

    private void ApplyTelekinesis(LWItemTechnique telekinesis)
    {
        // Unlike ApplyTechnique, no endurance or kai is spent here, and the player camera is
        // always used, synced to the body animation.
        this.animationSequence.Play(telekinesis.AnimationClips, telekinesis.Crossfade);
        ActivatePlayerCamera();
        playerCamera.PlayAnimation(telekinesis.CameraAnimationClips, false, this.animationSequence);
    }

    public void ActivatePrecisionQTE(LWPrecisionQTE precisionQTE, float slowMotion = 0f)
    {
        // executingQte makes CurrentTechniqueComplete return false until the QTE ends. A positive
        // slowMotion overrides slowMotionTimeScale; zero or a negative value falls back to it.
        this.executingQte = true;
        TimeManager instance = TimeManager.Instance;
        if (slowMotion > 0f)
        {
            instance.FadeTo(slowMotion, 0f, 0f);
        }
        else
        {
            instance.FadeTo(this.slowMotionTimeScale, 0f, 0f);
        }

        // resultTarget points the QTE's result back at this player's GameObject, and currentQTE
        // records which QTE is running.
        precisionQTE.resultTarget = base.gameObject;
        this.currentQTE = precisionQTE;
        precisionQTE.Enable();
        gui.HidePause();
    }

    public void ActivateMultiplePrecisionQTE(float slowMotion = 0f)
    {
        // Same setup as ActivatePrecisionQTE, except the QTE instance comes from the GUI manager
        // rather than the caller.
        this.executingQte = true;
        TimeManager instance = TimeManager.Instance;
        if (slowMotion > 0f)
        {
            instance.FadeTo(slowMotion, 0f, 0f);
        }
        else
        {
            instance.FadeTo(this.slowMotionTimeScale, 0f, 0f);
        }

        LWMultiplePrecisionQTE multiplePrecisionQTE = LWArenaManager.guiManager.MultiplePrecisionQTE;
        multiplePrecisionQTE.resultTarget = base.gameObject;
        this.currentQTE = multiplePrecisionQTE;
        multiplePrecisionQTE.Enable();
        gui.HidePause();
    }

    private void ActivatePrecisionSwipeQTE(float slowMotion = 0f)
    {
        // Same pattern again with the GUI manager's precision swipe QTE: time is slowed, the
        // result is sent to this GameObject, and pause is hidden while it runs.
        this.executingQte = true;
        TimeManager instance = TimeManager.Instance;
        if (slowMotion > 0f)
        {
            instance.FadeTo(slowMotion, 0f, 0f);
        }
        else
        {
            instance.FadeTo(this.slowMotionTimeScale, 0f, 0f);
        }

        LWPrecisionSwipeQTE precissionSwipeQTE = LWArenaManager.guiManager.precisionSwipeQTE;
        precissionSwipeQTE.resultTarget = base.gameObject;
        this.currentQTE = precissionSwipeQTE;
        precissionSwipeQTE.Enable();
        gui.HidePause();
    }
}
