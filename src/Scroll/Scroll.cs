/*
 * Singleton that owns the pages shown on the scroll, one slot per ScrollPageType, and swaps
 * between them with animations. ShowContent either reinitialises the current page or starts a
 * transition. In a transition the outgoing page plays its exit animation, then
 * OnExitAnimationEnded records it as the restorable previous page, deactivates it and brings in
 * the new page. OnEnterAnimationEnded closes the transition. While a transition runs, clicks go
 * through PageInputBypass to SkipAnimations, and actions queued via CallWhenContentTransitionEnded
 * fire when it ends.
 */
using UnityEngine;
using System;

public class Scroll : MonoBehaviour
{
	private static Scroll instance;
	private ScrollPage[] pages;
	private ScrollPage currentPage;
	private ScrollPage exitingPage;
	
	/// <summary>
	/// Type, state and exit delegate of the last restorable page, which RestorePreviousContent
	/// replays through ShowContent; reset to EmptyScroll when that page is disposed.
	/// </summary>
	private ScrollPageType previousPage;
	private object previousPageState;
	private Action<object> previousPageExitDelegate;
	
	private Transform pagesRoot;
	private bool isInContentTransition;
	/// <summary>
	/// Set when disposal is requested for the page still exiting, so OnExitAnimationEnded destroys
	/// it afterwards.
	/// </summary>
	private bool disposeExitingPageOnAnimationEnded;
	
	/// <summary>
	/// Input and output for the incoming page are held here until the outgoing page's exit
	/// animation ends.
	/// </summary>
	private object currentPageInputData;
	private Action<object> currentPageOutputDelegate;

	public ScrollChoicePage choicePage;

	public static Scroll Instance
	{
		get
		{
			return instance;
		}
	}
	
	public bool IsInContentTransition
	{
		get
		{
			return isInContentTransition;
		}
	}

	public void FocusGained()
	{
		if (currentPage != null) {
			currentPage.FocusGained();
		}
	}
	
	public void FocusLost()
	{
		if (currentPage != null) {
			currentPage.FocusLost();
		}
	}

	public void ClearPreviousPage()
	{
		previousPage = ScrollPageType.EmptyScroll;
		previousPageState = null;
		previousPageExitDelegate = null;
	}
	
	public void DisposeAllPages()
	{
		for(int i=0; i<pages.Length; ++i){
			if (pages[i] != null){
				GameObject.Destroy(pages[i].gameObject);
				pages[i] = null;
			}
		}
		ClearPreviousPage();
	}
	
	public void DisposePages(params ScrollPageType[] pageTypes)
	{
		foreach (var type in pageTypes) {
			int typeVal = (int)type;
			if (pages[typeVal] != null) {
				// The exiting page is still used by OnExitAnimationEnded, so its destruction is
				// deferred. The current page is never destroyed here; the request is only logged.
				if (exitingPage == pages[typeVal]) {
					Log.LogInfo("Cannot destroy page {0} while it is being exited! Disposal postponed to animation end.", pages[typeVal].name);
					disposeExitingPageOnAnimationEnded = true;
				} else if (currentPage == pages[typeVal]) {
					Log.LogWarning("Cannot destroy page {0} while it is the current page!", pages[typeVal].name);
				} else {
					// Drops the saved restore state tied to the page being destroyed.
					if (previousPage == type) {
						ClearPreviousPage();
					}
					GameObject.Destroy(pages[typeVal].gameObject);
					pages[typeVal] = null;
				}
			}
		}
	}

	public bool IsEmpty()
	{
		return currentPage == null || currentPage.GetPageType() == ScrollPageType.EmptyScroll;
	}
	
