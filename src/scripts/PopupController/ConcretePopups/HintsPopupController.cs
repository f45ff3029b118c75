/*
 * Shows a popup of hint pages taken from the scene hierarchy, lets the player page through them,
 * and toggles whether tutorials appear for one section. Awake groups the pages under each child of
 * HintsRoot into a dictionary keyed by part of the child's name, and also into one list of all
 * pages; the Set...Hints methods choose which list is shown, and SetCurrentHint swaps the visible
 * page. SetHintsSection must be called before ShowTutorials is read, because both its accessors
 * throw for Unknown while a game is loaded. Toggling the option writes to the current game state
 * and marks the section, and WillDisappear then copies that flag into the serialized game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HintsPopupController : PopupController
{
	public enum HintsSection
	{
		Unknown,
		Book,
		Combat,
		Lockpicking,
		ShantiCube
	}

    public GameObject objNextButton;
    public GameObject objPrevButton;

    public UniTextBox objHintsCtrlsLabel;

	private HintsSection hintsSection;
    private int totalPages;
    private List<Transform> allHintPages;
    private Dictionary<string, List<Transform>> hintDictionary;

    private int currentHintPage;
    private List<Transform> currentPageList;
    private GameObject currentHintObject;

    private OptionButton showTutorialsButton;

	/// <summary>
	/// Section whose flag changed during this showing, or Unknown if none changed; WillDisappear
	/// uses it to decide whether the serialized game needs updating.
	/// </summary>
	private HintsSection fixSavegame;

	private Action onBack;

    private bool playHover;
    private bool playClick;

    private new void Awake()
    {
        base.Awake();

		// Without a Book, the shade click plays a cancel sound and then calls whatever handler was
		// already on the shade.
		if (Book.Instance == null)
		{
			UIEventListener shadeListener = UIEventListener.Get(objShade);

			UIEventListener.VoidDelegate defaultDelegate = shadeListener.onClick;
			shadeListener.onClick = (go) =>
				{
					AudioManager.instance.PlaySound("sfx_paper_cancel");
					if (defaultDelegate != null)
						defaultDelegate(go);
				};
		}
		
        UIEventListener nextListener = UIEventListener.Get(objNextButton);

        nextListener.onHover = (go, s) =>
        {
            if (s)
                playHover = true;
        };
        nextListener.onClick = OnNextHintClicked;

        UIEventListener prevListener = UIEventListener.Get(objPrevButton);

        prevListener.onHover = (go, s) =>
        {
            if (s)
                playHover = true;
        };
        prevListener.onClick = OnPrevHintClicked;

        playHover = playHover;
        playClick = playClick;

        Transform hintsRoot = objContentsRoot.transform.Find("HintsRoot");
        allHintPages = new List<Transform>();
        hintDictionary = new Dictionary<string, List<Transform>>();

        foreach (Transform hintPager in hintsRoot)
        {
            List<Transform> pageList = new List<Transform>();

            foreach (Transform hintPage in hintPager)
            {
                pageList.Add(hintPage);
                allHintPages.Add(hintPage);
                hintPage.gameObject.SetActive(false);
            }

            // The key is the part after the first underscore and before any second one:
            // "Hints_Combat" and "Hints_Combat_2" both give "Combat", and a name with no
            // underscore is used whole.
            string[] substrings = hintPager.name.Split(new char[] { '_' }); 
            string remainingString = string.Empty;

            if (substrings.Length > 1)
            {
                remainingString = substrings[1];
            }
            else
            {
                remainingString = substrings[0];
            }

            // Dictionary.Add throws if two pagers produce the same key.
            hintDictionary.Add(remainingString, pageList);
        }

        showTutorialsButton = objContentsRoot.transform.Find("ShowTutorialRoot/SkipButton").GetComponent<OptionButton>();

        // With no game loaded there is nowhere to store the flag, so the option's whole row is
        // hidden.
        if (LWApplication.GetInstance().CurrentGame == null)
            showTutorialsButton.transform.parent.gameObject.SetActive(false);
        else
            UIEventListener.Get(showTutorialsButton.gameObject).onClick = OnShowTutorialButtonClicked;

        currentHintPage = 0;
        currentPageList = null;
        currentHintObject = null;

        // Passing true includes inactive children, so the labels on hidden hint pages are covered
        // too.
        var labelList = GetComponentsInChildren<UniTextBox>(true);

        foreach (var label in labelList)
        {
            label.purgeOnDisable = true;
        }
    }

    protected override int BackButtonPriority()
    {
        return 100;
    }

    public override void Dismiss(StandardButton button, object extraInfo = null)
    {
        // Without BookstandFsm the popup dismisses itself; the coroutine runs on GUILocalization
        // because OnDismissed deactivates this object, which would stop a coroutine hosted here.
        if (BookstandFsm.Instance == null)
        {
            WillDisappear();

            GUILocalization.Instance.StartCoroutine(OnDismissed(button, extraInfo));

            DeviceOrientationManager.Instance.UnlockRotation();
        }
        else
        {
            base.Dismiss(button, extraInfo);
        }
    }

	public void Show(IPopupControllerDelegate popDelegate, Action onBack)
	{
		this.onBack = onBack;
		Show(popDelegate);
	}

	public void SetHintsSection(HintsSection s)
	{
		hintsSection = s;
	}

    public void SetAllHints()
    {
        Flurry.BeginTimedEvent("TUTORIAL_POPUP", new [] { "categories", "all" });

        currentHintPage = 0;
        currentPageList = allHintPages;

        // The option is shown selected when tutorials are off, matching the "skip" value logged on
        // close.
        showTutorialsButton.ForceSelected(!ShowTutorials);
        
        SetCurrentHint();
    }

    public void SetSpecificHint(string hintCategory)
    {
        Flurry.BeginTimedEvent("TUTORIAL_POPUP", new [] { "categories", hintCategory });

        // An unknown category falls back to the full list of pages.
        if (!hintDictionary.ContainsKey(hintCategory))
        {
            SetAllHints();
        }
        else
        {
            currentPageList = hintDictionary[hintCategory];
            currentHintPage = 0;

            showTutorialsButton.ForceSelected(!ShowTutorials);
            
            SetCurrentHint();
        }
    }

    public void SetSpecificHints(List<string> hintCategories)
    {
        Flurry.BeginTimedEvent("TUTORIAL_POPUP", new [] { "categories", String.Join(", ", hintCategories.ToArray()) });

        currentPageList = new List<Transform>();
        currentHintPage = 0;

        // Pages are appended in the given category order, and unknown categories are skipped; if
        // none match, the full list is shown.
        foreach (string hintCategory in hintCategories)
        {
            if (hintDictionary.ContainsKey(hintCategory))
            {
                currentPageList.AddRange(hintDictionary[hintCategory]);
            }
        }
        
        if (currentPageList.Count == 0)
        {
            SetAllHints();
        }
        else
        {
            showTutorialsButton.ForceSelected(!ShowTutorials);
            
            SetCurrentHint();
        }
    }

    private void OnShowTutorialButtonClicked(GameObject sender)
    {
        OptionButton button = sender.GetComponent<OptionButton>();

        ShowTutorials = !ShowTutorials;

        button.ForceSelected(!ShowTutorials);
    }

    private void SetCurrentHint()
    {
        // The previous page jumps to the end of its exit animation before it is hidden.
        if (currentHintObject != null)
        {
            new ContentAnimationPlayer(currentHintObject, "Exit").SkipAnimation();

            currentHintObject.SetActive(false);
        }

        // Requires a non-empty page list and an index within it, which the paging methods keep by
        // wrapping.
        currentHintObject = currentPageList[currentHintPage].gameObject;

        currentHintObject.SetActive(true);

        new ContentAnimationPlayer(currentHintObject, "Intro").SkipAnimation();

        // The counter appears only when there are several pages; the third of five shows "3/5".
        if (currentPageList.Count > 1)
        {
            objHintsCtrlsLabel.transform.parent.gameObject.SetActive(true);

            objHintsCtrlsLabel.text = String.Format("{0:D}/{1:D}", currentHintPage + 1, currentPageList.Count);
            objHintsCtrlsLabel.FormatText();
        }
        else
        {
            objHintsCtrlsLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    private void OnNextHintClicked(GameObject sender)
    {
        DoNextHintClicked(true);
    }

    private void DoNextHintClicked(bool playSound)
    {
        if (playSound)
        {
            playClick = true;
            AudioManager.instance.PlaySound("sfx_paper_select");
        }

        currentHintPage++;

        // Paging past the last page wraps to the first.
        if (currentHintPage >= currentPageList.Count)
            currentHintPage = 0;

        SetCurrentHint();
    }

    private void OnPrevHintClicked(GameObject sender)
    {
        DoPrevHintClicked(true);
    }

    private void DoPrevHintClicked(bool playSound)
    {
        if (playSound)
        {
            playClick = true;
            AudioManager.instance.PlaySound("sfx_paper_select");
        }

        currentHintPage--;

        if (currentHintPage < 0)
            currentHintPage = currentPageList.Count - 1;

        SetCurrentHint();
    }

	private bool ShowTutorials
	{
		get
		{
			// Without a loaded game the getter reports true and the setter does nothing.
			bool show = true;
			GameState game = LWApplication.GetInstance().CurrentGame;
			if (game != null)
			{
				switch (hintsSection)
				{
					case HintsSection.Book:
						show = game.ShowTutorialsBook;
						break;
					case HintsSection.Combat:
						show = game.ShowTutorialsCombat;
						break;
					case HintsSection.Lockpicking:
						show = game.ShowTutorialsLockpicking;
						break;
					case HintsSection.ShantiCube:
						show = game.ShowTutorialsShantiCube;
						break;
					default:
						throw new Exception(string.Format("Unknown tutorial section: {0}", hintsSection));
				}
			}
			return show;
		}

		set
		{
			GameState game = LWApplication.GetInstance().CurrentGame;
			if (game != null)
			{
				switch (hintsSection)
				{
					case HintsSection.Book:
						game.ShowTutorialsBook = value;
						// Each setter branch records the section it changed for WillDisappear.
						fixSavegame = hintsSection;
						break;
					case HintsSection.Combat:
						game.ShowTutorialsCombat = value;
						fixSavegame = hintsSection;
						break;
					case HintsSection.Lockpicking:
						game.ShowTutorialsLockpicking = value;
						fixSavegame = hintsSection;
						break;
					case HintsSection.ShantiCube:
						game.ShowTutorialsShantiCube = value;
						fixSavegame = hintsSection;
						break;
					default:
						fixSavegame = HintsSection.Unknown;
						throw new Exception(string.Format("Unknown tutorial section: {0}", hintsSection));
				}
			}
		}
	}

	protected override void WillAppear()
	{
		// Cleared on every appearance so only toggles made during this showing trigger a savegame
		// update.
		fixSavegame = HintsSection.Unknown;
	}

	protected override void WillDisappear()
	{
        // Reads ShowTutorials, so with a loaded game and an Unknown section this throws.
        Flurry.EndTimedEvent("TUTORIAL_POPUP", new [] { "skip", (!ShowTutorials).ToString() });

		if (fixSavegame != HintsSection.Unknown)
		{
			// StartCoroutine runs FixSavegame up to its first yield at once, so it reads
			// fixSavegame before the next line clears it.
			GUILocalization.Instance.StartCoroutine(FixSavegame());
			fixSavegame = HintsSection.Unknown;
		}
	}

	private IEnumerator FixSavegame()
	{
		LWApplication application = LWApplication.GetInstance();
		// Skips the update when the game came from the cheats page or has no current story.
		if (!application.FromCheatsPage && application.CurrentGame.CurrentStory != null)
		{
			GameState gameState = application.CurrentGame;
			HintsSection section = fixSavegame;
			
			// Cannot access game state from lambda, so copy value here.
			bool showTutorial = false;

			switch (section)
			{
				case HintsSection.Book:
					showTutorial = gameState.ShowTutorialsBook;
					break;
				case HintsSection.Combat:
					showTutorial = gameState.ShowTutorialsCombat;
					break;
				case HintsSection.Lockpicking:
					showTutorial = gameState.ShowTutorialsLockpicking;
					break;
				case HintsSection.ShantiCube:
					showTutorial = gameState.ShowTutorialsShantiCube;
					break;
			}

			// For the Book section a busy icon is shown, and one frame passes so it can appear
			// before the update.
			if (section == HintsSection.Book)
			{
				// Display busy icon while fixing serialized game.
				BookGuiManager.Instance.SetBusyIcon(true);
				yield return null;
			}

			// The lambda writes the captured flag into the serialized game g for the same section.
			application.FixCurrentSerializedGame(g =>
				{
					switch (section)
					{
						case HintsSection.Book:
							g.ShowTutorialsBook = showTutorial;
							break;
						case HintsSection.Combat:
							g.ShowTutorialsCombat = showTutorial;
							break;
						case HintsSection.Lockpicking:
							g.ShowTutorialsLockpicking = showTutorial;
							break;
						case HintsSection.ShantiCube:
							g.ShowTutorialsShantiCube = showTutorial;
							break;
					}
				});

			if (section == HintsSection.Book)
			{
				BookGuiManager.Instance.SetBusyIcon(false);
			}
        }
        yield return null;
	}

    private IEnumerator OnDismissed(StandardButton button, object extraInfo)
    {
		if (onBack != null)
		{
			// onBack runs before the one-frame wait; the object is then deactivated, the delegate
			// notified, the back handler popped and the object destroyed.
			onBack();
		}

        yield return null;
        
        gameObject.SetActive(false);
        
        DidDisappear();
        
        IPopupControllerDelegate popupDelegate = GetPopupDelegate<IPopupControllerDelegate>();
        popupDelegate.PopupControllerDismissed(this, button, extraInfo);

        backHandler.Pop();

        UnityEngine.Object.Destroy(this.gameObject);
    }
}
