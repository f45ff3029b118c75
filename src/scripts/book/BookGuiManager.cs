/*
 * Drives the in-book control panels. A top panel and a bottom panel slide in and out behind a
 * screen mask that fades, cycling hidden, scrolling up, visible, scrolling down. Show and Hide
 * start the animations, and Update finishes each transition, then fires the static show and hide
 * events and notifies the bookstand state machine. Warning badges are two bit masks in the current
 * save: active warnings, and new ones raised while the GUI was hidden, which the bookmark button
 * flags. The shade sprite also covers full-screen movie playback and the final credits roll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



/// <summary>
/// Manager of the GUI elements in the top and bottom control panels
/// </summary>
public class BookGuiManager : MonoBehaviour
{
    /// <summary>
    /// Singleton reference. It is set in Awake and cleared in OnDestroy, so it is null before the
    /// first Awake and after destruction.
    /// </summary>
    private static BookGuiManager instance = null;
    public static BookGuiManager Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Bit flags, so the saved masks can hold several warnings at once. For example, 0x5 means
    /// EquipmentDamaged and Journal together.
    /// </summary>
    public enum BookGuiWarning
    {
        None = 0x0,
        EquipmentDamaged = 0x1,
        EquipmentBroken = 0x2,
        Journal = 0x4,
        CharacterSheet = 0x8,
    }

    #region GUI generation

    /// <summary>
    /// Seconds that the mask fade takes, and also the length of the transition before the state
    /// settles.
    /// </summary>
    public float scrollTime = 0.75f;

    public Transform panelsRoot;
    public Transform topPanel;
    public Transform bottomPanel;
    public Transform screenMask;

    public string equipmentNormalIcon;
    public string equipmentDamagedWarningIcon;
    public string equipmentBrokenWarningIcon;

    public GameObject shade;
    private LWCombatAchievementNotifier achievementNotifier;

    /**
     * Notifies other systems about "interface shown" and "interface hidden" events.
     */
    public static event ShowBookGui ShowGuiEvent;
    public static event HideBookGui HideGuiEvent;

    /// <summary>
    /// Update only does work in the two scrolling states. Trigger ignores clicks in those states,
    /// so a transition cannot be reversed from the screen mask.
    /// </summary>
    private enum BookGuiManagerState
    {
        HIDDEN,
        VISIBLE,
        SCROLLING_DOWN,
        SCROLLING_UP,
    }

    private BookGuiManagerState state;
    private UISprite screenMaskSprite;

    private BookGuiButtonWarning journalButton;
    private BookGuiButtonWarning equipmentStatusButton;
    private BookGuiButtonWarning characterSheetButton;

    /// <summary>
    /// Seconds elapsed in the current transition. It resets only when a transition completes, not
    /// when one starts.
    /// </summary>
    private float scrollTimer;
    private float screenMaskAlphaFrom;
    private float screenMaskAlphaTo;

    private LWConsumablePowerGui healthBar;
    private LWConsumablePowerGui kaiBar;
    private LWConsumablePowerGui enduranceBar;

    /// <summary>
    /// Only an already hidden GUI is ignored. Calling this while scrolling up turns it into a
    /// scroll down without resetting scrollTimer, so the rest of the fade uses the time already
    /// elapsed.
    /// </summary>
    public void Hide()
    {
        if (state == BookGuiManagerState.HIDDEN)
        {
            return;
        }

        state = BookGuiManagerState.SCROLLING_DOWN;
        topPanel.parent.animation.Play("BookGuiTop_Exit");
        bottomPanel.parent.animation.Play("BookGuiBottom_Exit");

        screenMaskAlphaFrom = 1.0f;
        screenMaskAlphaTo = 0.0f;

        // Restores the bookmark's upright orientation, undoing the flip made in SetUp.
        SetDown();
    }

    /// <summary>
    /// Toggles only from the two settled states. Clicks during a transition do nothing.
    /// </summary>
    public void Trigger()
    {
        if (state == BookGuiManagerState.HIDDEN)
        {
            Show();
        }
        else if (state == BookGuiManagerState.VISIBLE)
        {
            Hide();
        }
    }

    void Awake()
    {
        // A second manager in the scene is treated as a hard error rather than silently replacing
        // the first.
        if (instance != null) {
            throw new Exception(string.Format("An object of type {0} already exists: {1}", GetType().ToString(), instance.name));
        }
        instance = this;

        // The bookmark button is found by scene path. The warning methods later read its
        // BookGuiButtonWarning component each time they need it.
        bookmarkButton = GameObject.Find("BookmarkRoot/BookmarkRotation/ButtonRoot").transform;

        GameObject go = screenMask.gameObject;
        // UIEventListener.Get attaches or reuses a listener on the object. Assigning onClick
        // replaces any earlier handler instead of adding to it.
        UIEventListener listener = UIEventListener.Get(go);
        listener.onClick = OnScreenMaskClicked;

        go = topPanel.FindChild("CharacterRoot/Rotation/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnCharacterButtonClicked;
        // Only the character, journal and equipment buttons are cached, because those are the ones
        // TurnOnWarning and TurnOffWarning can badge.
        characterSheetButton = go.GetComponent<BookGuiButtonWarning>();

        go = topPanel.FindChild("MapRoot/Rotation/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnMapButtonClicked;

        go = topPanel.FindChild("JournalRoot/Rotation/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnJournalButtonClicked;
        journalButton = go.GetComponent<BookGuiButtonWarning>();

        go = topPanel.FindChild("OptionsRoot/Rotation/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnOptionsButtonClicked;

        go = bottomPanel.FindChild("InventoryRoot/Rotation/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnInventoryButtonClicked;

        go = bottomPanel.FindChild("EquipmentRoot/Button").gameObject;
        listener = UIEventListener.Get(go);
        listener.onClick = OnEquipmentStatusButtonClicked;
        equipmentStatusButton = go.GetComponent<BookGuiButtonWarning>();

        // Takes the first notifier found among this object's children; it fails if there is none.
        achievementNotifier = this.GetAllComponentsInChildren<LWCombatAchievementNotifier>()[0];
    }

    void Start()
    {
        // The flag is static, so once the white shade has gone, later instances hide it at once
        // instead of fading it again.
        if (whiteShadeRemoved) {
            shade.SetActive(false);
            RemoveWhiteShade();
        } else {
            // Wait some realtime for the background to fully load.
            TimeManager.WaitForRealTimeSeconds(this, 0.2f, () => {
                GUIAnimation.AnimateHide(shade, 1f, () => {
                    RemoveWhiteShade();
                });
            });
        }

        // The mask is scaled to 1.5 times the UI root's height and to the matching width, so it
        // overfills the screen. For example, manualHeight 1024 at aspect 0.5625 gives 864 by 1536.
        var uiRoot = GetComponent<UIRoot>();
        if (guiCamera == null) {
            guiCamera = transform.FindChild("Camera").gameObject;
        }
        if (uiRoot != null) {
            screenMask.localScale = new Vector3(uiRoot.manualHeight * guiCamera.camera.aspect * 1.5f, uiRoot.manualHeight * 1.5f, screenMask.localScale.z);
        }
        screenMask.gameObject.SetActive(false);
        screenMaskSprite = screenMask.GetComponent<UISprite>();

        // Everything starts inactive in the hidden state. Show reactivates the panels and the
        // mask.
        topPanel.gameObject.SetActive(false);
        bottomPanel.gameObject.SetActive(false);
        state = BookGuiManagerState.HIDDEN;

        // The GUI camera and its input run only in portrait, switched by the camera manager's
        // orientation events. OnDestroy unsubscribes.
        LWCameraManager.GoToPortrait += EnableAll;
        LWCameraManager.GoToLandscape += DisableAll;
    }

    void Update()
    {
        var scale = Vector3.one;
        // Portrait keeps unit scale. Otherwise the scale is the aspect ratio times the
        // orthographic size over 1024, floored at 1. For example, aspect 1.5 with size 2048 gives
        // 1.5 times 2, which is 3.
        var ourScale = DeviceOrientationManager.Instance.isPortrait ?
            1.0f : DeviceOrientationManager.Instance.AspectRatio *
            Mathf.Clamp(guiCamera.camera.orthographicSize / 1024f, 1.0f, float.PositiveInfinity);
        // Only x and y are scaled, so z stays at 1 every frame.
        scale.x = ourScale;
        scale.y = ourScale;

        topPanel.localScale = scale;
        bottomPanel.localScale = scale;

        switch (state)
        {
            case BookGuiManagerState.SCROLLING_DOWN:
            case BookGuiManagerState.SCROLLING_UP:
                scrollTimer += Time.deltaTime;

                // SmoothStep clamps completion to 0 to 1. With scrollTime 0.75, at 0.375 s the
                // completion is 0.5 and the mask alpha sits halfway between the from and to
                // values.
                float scrollCompletion = scrollTimer / scrollTime;
                float alpha = Mathf.SmoothStep(screenMaskAlphaFrom, screenMaskAlphaTo, scrollCompletion);

                Color color = screenMaskSprite.color;
                color.a = alpha;
                screenMaskSprite.color = color;

                // The state changes only after the full scrollTime, whatever the panel animation
                // clips' own lengths are.
                if (scrollTimer >= scrollTime)
                {
                    if (state == BookGuiManagerState.SCROLLING_DOWN)
                    {
                        state = BookGuiManagerState.HIDDEN;

                        // Undoes the LockFlipHint made in Show, so the flip hint stays locked for
                        // the whole time the GUI is up.
                        if (Book.Instance.IsFlipHintLocked()) {
                            Book.Instance.UnlockFlipHint();
                        }

                        topPanel.gameObject.SetActive(false);
                        bottomPanel.gameObject.SetActive(false);
                        screenMask.gameObject.SetActive(false);

                        BookstandFsm.Instance.OnEvent(s => s.OnGuiHidden());

                        if (HideGuiEvent != null)
                        {
                            HideGuiEvent.Invoke();
                        }

                        // Removes the back-button handler that Show pushed. Skipping this would
                        // leave Hide on the back stack.
                        backHandler.Pop();
                    }
                    else
                    {
                        state = BookGuiManagerState.VISIBLE;
                        // The tutorial popup is requested each time the GUI finishes opening.
                        // Whether it actually shows is left to the bookstand.
                        BookstandFsm.Instance.ShowTutorialPopup("BookInterface");
                    }

                    scrollTimer = 0.0f;
                }
                break;

            default: break;
        }
    }

    /// <summary>
    /// Reached only through Trigger from the hidden state. The bars stay null until
    /// InitializeGameData runs, so before that no bar refresh happens.
    /// </summary>
    private void Show()
    {
        Book.Instance.LockFlipHint();

        state = BookGuiManagerState.SCROLLING_UP;

        // Refreshes the bars instantly, so values that changed while hidden don't animate in as
        // the panels appear.
        if (healthBar != null)
        {
            healthBar.UpdateImmediately();
        }

        if (enduranceBar != null)
        {
            enduranceBar.UpdateImmediately();
        }

        if (kaiBar != null)
        {
            kaiBar.UpdateImmediately();
        }

        topPanel.parent.animation.Play("BookGuiTop_Intro");
        bottomPanel.parent.animation.Play("BookGuiBottom_Intro");

        screenMaskAlphaFrom = 0.0f;
        screenMaskAlphaTo = 1.0f;

        topPanel.gameObject.SetActive(true);
        bottomPanel.gameObject.SetActive(true);
        screenMask.gameObject.SetActive(true);

        if (ShowGuiEvent != null)
        {
            ShowGuiEvent.Invoke();
        }

        BookstandFsm.Instance.OnEvent(s => s.OnGuiShown());

        // Opening the GUI counts as having seen the new warnings. The bookmark badge is cleared
        // and the new mask zeroed, while the active warnings stay badged on their buttons.
        if (NewWarnings())
        {
            bookmarkButton.GetComponent<BookGuiButtonWarning>().EnableWarningImage(false);
            ClearNewWarnings();
        }

        SetUp();

        // Back now hides the GUI. The token is popped when the scroll down completes.
        backHandler = AndroidBackManager.PushHandler(Hide);
    }

    private void SetNewWarning(BookGuiWarning warning)
    {
        // ORs the flag into the saved mask, so setting one that is already set changes nothing.
        LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings = LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings | (int)warning;
    }

    private void UnsetNewWarning(BookGuiWarning warning)
    {
        // Clears only this flag's bits and leaves the other new warnings in place.
        LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings = LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings & ~(int)warning;
    }

    private bool NewWarnings()
    {
        return LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings != 0;
    }

    private bool ActiveWarnings()
    {
        return LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings != 0;
    }

    private void ClearNewWarnings()
    {
        LWApplication.GetInstance().CurrentSave.NewBookGuiWarnings = 0x0;
    }

    public bool IsWarningActive(BookGuiWarning warning)
    {
        // Tests that every bit of the given value is set. For None this is always true, which is
        // why the loops skip None.
        return (LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings & (int)warning) == (int)warning;
    }

    /// <summary>
    /// Takes a single flag only. None or a combined value such as 0x3 falls to the default case and
    /// throws. Damaged and Broken share the equipment button and differ only in its icon.
    /// </summary>
    private void TurnOnWarning(BookGuiWarning warning)
    {
        switch (warning)
        {
            case BookGuiWarning.EquipmentDamaged:
                equipmentStatusButton.SetForegroundSprite(equipmentDamagedWarningIcon);
                equipmentStatusButton.Enable();
                equipmentStatusButton.EnableIconBlinking(true);
                equipmentStatusButton.EnableWarningImage(true);
                break;

            case BookGuiWarning.EquipmentBroken:
                equipmentStatusButton.SetForegroundSprite(equipmentBrokenWarningIcon);
                equipmentStatusButton.Enable();
                equipmentStatusButton.EnableIconBlinking(true);
                equipmentStatusButton.EnableWarningImage(true);
                break;

            case BookGuiWarning.Journal:
                journalButton.EnableWarningImage(true);
                break;

            case BookGuiWarning.CharacterSheet:
                characterSheetButton.EnableWarningImage(true);
                break;

            default:
                throw new Exception(string.Format("Unknown warning type: {0}", warning.ToString()));
        }
    }
    
    /// <summary>
    /// Both equipment flags reset the same button to its normal icon. Clearing either one removes
    /// the equipment badge, even if the other flag is still active.
    /// </summary>
    private void TurnOffWarning(BookGuiWarning warning)
    {
        switch (warning)
        {
            case BookGuiWarning.EquipmentDamaged:
            case BookGuiWarning.EquipmentBroken:
                equipmentStatusButton.SetForegroundSprite(equipmentNormalIcon);
                equipmentStatusButton.Disable();
                equipmentStatusButton.EnableIconBlinking(false);
                equipmentStatusButton.EnableWarningImage(false);
                break;
                
            case BookGuiWarning.Journal:
                journalButton.EnableWarningImage(false);
                break;
                
            case BookGuiWarning.CharacterSheet:
                characterSheetButton.EnableWarningImage(false);
                break;
                
            default:
                throw new Exception(string.Format("Unknown warning type: {0}", warning.ToString()));
        }
    }

    private void TurnOffAllWarnings()
    {
        // Enum.GetValues yields every declared member, so each real flag is turned off once. The
        // equipment button is reset twice.
        foreach (BookGuiWarning refWarning in Enum.GetValues(typeof(BookGuiWarning)))
        {
            if (refWarning == BookGuiWarning.None)
            {
                continue;
            }

            TurnOffWarning(refWarning);
        }
    }

    /// <summary>
    /// Binds the three bars to the current player's powers, then rebuilds every badge from the
    /// saved masks. Run it when game data loads, before Show, so the bars exist to refresh.
    /// </summary>
    public void InitializeGameData()
    {
        var state = LWApplication.GetInstance().CurrentPlayerState;

        var enduranceGo = topPanel.FindChild("BarsRoot/EnduranceBar");
        enduranceBar = enduranceGo.GetComponent<LWConsumablePowerGui>();
        enduranceBar.ConsumablePower = state.Endurance;
        
        var healthGo = topPanel.FindChild("BarsRoot/HealthBar");
        healthBar = healthGo.GetComponent<LWConsumablePowerGui>();
        healthBar.ConsumablePower = state.Health;
        
        var kaiGo = topPanel.FindChild("BarsRoot/KaiBar");
        kaiBar = kaiGo.GetComponent<LWConsumablePowerGui>();
        kaiBar.ConsumablePower = state.KaiPower;

        // Clears all badges first, so any leftover badges from before disappear and only flags
        // active in the save get drawn.
        TurnOffAllWarnings();
        if (ActiveWarnings())
        {
            if (NewWarnings())
            {
                bookmarkButton.GetComponent<BookGuiButtonWarning>().EnableWarningImage(true);
            }

            // Values come in ascending order, so if both equipment flags are active, Broken is
            // applied after Damaged and its icon wins.
            foreach (BookGuiWarning refWarning in Enum.GetValues(typeof(BookGuiWarning)))
            {
                if (refWarning == BookGuiWarning.None)
                {
                    continue;
                }

                if (IsWarningActive(refWarning))
                {
                    TurnOnWarning(refWarning);
                }
            }
        }
    }

    /// <summary>
    /// Records a warning as active and badges its button at once. It only counts as new while the
    /// GUI is hidden or closing, because an open GUI is already in view.
    /// </summary>
    public void SetActiveWarning(BookGuiWarning warning)
    {
        // Taken before the change, so the bookmark badge is switched on only when the new mask
        // goes from empty to non-empty.
        bool hadNewWarnings = NewWarnings();

        LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings = LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings | (int)warning;

        if (state == BookGuiManagerState.HIDDEN || state == BookGuiManagerState.SCROLLING_DOWN)
        {
            SetNewWarning(warning);
        }

        if (!hadNewWarnings && NewWarnings())
        {
            bookmarkButton.GetComponent<BookGuiButtonWarning>().EnableWarningImage(true);
        }

        TurnOnWarning(warning);
    }

    /// <summary>
    /// Mirror of SetActiveWarning. For example, with only Journal new (mask 0x4), unsetting Journal
    /// leaves 0, so the bookmark badge turns off. If CharacterSheet were also new, the badge would
    /// stay.
    /// </summary>
    public void UnsetActiveWarning(BookGuiWarning warning)
    {
        bool hadNewWarnings = NewWarnings();

        LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings = LWApplication.GetInstance().CurrentSave.ActiveBookGuiWarnings & ~(int)warning;

        UnsetNewWarning(warning);

        if (hadNewWarnings && !NewWarnings())
        {
            bookmarkButton.GetComponent<BookGuiButtonWarning>().EnableWarningImage(false);
        }

        TurnOffWarning(warning);
    }

    public LWCombatAchievementNotifier GetAchievementNotifier()
    {
        return achievementNotifier;
    }

    public bool IsScrolling()
    {
        return state == BookGuiManagerState.SCROLLING_DOWN || state == BookGuiManagerState.SCROLLING_UP;
    }

    public bool IsVisible()
    {
        return state == BookGuiManagerState.VISIBLE;
    }

    public bool IsHidden()
    {
        return state == BookGuiManagerState.HIDDEN;
    }

    /// <summary>
    /// Half alpha shows the busy icon and zero hides it. MarkAsChanged makes the UI redraw the
    /// sprite with its new alpha.
    /// </summary>
    public void SetBusyIcon(bool flag)
    {
        UISprite busyIcon = transform.FindChild("BusyIconRoot/Icon").GetComponent<UISprite>();
        busyIcon.alpha = flag ? 0.5f : 0.0f;
        busyIcon.MarkAsChanged();
    }

    public GameObject guiCamera;

    Transform bookmarkButton;
    private AndroidBackManager.Token backHandler;

    /// <summary>
    /// Called on the switch to portrait. It turns on both rendering and UI input for the GUI
    /// camera.
    /// </summary>
    void EnableAll()
    {
        guiCamera.camera.enabled = true;
        guiCamera.GetComponent<UICamera>().enabled = true;
    }

    /// <summary>
    /// Called on the switch to landscape, so the panels are neither drawn nor clickable there.
    /// </summary>
    void DisableAll()
    {
        guiCamera.camera.enabled = false;
        guiCamera.GetComponent<UICamera>().enabled = false;
    }

    /// <summary>
    /// Unsubscribes the static camera events and frees the singleton slot, so a later instance can
    /// pass the check in Awake.
    /// </summary>
    void OnDestroy()
    {
        LWCameraManager.GoToPortrait -= EnableAll;
        LWCameraManager.GoToLandscape -= DisableAll;
        instance = null;
    }

    /// <summary>
    /// Forces a negative y scale to flip the bookmark while the GUI is up. Using Abs keeps repeated
    /// calls from flipping it back.
    /// </summary>
    private void SetUp()
    {
        Vector3 scale = bookmarkButton.localScale;
        scale.y = -Mathf.Abs(scale.y);
        bookmarkButton.localScale = scale;
    }

    private void SetDown()
    {
        Vector3 scale = bookmarkButton.localScale;
        scale.y = Mathf.Abs(scale.y);
        bookmarkButton.localScale = scale;
    }

    private void OnScreenMaskClicked(GameObject sender)
    {
        Trigger();
    }

    /// <summary>
    /// Each navigation button follows the same order. It starts hiding the GUI, moves focus to the
    /// scroll, then opens the page.
    /// </summary>
    private void OnCharacterButtonClicked(GameObject sender)
    {
        Hide();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

        Scroll.Instance.ShowContent(ScrollPageType.CharacterSheet, null, null);
        // Opening the character sheet counts as seeing its warning, so both the active and the new
        // flag are cleared.
        if (IsWarningActive(BookGuiWarning.CharacterSheet)) {
            UnsetActiveWarning(BookGuiWarning.CharacterSheet);
        }
    }

    private void OnOptionsButtonClicked(GameObject sender)
    {
        Hide();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

        var input = new OptionsPage.InputData();
        input.fromMainMenu = false;
        Scroll.Instance.ShowContent(ScrollPageType.Options, input, null);
    }

    private void OnInventoryButtonClicked(GameObject sender)
    {
        Hide();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

        Scroll.Instance.ShowContent(ScrollPageType.Inventory, null, null);
    }

    private void OnEquipmentStatusButtonClicked(GameObject sender)
    {
        // The equipment warning button leads to the inventory page.
        OnInventoryButtonClicked(sender);
    }

    private void OnJournalButtonClicked(GameObject sender)
    {
        Hide();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

        Scroll.Instance.ShowContent(ScrollPageType.Journal, null, null);
        if (IsWarningActive(BookGuiWarning.Journal)) {
            UnsetActiveWarning(BookGuiWarning.Journal);
        }
    }

    private void OnMapButtonClicked(GameObject sender)
    {
        Hide();
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));

        Scroll.Instance.ShowContent(ScrollPageType.MapScroll, LWApplication.GetInstance().CurrentGame.GetCurrentMapChoice(), null);
    }

    /// <summary>
    /// Static, so it persists across scene instances of this manager. The book is notified only the
    /// first time.
    /// </summary>
    private static bool whiteShadeRemoved = false;
    private void RemoveWhiteShade()
    {
        if (!whiteShadeRemoved) {
            Book.Instance.OnWhiteShadeRemoved();
            whiteShadeRemoved = true;
        }

        var shadeAnimator = shade.GetComponent<GUIAnimationSpriteFade>();
        // The shade is recoloured to black, so later fades, movies and credits use a black
        // overlay.
        shadeAnimator.hiddenColor = new Color(0f, 0f, 0f, 0f);
        shadeAnimator.shownColor = new Color(0f, 0f, 0f, 1f);
    }

    /** Show the given movie clip fullscreen.
     *  Takes care of switching to the right animations, disabling input, hiding 
     *  the GUI and playing the movie.
     *  @param movieClip  The path to the movie to be played, without "Android/" and ".mp4"
     */
    public void PlayMovieFullscreen(string movieClip, Action whenFinished, bool playFinalCredits = false) {
        // Marks the clip as seen in user prefs under a key built from the clip path, before
        // anything plays.
        var userPrefs = LWApplication.GetInstance().UserPrefs;
        var seenMovieKey = string.Format("SeenMovie/{0}", movieClip);
        userPrefs.SetBool(seenMovieKey, true);

        bool loadingReady = false;
        LoadingScreen.Instance().ShowLoadingForLandscape(() => {

            // The shade is shown at once behind the loading screen. That is why the coroutine is
            // started with its fade-in turned off.
            GUIAnimation.Show(shade);
            LoadingScreen.Instance().SetCompletion(1f);
    
            LoadingScreen.Instance().WaitForLandscape(() => {
                LoadingScreen.Instance().SetCompletion(1f);
                loadingReady = true;
                if (loadingReady) {
                    LoadingScreen.Instance().HideLoading(() => {
                        StartCoroutine(PlayMovieFullscreenCo(movieClip, whenFinished, false, playFinalCredits));
                    });
                }
            });

        });

    }

    /// <summary>
    /// Input goes through the page bypass for the whole sequence, and the orientation mask is saved
    /// and later restored. whenFinished runs last, after input is handed back.
    /// </summary>
    public IEnumerator PlayMovieFullscreenCo(string movieClip, Action whenFinished, bool animateShadeIntro = true, bool playFinalCredits = false) {
        // Set up
        PageInputBypass.Instance.Enable();
        if (animateShadeIntro) {
            yield return GUIAnimation.AnimateShow(shade);
        }
        var mask = DeviceOrientationManager.Instance.SupportedOrientation;
        // Restricts orientation to the last two entries of the mask for the movie. The two empty
        // frames let that change apply before playback starts.
        DeviceOrientationManager.Instance.SetSupportedOrientations(new DeviceOrientationManager.OrientationMask(false, false, true, true));
        yield return null;
        yield return null;

        // Play the movie
        Handheld.PlayFullScreenMovie("Android/" + movieClip + ".mp4", Color.black, FullScreenMovieControlMode.CancelOnInput);
        yield return null;
        yield return null;

        // Flush unity's GUI.
        const int FlushFrameCount = 20;
        // Waits twenty frames after the movie call before continuing.
        for (int i = 0; i < FlushFrameCount; ++i) {
            yield return null;
        }

        // With credits, PlayCredits restores the saved orientation itself and the shade stays up
        // under the credits. Otherwise the orientation is restored here and the shade fades out.
        if (playFinalCredits) {
            yield return StartCoroutine(PlayCredits(mask));
        } else {
            // Tear down.
            DeviceOrientationManager.Instance.SetSupportedOrientations(mask);
            yield return null;
            yield return null;
            yield return GUIAnimation.AnimateHide(shade);
        }
        PageInputBypass.Instance.Disable();

        if (whenFinished != null) {
            whenFinished();
        }
    }

    /// <summary>
    /// Returned as a YieldInstruction, so a coroutine can yield on the shade fade.
    /// </summary>
    public YieldInstruction FadeToBlack() {
        return GUIAnimation.AnimateShow(shade);
    }

    public YieldInstruction FadeFromBlack() {
        return GUIAnimation.AnimateHide(shade);
    }

    /// <summary>
    /// Rolls the credits prefab upward over the shade until its end locator is reached or the
    /// player skips. Then it returns focus to the book and restores the orientation and music
    /// volume.
    /// </summary>
    IEnumerator PlayCredits(DeviceOrientationManager.OrientationMask savedOrientationMask) {
        // Turn up volume and start the music
        float oldVolume = AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.Music);
        // The music volume is forced to full for the credits, and the old value is put back once
        // the credits music fades out.
        AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.Music, 1f);
        AudioManager.instance.PlayCreditsMusic();

        // Show the credits above the shade.
        var creditsPrefab = BookResourceManager.GetCreditsContentPrefab();
        var creditsInstance = (GameObject)GameObject.Instantiate(creditsPrefab);
        var creditsInstanceTr = creditsInstance.transform;

        // Set up background position etc.
        var creditsSettings = creditsInstance.GetComponent<FinalCreditsSettings>();
        creditsSettings.keepAlive = true;
        // Centred on the bookstand at the shade's depth, plus the prefab's own offset, so the
        // credits draw at the shade's depth instead of their authored place.
        creditsInstanceTr.position = BookstandFsm.Instance.CurrentCenterPosition + new Vector3(0f, 0f, shade.transform.position.z) + creditsSettings.positionOffset;
        creditsInstanceTr.rotation = Quaternion.identity;
		var creditsScale = creditsSettings.localScale;
		// Only x and y take the mobile scale factor from settings, and z keeps the prefab value.
		var scaleFactor = LWApplication.GetInstance().Settings.GetFloat("Book/FinalCredits/MobileScaleFactor");
		creditsScale.x *= scaleFactor;
		creditsScale.y *= scaleFactor;
		creditsInstanceTr.localScale = creditsScale;
		creditsInstance.SetLayerRecursively(LayerMask.NameToLayer(creditsSettings.layerName));

        // Tear down unnecessary background stuff (animations, FX)
        GameObject.Destroy(creditsInstance.GetComponent<ContentAnimation>());
        foreach (var animation in creditsInstance.GetComponentsInChildren<ContentAnimation>(true)) {
            GameObject.Destroy(animation);
        }
        GameObject.Destroy(creditsInstance.GetComponent<Animation>());
        foreach (var animation in creditsInstance.GetComponentsInChildren<Animation>(true)) {
            GameObject.Destroy(animation);
        }
        foreach (var uniTextBox in creditsInstance.GetComponentsInChildren<UniTextBox>(true)) {
            // Each text box loads a style named after its current one with a "Final" prefix, then
            // its style is reset.
            uniTextBox.LoadStyle("Final" + uniTextBox.style.name);
            uniTextBox.SetStyle(null);
        }

        // Show the 'tap to skip' tip
        creditsSettings.finalCreditsOnly.SetActive(true);
        yield return null; // Required for text to show in the correct position.

        // Toggle the sprites' active state
        foreach (var sprite in creditsInstance.GetComponentsInChildren<UISprite>(true)) {
            // Flips every sprite's own active flag. Sprites authored inactive become visible, and
            // active ones are hidden.
            sprite.gameObject.SetActive(!sprite.gameObject.activeSelf);
        }

        // Scroll till the bottom position.
        float showSkipWarning = 0f;
        bool skipCredits = false;
        // Scroll distance is the start y minus the end locator y, plus twice the absolute vertical
        // offset. For example, 10 minus -40 plus 2 times 5 gives 60, which at scrollSpeed 20 lasts
        // 3 seconds.
        float remainingScroll = creditsInstanceTr.position.y - creditsSettings.creditsEndLocator.position.y + Mathf.Abs(creditsSettings.positionOffset.y * 2f);
        // Skipping takes two taps. The first shows the caption for 3 seconds, and only a second
        // tap inside that window ends the roll.
        System.Action SkipCredits = () => {
            if (showSkipWarning > 0f) {
                skipCredits = true;
            } else {
                showSkipWarning = 3f;
                creditsSettings.captionString = GUILocalization.Instance.Localize("MOVIE_TAP_TO_SKIP", "Tap to skip");
            }
        };
        PageInputBypass.Instance.OnClickEventHandler += SkipCredits;
        PageInputBypass.Instance.Enable();
        // Waits a frame before each step, so the first movement uses a real deltaTime.
        while (!skipCredits && remainingScroll > 0f) {
            yield return null;
            var scrollAmount = Time.deltaTime * creditsSettings.scrollSpeed;
            creditsInstanceTr.position += new Vector3(0f, scrollAmount, 0f);
            remainingScroll -= scrollAmount;

            if (showSkipWarning > 0f) {
                showSkipWarning -= Time.deltaTime;
                if (showSkipWarning <= 0f) {
                    creditsSettings.captionString = string.Empty;
                }
            }
        }
        // The achievement is granted only when the roll ran to its end.
        if (!skipCredits) {
            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.011");
        }
        // Detaches the skip handler before disabling the bypass, so later clicks no longer reach
        // this coroutine's closure.
        PageInputBypass.Instance.OnClickEventHandler -= SkipCredits;
        PageInputBypass.Instance.Disable();

        // Wait a bit longer when skipping
        if (skipCredits) {
            yield return new WaitForSeconds(0.1f);
        }

        // Tear down.
        GameObject.Destroy(creditsInstance);

        // Focus goes back to the book, and the loop waits for the bookstand's stable callback
        // before the orientation is unlocked.
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));

        bool bookStable = false;
        BookstandFsm.Instance.CallWhenStable(() => bookStable = true);
        while (!bookStable) {
            yield return null;
        }

        // Flush GUI.
        yield return null;
        yield return null;

        // Re-enable rotation
        DeviceOrientationManager.Instance.SetSupportedOrientations(savedOrientationMask);
        yield return null;
        yield return null;

        // Fade the music and restore the volume
        AudioManager.instance.StopCreditsMusic(1f, () => {
            AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.Music, oldVolume);
        });
    }
    #endregion
}
