/*
 * Runs the combat GUI: it registers itself as the arena's GUI manager, wires the pause button and
 * the Android back handler, and shows, hides or blocks the NGUI panel and its input. QTE widgets
 * are created lazily from Resources prefabs under QTERoot and cached by prefab path, so every
 * lookup for one path returns the same instance. Hints and tutorial popups are created from one
 * prefab; tutorial popups also pause combat and resume it when they close. The cache is built in
 * Awake and uiCamera is found in Start, so calls that use either need those methods to have run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LWGuiManager : MonoBehaviour 
{
    public LWGameButton pauseButton;
    public LWPowersWheel powersWheel;
    public LWSpriteFader slowMotionSprite;
    public LWSpriteFader flashSprite;
    public SeamSpriteFx seamSprite;
    public LWPlayerGui playerGui;

    /// <summary>
    /// Maps a Resources path to its one live QTE instance; it is created in Awake, so any GetQTE
    /// call before Awake fails.
    /// </summary>
    private Dictionary<string, GameObject> qteInstances;


    public GameObject QTERoot;

    public string defaultMultiplePrecisionQTEPrefab = "Combat/Prefabs/QTE/MultiplePrecisionQTE";
    public string defaultPrecisionQTEPrefab = "Combat/Prefabs/QTE/PrecisionQTE";
    public string defaultChargeQTE = "Combat/Prefabs/QTE/ChargeQTE";
    public string defaultSwipeQTE = "Combat/Prefabs/QTE/SwipeQTE";
    public string defaultPrecisionSwipeQTE = "Combat/Prefabs/QTE/PrecisionSwipeQTE";
    public string defaultCurvedSwipeQTE = "Combat/Prefabs/QTE/CurvedSwipeQTE";
    
    private UIPanel panel;

    private GameObject hintsPopupInstance;
    private AndroidBackManager.Token backHandler;
    private UICamera uiCamera;

    /// <summary>
    /// Loads the prefab, parents the instance under QTERoot with an identity local transform and
    /// records it in the cache. Dictionary.Add throws on a duplicate key, so this is reached only
    /// through GetQTE after a cache miss.
    /// </summary>
    private T InstanceQTE<T>(string prefabPath) where T : Component
    {
        GameObject prefab = Resources.Load(prefabPath) as GameObject;
        GameObject instance = (GameObject)GameObject.Instantiate(prefab);
        instance.transform.parent = QTERoot.transform;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;
        qteInstances.Add(prefabPath, instance);
        return instance.GetComponent<T>();
    }

    /// <summary>
    /// An explicit Prefab on the descriptor wins; otherwise the runtime type picks a default, and
    /// the first matching test wins. For example, an LWChargeQTEDescriptor with an empty Prefab
    /// resolves to defaultChargeQTE.
    /// </summary>
    public T GetQTE<T>(LWQTEDescriptor desc) where T : Component
    {
        string prefab = null;

        if (string.IsNullOrEmpty(desc.Prefab))
        {
            if ((object)desc is LWPrecisionQTEDescriptor)
                prefab = defaultPrecisionQTEPrefab;
            else if ((object)desc is LWMultiplePrecisionQTEDescriptor)
                prefab = defaultMultiplePrecisionQTEPrefab;
            else if ((object)desc is LWChargeQTEDescriptor)
                prefab = defaultChargeQTE;
            else if ((object)desc is LWSwipeQTEDescriptor)
                prefab = defaultSwipeQTE;
            else if ((object)desc is LWCurvedSwipeQTEDescriptor)
                prefab = defaultCurvedSwipeQTE;
        }
        else
        {
            prefab = desc.Prefab;
        }

        return GetQTE<T>(prefab);
    }

    /// <summary>
    /// A cached instance is reused even when a different T is requested for the same path;
    /// GetComponent returns null if that instance has no T.
    /// </summary>
    public T GetQTE<T>(string prefabPath) where T : Component
    {
        if (qteInstances.ContainsKey(prefabPath))
            return qteInstances[prefabPath].GetComponent<T>();

        return InstanceQTE<T>(prefabPath);
    }

    /// <summary>
    /// These properties use the same cache key as descriptor lookups that resolve to a default
    /// path, so both routes return the same object.
    /// </summary>
    public LWMultiplePrecisionQTE MultiplePrecisionQTE
    {
        get { return GetQTE<LWMultiplePrecisionQTE>(defaultMultiplePrecisionQTEPrefab); }
    }

    public LWPrecisionQTE precisionQTE
    {
        get { return GetQTE<LWPrecisionQTE>(defaultPrecisionQTEPrefab); }
    }

    public LWChargeQTE chargeQTE
    {
        get { return GetQTE<LWChargeQTE>(defaultChargeQTE); }
    }

    public LWSwipeQTE swipeQTE
    {
        get { return GetQTE<LWSwipeQTE>(defaultSwipeQTE); }
    }

    public LWPrecisionSwipeQTE precisionSwipeQTE
    {
        get { return GetQTE<LWPrecisionSwipeQTE>(defaultPrecisionSwipeQTE); }
    }

    public LWCurvedSwipeQTE curvedSwipeQTE
    {
        get { return GetQTE<LWCurvedSwipeQTE>(defaultCurvedSwipeQTE); }
    }

	void Awake()
    {
        LWArenaManager.guiManager = this;
        // The pause button plays its sound before asking the arena to pause.
        pauseButton.onClickMethod = delegate(LWGameButton obj) {
            AudioManager.instance.PlaySound("sfx_paper_select");
            LWArenaManager.Instance.OnPause();
        };

        panel = GetComponent<UIPanel>();

        qteInstances = new Dictionary<string, GameObject>();

        hintsPopupInstance = null;
    }

    void Start()
    {
        uiCamera = GetComponentInChildren<UICamera>();
        playerGui = GameObject.FindObjectOfType(typeof(LWPlayerGui)) as LWPlayerGui;
        // uiCamera is assigned only here, so DisableInput, EnableInput and this handler rely on
        // Start having run. The back key simulates a tap on the pause button.
        backHandler = AndroidBackManager.PushHandler(() => {
            uiCamera.VirtualClick(pauseButton.transform);
        }, 0);
    }
	void Update ()
    {
    }

    void OnDestroy()
    {
        // Pops the token so the back key no longer targets this destroyed GUI.
        backHandler.Pop();
    }

    public void DisableInput()
    {
        uiCamera.enabled = false;
    }

    public void EnableInput()
    {
        uiCamera.enabled = true;
    }

    public UICamera GetUICamera()
    {
        return uiCamera;
    }

    public void HideGui()
    {
        // Both steps are needed: disabling stops the panel, and zero alpha hides it. ShowGui
        // undoes both.
        panel.enabled = false;
        panel.alpha = 0f;
    }

    public void ShowGui()
    {
        panel.enabled = true;
        panel.alpha = 1f;
    }

    public void ResetGui()
    {
        // The panel is switched off and on, then every NGUI object gets a Refresh message.
        panel.enabled = false;
        panel.enabled = true;
        NGUITools.Broadcast("Refresh");
    }

    /// <summary>
    /// Each call creates a new popup under this manager and replaces the stored reference.
    /// </summary>
    private HintsPopupController LoadHintsPopup()
    {
        GameObject prefab = null;
        prefab = Resources.Load("Combat/Prefabs/Gui/CombatTutorialPopup") as GameObject;
        hintsPopupInstance = GameObject.Instantiate(prefab) as GameObject;
        hintsPopupInstance.transform.parent = transform;
        hintsPopupInstance.transform.localPosition = Vector3.zero;
        hintsPopupInstance.transform.localRotation = Quaternion.identity;
        hintsPopupInstance.transform.localScale = Vector3.one;

        return hintsPopupInstance.GetComponent<HintsPopupController>();
    }

    /// <summary>
    /// Adapts the popup callbacks to three optional actions. Every button press is accepted, and a
    /// dismissal with Yes, No or Back runs the matching action if one is set; any other button
    /// throws.
    /// </summary>
    private class SimplePopupDelegate : IPopupControllerDelegate
    {
        private Action yesAction;
        private Action noAction;
        private Action backAction;

        public SimplePopupDelegate(Action onYes, Action onNo, Action onBack)
        {
            yesAction = onYes;
            noAction = onNo;
            backAction = onBack;
        }

        public void PopupControllerWillAppear(PopupController controller){}
        public void PopupControllerDidAppear(PopupController controller) {}
        public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button) { return true; }
        public void PopupControllerWillDisappear(PopupController controller) {}
        public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo)
        {
            if (button == PopupController.StandardButton.Yes)
            {
                if (yesAction != null)
                    yesAction();
            }
            else if (button == PopupController.StandardButton.No)
            {
                if (noAction != null)
                    noAction();
            }
            else if (button == PopupController.StandardButton.Back)
            {
                if (backAction != null)
                    backAction();
            }   
            else
            {
                throw new Exception(string.Format("Unknown button type: {0}", button.ToString()));
            }
        }
    }

    /// <summary>
    /// Completion handler for tutorial popups: it resumes combat and then clears the popup
    /// reference.
    /// </summary>
    private void HideTutorialPopup()
    {
        LWArenaManager.Instance.SetCombatPaused(false);
        HideHintsPopup();
    }

    public void HideHintsPopup()
    {
        // Only the stored reference is cleared; the popup object itself is left alone.
        if (hintsPopupInstance != null)
        {
            hintsPopupInstance = null;
        }
    }

    /// <summary>
    /// Shows every combat hint without pausing combat. onBack runs only when the popup is dismissed
    /// with Back.
    /// </summary>
    public void ShowHintsPopup(Action onBack = null)
    {
        var controller = LoadHintsPopup();
        controller.SetHintsSection(HintsPopupController.HintsSection.Combat);
        controller.SetAllHints();
        controller.Show(new SimplePopupDelegate(null, null, onBack));
    }

    /// <summary>
    /// Returns false and shows nothing when the debug skip setting is on in a debug build, when
    /// entered from the cheats page, or when the game state rejects the name. Otherwise it marks
    /// the tutorial shown before displaying it, pauses combat and passes HideTutorialPopup to Show.
    /// </summary>
    public bool ShowTutorialPopup(string tutorialName)
    {
        LWApplication game = LWApplication.GetInstance();

        if (Debug.isDebugBuild && game.Settings.GetBool("Common/Debug/SkipTutorial", false))
            return false;

        if (game.FromCheatsPage)
            return false;
        
        GameState state = game.CurrentGame;
        if (!state.CanShowTutorialCombat(tutorialName))
            return false;

        state.SetTutorialShown(tutorialName);

        LWArenaManager.Instance.SetCombatPaused(true);

        var controller = LoadHintsPopup();
        controller.SetHintsSection(HintsPopupController.HintsSection.Combat);
        controller.SetSpecificHint(tutorialName);

        controller.Show(new SimplePopupDelegate(null, null, null), HideTutorialPopup);

        return true;
    }

    public bool ShowTutorialPopup(List<string> tutorialNames)
    {
        LWApplication game = LWApplication.GetInstance();

        if (Debug.isDebugBuild && game.Settings.GetBool("Common/Debug/SkipTutorial", false))
            return false;

        if (game.FromCheatsPage)
            return false;

        // Only names that pass CanShowTutorialCombat are marked shown and displayed. For ["a","b"]
        // where only "b" passes, only "b" appears; if none pass, combat is never paused.
        List<string> showable = new List<string>();

        GameState state = game.CurrentGame;
        foreach (var tutorialName in tutorialNames)
        {
            if (!state.CanShowTutorialCombat(tutorialName))
                continue;

            showable.Add(tutorialName);
            state.SetTutorialShown(tutorialName);
        }

        if (showable.Count == 0)
            return false;

        LWArenaManager.Instance.SetCombatPaused(true);

        var controller = LoadHintsPopup();
        controller.SetHintsSection(HintsPopupController.HintsSection.Combat);
        controller.SetSpecificHints(showable);

        // In this overload combat resumes only through the Back dismissal action.
        controller.Show(new SimplePopupDelegate(null, null, HideTutorialPopup));

        return true;
    }
}