	public void ShowContent(ScrollPageType pageType, object inputData = null, Action<object> outputDelegate = null)
	{
		var page = pages[(int)pageType];
		if (page == null) {
			// create page from its prefab
			page = AddPageFromPrefab(pageType);
		}
		
		// Asking for the page already shown plays no animation and only hands it the new input and
		// output delegate.
		if (currentPage == page) {
			currentPage.InitializePageWhenCurrent(inputData, outputDelegate);
		} else {
			exitingPage = currentPage;
			currentPage = page;
			// Clicks skip animations for the duration of the transition; the handler is removed
			// when it ends.
			PageInputBypass.Instance.Enable();
			PageInputBypass.Instance.OnClickEventHandler += SkipAnimations;
			isInContentTransition = true;
			
			if (exitingPage != null) {
				currentPageInputData = inputData;
				currentPageOutputDelegate = outputDelegate;
				ScrollBookmarkController.Instance.Disable();
				exitingPage.PlayExitAnimation(OnExitAnimationEnded);
			} else {
				currentPageInputData = null;
				currentPageOutputDelegate = null;
				
				currentPage.gameObject.SetActive(true);
				currentPage.InitializePage(inputData, outputDelegate);
				// pre onentering animation snapshot
				var _preAnim = new ContentAnimationPlayer(currentPage.gameObject, "Exit");
				_preAnim.SkipAnimation();
				NGUITools.Broadcast("Refresh");
				// enter animation
				currentPage.PlayEnterAnimation(OnEnterAnimationEnded);
				ScrollBookmarkController.Instance.Enable();
			}
		}
	}
	
	public void RestorePreviousContent()
	{
		ShowContent(previousPage, previousPageState, previousPageExitDelegate);
	}
	
	public void OnExitAnimationEnded(ScrollPage page)
	{
		if (exitingPage != null) {
			// Only pages that report CanBeRestored replace the saved previous page; others leave
			// the earlier one in place.
			if (exitingPage.CanBeRestored()) {
				previousPage = exitingPage.GetPageType();
				previousPageState = exitingPage.GetRestoreState();
				previousPageExitDelegate = exitingPage.GetExitDelegate();
			}
				
			exitingPage.FinalizePage();
			exitingPage.gameObject.SetActive(false);
			if (disposeExitingPageOnAnimationEnded) {
				disposeExitingPageOnAnimationEnded = false;
				GameObject.Destroy(pages[(int)exitingPage.GetPageType()].gameObject);
				pages[(int)exitingPage.GetPageType()] = null;
			}
			exitingPage = null;
		}

		if (currentPage != null) {
			currentPage.gameObject.SetActive(true);
			currentPage.InitializePage(currentPageInputData, currentPageOutputDelegate);
			// pre onentering animation snapshot
			var _preAnim = new ContentAnimationPlayer(currentPage.gameObject, "Exit");
			_preAnim.SkipAnimation();
			NGUITools.Broadcast("Refresh");
			// enter animation
			currentPage.PlayEnterAnimation(OnEnterAnimationEnded);
			ScrollBookmarkController.Instance.Enable();
		}
		else
		{
			PageInputBypass.Instance.Disable();
			PageInputBypass.Instance.OnClickEventHandler -= SkipAnimations;
			isInContentTransition = false;
			
			// Queued actions run once and are then cleared, so each applies to a single transition
			// end.
			if (onContentTransitionEnded != null) {
				onContentTransitionEnded();
				onContentTransitionEnded = null;
			}
		}
	}

	private event Action onContentTransitionEnded;
	
	public void OnEnterAnimationEnded(ScrollPage page)
	{
		PageInputBypass.Instance.Disable();
		PageInputBypass.Instance.OnClickEventHandler -= SkipAnimations;
		isInContentTransition = false;
		
		if (onContentTransitionEnded != null) {
			onContentTransitionEnded();
			onContentTransitionEnded = null;
		}
		
		var tutorials = currentPage.GetTutorials();
		if (tutorials != null && tutorials.Length > 0) {
			BookstandFsm.Instance.ShowTutorialPopup(tutorials);
		}
	}
	
	public void SkipAnimations()
	{
		if (exitingPage != null) {
			exitingPage.SkipAnimation();
		}
		if (currentPage != null) {
			currentPage.SkipAnimation();
		}
	}
	
