/*
 * Controls the character sheet page. Three tab buttons (Kai, melee, sword) swap which content
 * panel is shown inside the page frame, and buttons inside those panels open info popups for
 * weapons, techniques and the main-weapon buff. InitializePage calls Awake itself, and a guard
 * makes sure the wiring happens only once. It then selects the melee tab with skipContentAnimation
 * set, so the first switch is instant; later switches play Exit and Intro animations through
 * SetDisplayedContent. A timed analytics event starts on init or focus gained and ends on finalize
 * or focus lost.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Character sheet page controller.
/// </summary>
public class CharacterSheetPage : ScrollPage
{
    #region Public members.

    public GameObject pageFrameRoot;

    public OptionButton kaiButton;
    public OptionButton meleeButton;
    public OptionButton swordButton;
    public GameObject loneWolfModelButton;
    public GameObject statsInfoButton;

    public GameObject kaiContent;
    public GameObject meleeContent;
    public GameObject swordContent;
    public GameObject loneWolfModelContent;

    #endregion

    #region Private members.

    /// <summary>
    /// When true, SetDisplayedContent swaps instantly, or skips the remaining animation in the
    /// animated path. InitializePage sets it, and so do clicks on the input bypass. It is cleared
    /// after each completed switch.
    /// </summary>
    private bool skipContentAnimation;
    /// <summary>
    /// The panel currently active; null before the first switch and after FinalizePage.
    /// </summary>
    private GameObject displayedContent;
    private PlayerState playerState;
    private LWEquipment equipment;
    /// <summary>
    /// Guards Awake's body, because InitializePage calls Awake directly; without it the delegates
    /// and base.Awake would be set up again on every initialization.
    /// </summary>
    private bool awakeExecuted;
    #endregion

    #region IPageFocusReceiver implementation.

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.CharacterSheet;
    }

    public override void InitializePage(object inputData, System.Action<object> outputDelegate)
    {
		// Execute required Awake() functionality
        Awake();
        playerState = LWApplication.GetInstance().CurrentPlayerState;
        equipment = playerState.Equipment;

        // Makes the next content switch instant instead of animated.
        skipContentAnimation = true;

        // Default page state.
        meleeButton.ForceSelected(true);
        Flurry.BeginTimedEvent("PAGE_CHARACTER_STATS", new string[] { "node", Book.Instance.GetCurrentNodeLongId() });
    }

    public override void FinalizePage()
    {
        // Tab and panel state is only undone when a panel is actually shown.
        if (displayedContent != null) {
            if (meleeButton.IsSelected()) {
                meleeButton.ForceSelected(false);
            }

            if (swordButton.IsSelected()) {
                swordButton.ForceSelected(false);
            }

            if (kaiButton.IsSelected()) {
                kaiButton.ForceSelected(false);
            }

            // When the model panel was the one shown, its button's foreground icon is switched as
            // well.
            if (displayedContent == loneWolfModelContent) {
                BookGuiButton guiButton = loneWolfModelButton.GetComponentInChildren<BookGuiButton>();
                guiButton.SwitchForegroundIcon();
            }

            // Hiding and clearing here lets the next initialization start with no panel, so the
            // melee tab's switch is not treated as a no-op.
            displayedContent.SetActive(false);
            displayedContent = null;
        }

        // Ends the timed event opened by InitializePage or FocusGained.
        Flurry.EndTimedEvent("PAGE_CHARACTER_STATS");
    }

    public override bool CanBeRestored()
    {
        return true;
    }

    public override object GetRestoreState()
    {
        return null;
    }

    public override System.Action<object> GetExitDelegate()
    {
        return null;
    }

    public override string[] GetTutorials()
    {
        return new string[] {"BookCharacter"};
    }

    /// <summary>
    /// Event handler of IPageFocusReceiver.FocusGained.
    /// </summary>
    public override void FocusGained()
    {
        Flurry.BeginTimedEvent("PAGE_CHARACTER_STATS", new string[] { "node", Book.Instance.GetCurrentNodeLongId() });
    }

    /// <summary>
    /// Event handler of IPageFocusReceiver.FocusLost.
    /// </summary>
    public override void FocusLost()
    {
        Flurry.EndTimedEvent("PAGE_CHARACTER_STATS");
    }

    #endregion

    #region Unity events.

    /// <summary>
    /// Behaviour is being awaked.
    /// </summary>
    protected void Awake()
    {
		if(!awakeExecuted) {
        base.Awake();

        // Initialization.
        displayedContent = null;

        // Setup buttons.
        kaiButton.OnClickDelegate = OnKaiButtonClicked;
        meleeButton.OnClickDelegate = OnMeleeButtonClicked;
        swordButton.OnClickDelegate = OnSwordButtonClicked;

        // Melee content.
        CharacterSheetWeaponButton[] weaponButtons = meleeContent.GetComponentsInChildren<CharacterSheetWeaponButton>(true);
        foreach( CharacterSheetWeaponButton guiButton in weaponButtons ) {
            guiButton.OnClickDelegate = OnWeaponButtonClicked;
        }
        CharacterSheetTechniqueButton[] techniqueButtons = meleeContent.GetComponentsInChildren<CharacterSheetTechniqueButton>(true);
        foreach( CharacterSheetTechniqueButton guiButton in techniqueButtons ) {
            guiButton.OnClickDelegate = OnMeleeTechniqueButtonClicked;
        }
        CharacterSheetMainWeaponBuff[] buffButtons = meleeContent.GetComponentsInChildren<CharacterSheetMainWeaponBuff>(true);
        foreach( CharacterSheetMainWeaponBuff guiButton in buffButtons ) {
            guiButton.OnClickDelegate = OnMainWeaponBuffClicked;
        }

        // Sword content.
        techniqueButtons = swordContent.GetComponentsInChildren<CharacterSheetTechniqueButton>(true);
        foreach( CharacterSheetTechniqueButton guiButton in techniqueButtons ) {
            guiButton.OnClickDelegate = OnSwordTechniqueButtonClicked;
        }

        // Kai content.
        techniqueButtons = kaiContent.GetComponentsInChildren<CharacterSheetTechniqueButton>(true);
        foreach( CharacterSheetTechniqueButton guiButton in techniqueButtons ) {
            guiButton.OnClickDelegate = OnKaiTechniqueButtonClicked;
        }

        // Setup stats info button.
        statsInfoButton.SetActive(true);
        BookGuiButton statsGuiButton = statsInfoButton.GetComponentInChildren<BookGuiButton>();
        statsGuiButton.OnButtonClicked = OnStatsInfoButtonClicked;
		awakeExecuted = true;
		}
    }
    #endregion

    #region UI events.
    
    private void OnKaiButtonClicked(GameObject sender)
    {
        // The frame fades in only if it is currently hidden; otherwise only the content changes.
        FrameFadeMode frameFadeMode = (pageFrameRoot.activeSelf ? FrameFadeMode.None : FrameFadeMode.FadeIn);
        StartCoroutine(SetDisplayedContent(kaiContent, frameFadeMode, null, null));
    }

    private void OnMeleeButtonClicked(GameObject sender)
    {
        FrameFadeMode frameFadeMode = (pageFrameRoot.activeSelf ? FrameFadeMode.None : FrameFadeMode.FadeIn);
        StartCoroutine(SetDisplayedContent(meleeContent, frameFadeMode, null, null));
    }

    private void OnSwordButtonClicked(GameObject sender)
    {
        FrameFadeMode frameFadeMode = (pageFrameRoot.activeSelf ? FrameFadeMode.None : FrameFadeMode.FadeIn);
        StartCoroutine(SetDisplayedContent(swordContent, frameFadeMode, null, null));
    }
    private void OnStatsInfoButtonClicked(GameObject sender)
    {
        BookstandFsm.Instance.ShowStatsInfoPopup(null);
    }
private void OnWeaponButtonClicked(LWWeapon weapon)
    {
        // Spawn the item information popup.
        GameObject popupObject = Object.Instantiate(BookResourceManager.GetPopupPrefab(PopupType.ItemInfoPopup)) as GameObject;
        ItemInfoPopup popup = popupObject.GetComponent<ItemInfoPopup>();
        // The popup appears at the bookstand centre; with every callback null and both action
        // buttons hidden, it is information only.
        popupObject.transform.position = BookstandFsm.Instance.CurrentCenterPosition;
        popup.Initialize(weapon, ItemInfoPopup.InfoType.OpenedFromInventory);
        popup.OnDiscardItem = null;
        popup.OnHandleItem = null;
        popup.OnItemInfoClosed = null;
        popup.ShowDiscardButton = false;
        popup.ShowHandleButton = false;
    }

    private enum TechniqueCostUnit
    {
        Endurance,
        Kai
    }

    /// <summary>
    /// Returns either the technique's own cost, or a range from that cost to the cost summed along
    /// the chain of first children. Each step is rounded up separately. Example: EnduranceMod 2.3
    /// gives 3; children of 1.0 and 2.0 bring the sum to 6, so the result is "3-6". With no
    /// children, or children costing 0, it is just "3".
    /// </summary>
    private static string GetCostValueString(LWItemTechnique technique, TechniqueCostUnit costUnit)
    {
        int cost = 0;
        int child_cost = 0;

        switch (costUnit) {
            case (TechniqueCostUnit.Endurance):
                child_cost = cost = Mathf.CeilToInt(technique.EnduranceMod);
                break;
            case (TechniqueCostUnit.Kai):
                child_cost = cost = Mathf.CeilToInt(technique.KaiMod);
                break;
        }

        var currentTech = technique;
        // Only ChildTechniques[0] is followed at each level; sibling techniques do not count.
        while (currentTech.ChildTechniques.Count > 0) {
            currentTech = currentTech.ChildTechniques[0];
            switch (costUnit) {
                case (TechniqueCostUnit.Endurance):
                    child_cost += Mathf.CeilToInt(currentTech.EnduranceMod);
                    break;
                case (TechniqueCostUnit.Kai):
                    child_cost += Mathf.CeilToInt(currentTech.KaiMod);
                    break;
            }
        }

        if (cost == child_cost) {
            return string.Format("{0:D}", cost);
        }

        return string.Format("{0}-{1}", cost, child_cost);
    }

    /// <summary>
    /// Endurance cost takes priority over Kai cost. If both are zero, the id prefix decides between
    /// knife and crossbow units. Any other technique leaves cost and unit empty, so only the
    /// localized prefix remains. With the default strings, a typical result reads "Cost: 3-6
    /// Endurance".
    /// </summary>
    public static string GetCostMessage(LWItemTechnique technique)
    {
        string cost = string.Empty;
        string costUnitString = string.Empty;

        if (technique.EnduranceMod != 0.0f) {
            cost = GetCostValueString(technique, TechniqueCostUnit.Endurance);
            costUnitString = GUILocalization.Instance.Localize("STAT_ENDURANCE", "Endurance");
        } else if (technique.KaiMod != 0.0f) {
            cost = GetCostValueString(technique, TechniqueCostUnit.Kai);
            costUnitString = GUILocalization.Instance.Localize("STAT_KAI", "Kai");
        } else {
            // Manual appending for techniques which consume consumable resources or have multiple costs
            string baseTechniqueId = technique.Prototype.id;
            if (baseTechniqueId.StartsWith("Combat/ItemTechniques/knife")) {
                // The exact single-knife id costs 1 knife; any other id starting with the knife
                // prefix costs 3.
                if (baseTechniqueId == "Combat/ItemTechniques/knifeSingle") {
                    costUnitString = GUILocalization.Instance.Localize("POPUP_TECHNIQUE_UNIT_KNIFE", "Throwing Knife");
                    cost = "1";
                } else {
                    cost = "3";
                    costUnitString = GUILocalization.Instance.Localize("POPUP_TECHNIQUE_UNIT_KNIVES", "Throwing Knives");
                }
            } else if (baseTechniqueId.StartsWith("Combat/ItemTechniques/crossbow")) {
                cost = "1";
                costUnitString = GUILocalization.Instance.Localize("POPUP_TECHNIQUE_UNIT_BOLT", "Crossbow Bolt");
            }
        }
        return string.Format("{0} {1:D} {2}", 
                             GUILocalization.Instance.Localize("POPUP_TECHNIQUE_COST", "Cost:"),
                             cost,
                             costUnitString);
    }
    
    private void OnMeleeTechniqueButtonClicked(LWItemTechnique technique)
    {
        ItemTechniquesStringsSchema.ItemTechniquesStrings stringsSchema = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
        ItemTechniquesStringsSchema.ItemTechnique techStrings = stringsSchema.GetTechniqueStrings(technique.Prototype.id);

        string techniqueName = techStrings.shortDesc;
        string techniqueDesc = playerState.FormatStatsString(techStrings.longDesc, technique);
        // Stays null for a technique that is not upgraded, so the popup gets no upgrade text.
        string techniqueUpgDesc = null;
        if (technique.Upgraded) {
            techniqueUpgDesc = playerState.FormatStatsString(techStrings.longDesc2, technique);
        }
        string techniqueCost = GetCostMessage(technique);

        BookstandFsm.Instance.ShowItemTechniqueInfoPopup(techniqueName, techniqueDesc, techniqueUpgDesc, techniqueCost, null);
    }

    private void OnKaiTechniqueButtonClicked(LWItemTechnique technique)
    {
        ItemTechniquesStringsSchema.ItemTechniquesStrings stringsSchema = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
        ItemTechniquesStringsSchema.ItemTechnique techStrings = stringsSchema.GetTechniqueStrings(technique.Prototype.id);

        string techniqueName = techStrings.shortDesc;
        // The Kai popup pairs descriptions and costs by index. The first entry uses longDesc2 with
        // no cost; the second uses longDesc with the cost message.
        string[] techniqueDesc = new string[] {
            playerState.FormatStatsString(techStrings.longDesc2, technique),
            playerState.FormatStatsString(techStrings.longDesc, technique),
        };
        string[] techniqueCost = new string[] { string.Empty, GetCostMessage(technique) };

        BookstandFsm.Instance.ShowKaiTechniqueInfoPopup(techniqueName, techniqueDesc, techniqueCost);
    }

    private void OnSwordTechniqueButtonClicked(LWItemTechnique technique)
    {
        ItemTechniquesStringsSchema.ItemTechniquesStrings stringsSchema = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
        ItemTechniquesStringsSchema.ItemTechnique techStrings = stringsSchema.GetTechniqueStrings(technique.Prototype.id);

        string techniqueName = techStrings.shortDesc;
        string techniqueDesc = playerState.FormatStatsString(techStrings.longDesc, technique);
        string techniqueUpgDesc = null;
        if (technique.Upgraded) {
            techniqueUpgDesc = playerState.FormatStatsString(techStrings.longDesc2, technique);
        }
        string techniqueCost = GetCostMessage(technique);

        BookstandFsm.Instance.ShowItemTechniqueInfoPopup(techniqueName, techniqueDesc, techniqueUpgDesc, techniqueCost, null);
    }

    private void OnMainWeaponBuffClicked()
    {
        // Get ItemTechnique strings.
        string technName = string.Empty;
        // Uses the same Axe, Mace, Sword order as CharacterSheetMainWeaponBuff, so the popup
        // describes the technique whose icon the button shows.
        if (equipment.MainWeapon.HasTag(ItemTag.Axe)) {
            technName = "Axe";
        } else if (equipment.MainWeapon.HasTag(ItemTag.Mace)) {
            technName = "Mace";
        } else if (equipment.MainWeapon.HasTag(ItemTag.Sword)) {
            technName = "Sword";
        }
        string technId = string.Format("Combat/ItemTechniques/{0}/Buff", technName);
        ItemTechniquesStringsSchema.ItemTechniquesStrings stringsSchema = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
        ItemTechniquesStringsSchema.ItemTechnique techStrings = stringsSchema.GetTechniqueStrings(technId);

        // Get technique texts.
        string techniqueName = techStrings.shortDesc;
        string techniqueDesc = playerState.FormatStatsString(techStrings.longDesc, equipment.MainWeapon);

        // Info for unlocked weapon modifier.
        if (playerState.Upgraded(equipment.MainWeapon)) {
            LWItemTechniquePrototype techPrototype = Resources.Load(technId, typeof(LWItemTechniquePrototype)) as LWItemTechniquePrototype;
            BookstandFsm.Instance.ShowWeaponBuffInfoPopup(techniqueName, techniqueDesc, techPrototype.IconAtlasBook,
                                                          techPrototype.iconName, null);
            return;
        }

        // Info for locked weapon modifier.
        string techniqueUpgDesc = playerState.FormatStatsString(techStrings.longDesc2, equipment.MainWeapon);
        BookstandFsm.Instance.ShowWeaponBuffInfoPopup(techniqueName, techniqueDesc, techniqueUpgDesc);
    }

    #endregion

    /// <summary>
    /// Says whether pageFrameRoot is shown, hidden or left alone during a content switch.
    /// </summary>
    private enum FrameFadeMode
    {
        None,
        FadeIn,
        FadeOut
    }

    /// <summary>
    /// Switching to the panel already shown does nothing except call onEndDelegate. The instant
    /// path deactivates the old panel, calls onContentSwitchDelegate, activates the new panel and
    /// sets the frame. The animated path plays Exit on the old panel (plus the frame on FadeOut),
    /// deactivates them, then plays Intro on the new panel (plus the frame on FadeIn).
    /// </summary>
    private IEnumerator SetDisplayedContent(GameObject newContent, FrameFadeMode frameFadeMode, System.Action onContentSwitchDelegate, System.Action onEndDelegate)
    {
        if (newContent != displayedContent) {
            if (skipContentAnimation) {
                if (displayedContent != null) {
                    displayedContent.SetActive(false);
                }
                if (onContentSwitchDelegate != null) {
                    onContentSwitchDelegate();
                }
                displayedContent = newContent;
                displayedContent.SetActive(true);

                if (frameFadeMode == FrameFadeMode.FadeIn) {
                    pageFrameRoot.SetActive(true);
                } else if (frameFadeMode == FrameFadeMode.FadeOut) {
                    pageFrameRoot.SetActive(false);
                }
            } else {
                // The bypass is enabled for the whole animated switch, and its clicks set
                // skipContentAnimation, so the loops below call SkipAnimation instead of yielding.
                PageInputBypass.Instance.Enable();
                PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

                List<GameObject> fadeObjects = new List<GameObject>();
                if (displayedContent != null) {
                    fadeObjects.Add(displayedContent);
                }
                if (frameFadeMode == FrameFadeMode.FadeOut) {
                    fadeObjects.Add(pageFrameRoot);
                }

                ContentAnimationPlayer playAnimation;
                // Exit runs only when something is shown or the frame fades out; switching from no
                // panel without FadeOut goes straight to Intro.
                if (fadeObjects.Count > 0) {
                    playAnimation = new ContentAnimationPlayer(fadeObjects, "Exit", null, 0.0f, 1.0f);
                    while (!playAnimation.HasFinished()) {
                        if (skipContentAnimation) {
                            playAnimation.SkipAnimation();
                        } else {
                            yield return null;
                        }
                    }

                    if (displayedContent != null) {
                        displayedContent.SetActive(false);
                    }
                    if (frameFadeMode == FrameFadeMode.FadeOut) {
                        pageFrameRoot.SetActive(false);
                    }
                }
                // The list is reused for the Intro set.
                fadeObjects.Clear();
                if (onContentSwitchDelegate != null) {
                    onContentSwitchDelegate();
                }
                displayedContent = newContent;
                fadeObjects.Add(displayedContent);

                displayedContent.SetActive(true);

                if (frameFadeMode == FrameFadeMode.FadeIn) {
                    fadeObjects.Add(pageFrameRoot);
                    pageFrameRoot.SetActive(true);
                }

                playAnimation = new ContentAnimationPlayer(fadeObjects, "Intro", null, 0.0f, 1.0f);
                while (!playAnimation.HasFinished()) {
                    if (skipContentAnimation) {
                        playAnimation.SkipAnimation();
                    } else {
                        yield return null;
                    }
                }

                PageInputBypass.Instance.Disable();
                PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
            }

            // After a real switch, later switches animate again until the flag is set once more.
            skipContentAnimation = false;
        }
        
        if (onEndDelegate != null) {
            onEndDelegate();
        }
    }

    private void OnAnimationSkipped()
    {
        skipContentAnimation = true;
    }

}