	public void InventoryContentChanged()
	{
		if (currentPage != null && currentPage.GetPageType() == ScrollPageType.Inventory) {
			((currentPage as InventoryPage)  as InventoryPage).ContentChanged();
		}
	}

	void Awake()
	{
		// A second Scroll throws; OnDestroy clears the slot so a later one can register.
		if ( instance != null )
			throw new Exception(string.Format("An object of type Scroll already exists: {0}",instance.name));
		instance=this;
		
		// One slot per enum value, so every ScrollPageType cast to int must be below the enum's
		// value count to index the array.
		pages = new ScrollPage[Enum.GetValues(typeof(ScrollPageType)).Length];
		isInContentTransition = false;
	}

	void Start()
	{
		var lwApp = LWApplication.GetInstance();

		pagesRoot = transform.FindChild("Pages");
		currentPage = null;
		exitingPage = null;

		previousPage = ScrollPageType.EmptyScroll;
		previousPageState = null;
		previousPageExitDelegate = null;
		
		// add statically defined pages (those already present in the root of the scroll)
		foreach (Transform child in pagesRoot) {
			var page = child.GetComponent<ScrollPage>();
			if (page != null) {
				AddPage(page);
			}
		}
		if (choicePage != null) {
			AddPage(choicePage);
		}
		
		// ReopenGameSettings is consumed once. It opens the options page instead of the empty
		// scroll, marked as coming from the main menu when no game is loaded.
		if (lwApp.ReopenGameSettings) {
			lwApp.ReopenGameSettings = false;
			var _in = new OptionsPage.InputData(){
				fromMainMenu = lwApp.CurrentGame == null
			};
			if (_in.fromMainMenu) {
				var mainMenuPage = GameObject.FindObjectOfType<MainMenuPage>();
				mainMenuPage.optionsButton.ForceSelected(true);
			}
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));
			ShowContent(ScrollPageType.Options, _in);
		} else {
			ShowContent(ScrollPageType.EmptyScroll);
		}
	}
	
	void OnDestroy()
	{
		DisposeAllPages();
		instance = null;
	}
	
	private void AddPage(ScrollPage pageToAdd)
	{
		int typeVal = (int)pageToAdd.GetPageType();
		if (pages[typeVal] == null) {
			pages[typeVal] = pageToAdd;
		} else {
			throw new Exception(string.Format("There is already a page of type {0} in the scroll manager!", pageToAdd.GetPageType()));
		}
	}
	
	private ScrollPage AddPageFromPrefab(ScrollPageType type)
	{
		ScrollPage newPage = null;
		var pagePrefab = BookResourceManager.GetPagePrefab(type);
		if (pagePrefab != null) {
			var go = GameObject.Instantiate(pagePrefab) as GameObject;
			// The page is created inactive with an identity local transform under pagesRoot;
			// ShowContent activates it when it becomes current.
			go.SetActive(false);
			go.name = pagePrefab.name;
			var goTransform = go.transform;
			goTransform.parent = pagesRoot;
			goTransform.localScale = Vector3.one;
			goTransform.localPosition = Vector3.zero;
			goTransform.localRotation = Quaternion.identity;
			AddPage(go.GetComponent<ScrollPage>());
			newPage = pages[(int)type];
		} else {
			throw new Exception(string.Format("Cannot find prefab of type {0}", type.ToString()));
		}
		return newPage;
	}
	
	/// <summary>
	/// Returns null when the slot is empty or holds a page that is not of the requested type.
	/// </summary>
	public Type GetPage <Type> (ScrollPageType pageType) where Type : ScrollPage
	{
		return pages[(int)pageType] as Type;
	}
	
	public void CallWhenContentTransitionEnded(Action action)
	{
		// Outside a transition the action runs immediately; during one it is queued.
		if (isInContentTransition) {
			onContentTransitionEnded += action;
		} else {
			action();
		}
	}
}
