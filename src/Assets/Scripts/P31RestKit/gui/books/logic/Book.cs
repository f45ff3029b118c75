/*
 * Drives the page-turning book that shows either the menu or a running story, switching between a
 * MenuPageManager and a DynamicPageManager according to bookMode and feeding input and flip
 * results through a shared FlipManager. Start builds the flip manager, picks Menu or Story mode
 * from whether a game is loaded, and initialises that mode. When a page's intro animation ends,
 * IntroAnimationEndedMenu or IntroAnimationEndedStory reads the page tag or reading state to
 * decide what comes next: tearing down one mode and starting the other, changing story, reverting
 * saves or queuing an autosave. Public handlers run when the player leaves a choice, loot, map,
 * minigame, combat or end-chapter screen. Each records the result in the current game, marks the
 * pending button on the current page, jumps the story and refreshes the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using UnityEngine;

/// <summary>
/// This class configures everything needed to represent a book in the apps.
/// </summary>
public class Book : MonoBehaviour
{
	#region Private Members
	/// <summary>
	/// Single live book, set in Awake and cleared in OnDestroy; a second Book waking while one
	/// exists throws.
	/// </summary>
	private static Book instance;
	public static Book Instance {
		get { return instance; }
	}
	
	/// <summary>
	/// Flip definitions assigned on the component and handed to the FlipManager in Start.
	/// </summary>
	public Flip[] flips;	
	
	/// <summary>
	/// One-shot callback run by PageFlipped after the next completed flip, then cleared;
	/// FlipToLastPage is what sets it.
	/// </summary>
	private Action afterFlip;
	
	/// <summary>
	/// Selects which page manager GetCurrentPageManager returns; Unknown only until Start picks
	/// Menu or Story, and any call made while it is Unknown throws.
	/// </summary>
	private BookMode bookMode;
	
	private BookmarkController guiBookmark;
	
	private Transform myTransform;
	private Transform pagesRootTr;	
	private DynamicPageManager dynamicPageManager;
	public DynamicPageManager DynamicPageManager {
		get { return dynamicPageManager; }
	}
	private MenuPageManager menuPageManager;
	private FlipManager flipManager;
	public FlipManager FlipManager {
		get { return flipManager; }
	}	
	private MenuFlowState menuFlowState;
	
	private StoryReadingState storyReadingState;
	public StoryReadingState StoryReadingState {
		get { return storyReadingState; }
	}
	
	/// <summary>
	/// Kind of save to write at the next AutoSave; AutoSave resets it to None, so each value
	/// triggers at most one save.
	/// </summary>
	private SaveGameType nextAutoSaveType;
	public SaveGameType NextAutoSaveType {
		get { return nextAutoSaveType; }
		set { nextAutoSaveType = value; }
	}
	
	/// <summary>
	/// Android back-button registration for the current mode; it is popped before each new push and
	/// again in OnDestroy.
	/// </summary>
	private AndroidBackManager.Token backHandler;

	/// <summary>
	/// Image group for the loaded story, looked up from the story's imageGroup whenever a story is
	/// (re)initialised.
	/// </summary>
	private FillerImageGroup currentFillerImageGroup;
	public FillerImageGroup CurrentFillerImageGroup {
		get { return currentFillerImageGroup; }
		set { currentFillerImageGroup = value; }
	}
	#endregion
	
	#region Public Methods	
		
	
	/// <summary>
	/// Only legal in Menu mode; in Story mode there is no menu page manager to push to, so it
	/// throws instead.
	/// </summary>
	public void PushMenuPage(PageTypeEnum pageType)
	{
		if (bookMode == BookMode.Menu) {
			menuPageManager.PushPage(pageType);
		} else {
			throw new Exception(string.Format("Cannot push menu page {0}, invalid book mode: {1}", pageType.ToString(), bookMode.ToString()));
		}
	}
	
	
	/// <summary>
	/// Resets the application's story state to a fresh one for the current story id before letting
	/// the dynamic page manager rebuild from it.
	/// </summary>
	public void UpdateStoryState()
	{
		LWApplication application = LWApplication.GetInstance();
		application.CurrentStoryState = new CurrentStoryState(false);
		application.CurrentStoryState.StoryId = application.CurrentStory.storyId;
		dynamicPageManager.UpdateStoryState();
	}
	
	
	/// <summary>
	/// Runs when the choice scroll closes: it records the decided branch, marks the page's first
	/// undecided branch button, jumps to the chosen destination and replays the page, then requests
	/// a recovery save for the next autosave.
	/// </summary>
	public void OnChoicePageExit(object choiceObj)
	{
		LWApplication application = LWApplication.GetInstance();
		
		ScrollChoicePage.ChoiceOutput choiceOutput = choiceObj as ScrollChoicePage.ChoiceOutput;
		
		StorySchema.Choice choice = choiceOutput.choice;
		if (choice == null) {
			throw new System.Exception(string.Format("'choiceObj' type is {0} instead of expected {1}.",
					(choiceObj != null ? choiceObj.GetType().ToString() : "null"),
					typeof(StorySchema.Choice).ToString()));
		}
		
		string destination = choiceOutput.destination;
		
		// The owner node of the current branch is what SetBranchDecided keys the decision by, so
		// it must be read before the current branch is cleared below.
		StorySchema.OutcomeBranch branch = application.CurrentGame.GetCurrentBranch();
		string nodeId = application.GetOwnerNode(branch);
		application.CurrentGame.SetBranchDecided(application.CurrentStory.storyId,
				nodeId, choice.icon, destination, choiceOutput.successStatus);
		
		// Focus goes back to the book and a Refresh broadcast updates widgets before the page
		// buttons are inspected and changed.
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		NGUITools.Broadcast("Refresh");
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		BranchButtonController button = GetUndecidedBranchButton(page);
		if (button == null) {
			throw new System.Exception("Undecided branch button not found in current page!");
		}
		button.ShowDecided(choice.icon, choiceOutput.successStatus, true);
		
		// The button is marked on the old page before the jump, since after Jump CurrentPage may
		// point at the destination's content.
		dynamicPageManager.Jump(destination);
				
		// Clearing the current branch ends the pending choice so it is not offered again when the
		// page is rebuilt.
		application.CurrentGame.SetCurrentBranch(null);
		
		flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
		dynamicPageManager.PlayIntroAnimation();		
		
		// Recovery is not below Recovery in SaveGameType order, so AutoSaveWithBusyIcon saves
		// without showing the busy icon.
		nextAutoSaveType = SaveGameType.Recovery;
	}
	
	
	/// <summary>
	/// Resolves a finished minigame session. A minigame launched from a multi-choice page is stored
	/// as a decided branch using the minigame's action icon; otherwise the node's immediate effects
	/// are evaluated and the minigame is stored as played. comingFromBookMenu is true when called
	/// during game loading, where the intro animation is left to the normal flip.
	/// </summary>
	public void OnReturnFromMinigame(bool comingFromBookMenu)
	{
		LWApplication application = LWApplication.GetInstance();
		
		StorySchema.MinigameSession minigame = application.CurrentGame.CurrentMinigameSession;
		
		// Get destination node before setting the minigame result, since the node may be content-sensitive
		string destinationNode;
		if (minigame.isWon) {
			destinationNode = minigame.onSuccess;
		} else {
			destinationNode = minigame.onFailure;
		}
		
		// For a minigame started from its own node, that node's Item must be an OutcomeMinigame
		// whose effects are applied once here.
		if (!minigame.isLaunchedFromMultiChoice) {
			StorySchema.Node node = application.CurrentStory.nodeMap[minigame.nodeId];
			StorySchema.OutcomeMinigame outcomeMinigame = node.Item as StorySchema.OutcomeMinigame;
			
			StorySchema.Effect.EvalImmediateEffects(outcomeMinigame.effects);
			
			application.CurrentGame.SetMinigamePlayed(application.CurrentStory.storyId,
					minigame.nodeId, minigame.type, minigame.isWon, destinationNode);
		} else {
			application.CurrentGame.SetBranchDecided(application.CurrentStory.storyId,
					minigame.nodeId, StorySchema.Story.GetMinigameAction(minigame.type),
					destinationNode, minigame.isWon);
		}
		
		NGUITools.Broadcast("Refresh");
				
		// The page content root is activated before the buttons are searched, because
		// GetComponentsInChildren skips inactive objects by default.
		dynamicPageManager.CurrentPage.FindChild("ContentRoot").gameObject.SetActive(true);
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		if (!minigame.isLaunchedFromMultiChoice) {
			MinigameButtonController button = GetUnplayedMinigameButton(page);
			if (button == null) {
				throw new System.Exception("Unplayed minigame button not found in current page!");
			}
			button.ShowPlayed(minigame.isWon);
		} else {
			BranchButtonController button = GetUndecidedBranchButton(page);
			if (button == null) {
				throw new System.Exception("Undecided branch button not found in current page!");
			}
			button.ShowDecided(StorySchema.Story.GetMinigameAction(minigame.type), minigame.isWon, false);
		}
		
		// Jumping after the button update keeps the visual state of the page being left consistent
		// with the saved result.
		dynamicPageManager.Jump(destinationNode);
		
		flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
		if (!comingFromBookMenu) {
			dynamicPageManager.PlayIntroAnimation();
		}
		
		// The session is cleared last because every step above reads it; InitStoryMode uses a
		// non-null session to know a minigame is still pending.
		application.CurrentGame.CurrentMinigameSession = null;
	}
		
	
	/// <summary>
	/// Flips forward to the last prepared page first if one is pending, then records the map
	/// destination for the current map choice, marks the undecided map button and jumps to the
	/// destination inside the post-flip callback.
	/// </summary>
	public void OnMapDestinationChosen(string destinationNode)
	{
		FlipToLastPage(delegate {
			LWApplication application = LWApplication.GetInstance();
			
			StorySchema.OutcomeMap map = application.CurrentGame.GetCurrentMapChoice();
			string nodeId = application.GetOwnerNode(map);
			application.CurrentGame.SetMapChoiceDestination(application.CurrentStory.storyId,
					nodeId, destinationNode);
			
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
			NGUITools.Broadcast("Refresh");
			
			Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
			MapButtonController button = GetUndecidedMapButton(page);
			if (button == null) {
				throw new System.Exception("Undecided map button not found in current page!");
			}
			button.ShowDecided();
			
			dynamicPageManager.Jump(destinationNode);
			
			application.CurrentGame.SetCurrentMapChoice(null);
			
			flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
			dynamicPageManager.PlayIntroAnimation();
			
			nextAutoSaveType = SaveGameType.Recovery;
		});
	}
	
	
	/// <summary>
	/// When loot items remain, only focus returns to the book and the loot stays pending. Once the
	/// set is empty, the outcome's immediate effects are evaluated; their result is the node to
	/// jump to. The loot is then marked claimed, the loot button updated and the current loot
	/// cleared.
	/// </summary>
	public void OnLootPageExit(object outputData)
	{
		LWApplication application = LWApplication.GetInstance();
		LootSet loots = application.CurrentSave.GetCurrentLootSet();
		
		StorySchema.OutcomeLoot outcome = loots.outcome;
		
		if (!loots.IsEmpty()) {
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		} else {
			string destinationNode = StorySchema.Effect.EvalImmediateEffects(outcome.effects);
			string nodeId = application.GetOwnerNode(outcome);
			application.CurrentGame.SetLootClaimed(application.CurrentStory.storyId, nodeId);
			
			BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
			NGUITools.Broadcast("Refresh");
			
			Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
			LootButtonController button = GetUnclaimedLootButton(page);
			if (button == null) {
				throw new System.Exception("Unclaimed loot button not found in current page!");
			}
			button.ShowClaimed();
			
			dynamicPageManager.Jump(destinationNode);
			
			application.CurrentSave.SetCurrentLoot(null);
			
			flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
			dynamicPageManager.PlayIntroAnimation();
		}
	}
	
	
	/// <summary>
	/// Ends a chapter. The current map location is cleared, the map scroll pages are released and
	/// input is blocked until the end sequence finishes. After music stops, the end sequence runs
	/// either directly or after a full-screen movie. The movie name comes from the setting
	/// "Book/EndChapter/Movie/&lt;storyId&gt;", and an empty name means no movie.
	/// </summary>
	public void OnEndChapterPageExit(object outputData)
	{
		LWApplication application = LWApplication.GetInstance();
		application.CurrentSave.CurrentLocationId = null;
		
		Scroll.Instance.DisposePages(ScrollPageType.MapScroll);
		
		PageInputBypass.Instance.Enable();
		AudioManager.instance.StopMusic(delegate {
			Registry settings = application.Settings;
			string movieName = settings.GetString(string.Format("Book/EndChapter/Movie/{0}",
					application.CurrentStory.storyId), string.Empty);
			if (string.IsNullOrEmpty(movieName)) {
				EndChapterSequence(outputData as StorySchema.OutcomeEnd, delegate {
					PageInputBypass.Instance.Disable();
				});
			} else {
				StorySchema.OutcomeEnd outcome = outputData as StorySchema.OutcomeEnd;
				
				// HACK: muting GUI volume, restoring it later
				application.PlayFinalCredits = outcome.scope == StorySchema.EndScope.Book;
				if (application.PlayFinalCredits) {
					application.SavedGUIVolume =
							AudioManager.instance.GetChannelVolume(AudioManager.ChannelType.GUI);
					AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.GUI, 0f);
				}
				
				BookGuiManager.Instance.PlayMovieFullscreen(movieName, delegate {
					EndChapterSequence(outputData as StorySchema.OutcomeEnd, delegate {
						PageInputBypass.Instance.Disable();
					});
				}, application.PlayFinalCredits);
			}
		});
	}
	
	
	/// <summary>
	/// Completes a won combat once its loot has been dealt with. The jump target is the first valid
	/// goto among the combat node's effects, and the combat is recorded as looted before the button
	/// is marked done. CurrentCombatNode is cleared last, since InitStoryMode treats a non-empty
	/// value as a combat still to resume.
	/// </summary>
	public void CompleteCombatAfterLoot(object outputData)
	{
		LWApplication application = LWApplication.GetInstance();
		application.CurrentSave.SetCurrentLoot(null);
		
		string combatId = application.CurrentSave.CurrentCombatNode;
		StorySchema.Node node = application.CurrentStory.nodeMap[combatId];
		StorySchema.OutcomeCombat combat = node.Item as StorySchema.OutcomeCombat;
		
		string destinationNode = StorySchema.Effect.FindFirstValidGoto(combat.effects);
		
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		CombatButtonController button = GetUnplayedCombatButton(page);
		if (button == null) {
			throw new System.Exception("Unplayed combat button not found in current page!");
		}
		
		application.CurrentGame.SetCombatLooted(application.CurrentStory.storyId, combatId);
		
		button.ShowDone();
		
		dynamicPageManager.Jump(destinationNode);
		
		flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
		dynamicPageManager.PlayIntroAnimation();
		
		application.CurrentSave.CurrentCombatNode = null;
	}
	
	
	/// <summary>
	/// Finishes an ambush's loot by clearing both the loot and the stored ambush location, then
	/// resets the map button to undecided so the player chooses a destination again.
	/// </summary>
	public void ReturnToMapAfterLoot(object outputData)
	{
		LWApplication application = LWApplication.GetInstance();
		application.CurrentSave.SetCurrentLoot(null);
		application.CurrentSave.CurrentLocationAfterAmbush = null;
		
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		MapButtonController button = GetUndecidedMapButton(page);
		if (button == null) {
			throw new System.Exception("Undecided map button not found in current page!");
		}
		button.ShowUndecided();
		
		flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
		dynamicPageManager.PlayIntroAnimation();
	}
		
		
	/// <summary>
	/// Any exception from FullFlip, including the one raised when there is no page in that
	/// direction, is caught and dropped, so callers can request a flip without checking first.
	/// </summary>
	public void TryFullFlip(Flip.FlipType flipType)
	{
		try {
			FullFlip(flipType, null);
		} catch {
		}
	}
	
	
	/// <summary>
	/// Forward types need a next page and backward types a previous page in the current mode's page
	/// manager; otherwise it throws. onEnded is passed through to the flip manager.
	/// </summary>
	public void FullFlip(Flip.FlipType flipType, Action onEnded = null)
	{
		bool forward = Flip.IsForward(flipType);
		if ((forward && GetCurrentPageManager().NextPage != null)
				|| (!forward && GetCurrentPageManager().PreviousPage != null)) {
			flipManager.FullFlip(GetCurrentPageManager(), flipType, onEnded);
		} else {
			throw new Exception(string.Format("Cannot auto flip {0}, missing {1} page!",
					(forward ? "forward" : "backward"), (forward ? "next" : "previous")));
		}
	}
	
	
	/// <summary>
	/// The hint calls below do nothing before Start has created the flip manager.
	/// </summary>
	public void SetFlipHintEnabled(bool flag)
	{
		if (flipManager != null) {
			flipManager.SetFlipHintEnabled(flag);
		}
	}
	
	
	public void LockFlipHint()
	{
		if (flipManager != null) {
			flipManager.LockFlipHint();
		}
	}
	
	
	public void UnlockFlipHint()
	{
		if (flipManager != null) {
			flipManager.UnlockFlipHint();
		}
	}
	
	
	/// <summary>
	/// Unlike the hint calls above, this one has no null guard and needs Start to have run.
	/// </summary>
	public bool IsFlipHintLocked()
	{
		return flipManager.IsFlipHintLocked();
	}
	
	
	/// <summary>
	/// Applies an item's belt action: it logs an analytics event with the item id and long node id,
	/// adds the technique's refill points to health, endurance and Kai power, and removes one unit
	/// of the item. It then refreshes the inventory and choices, which may depend on the changed
	/// stats.
	/// </summary>
	public void ConsumeBeltAction(LWItem item)
	{
		Flurry.LogEvent("BOOK_BELT_ACTION", new string[] {
				"action", item.Prototype.id,
				"node", GetCurrentNodeLongId()
		});
		
		PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
		
		LWItemTechnique technique = item.BeltAction;
		
		playerState.Health.Increase(technique.LifeRefillPts);
		playerState.Endurance.Increase(technique.EnduranceRefillPts);
		playerState.KaiPower.Increase(technique.KaiRefillPts);
		playerState.Equipment.RemoveItem(item, 1, true, false);
				
		Scroll.Instance.InventoryContentChanged();
		ScrollChoicePage.RefreshChoices();
	}
	
	
	/// <summary>
	/// An action counts as useful when it refills a stat whose Amount is below 1, or when any
	/// refill value is negative. For example LifeRefillPts 5 with Health.Amount 1 fails the first
	/// clause, but any negative refill makes the result true whatever the stats are.
	/// </summary>
	public bool IsBeltActionUseful(LWItem item)
	{
		PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
		
		LWItemTechnique technique = item.BeltAction;
		return (technique.LifeRefillPts > 0f && playerState.Health.Amount < 1f)
				|| (technique.EnduranceRefillPts > 0f && playerState.Endurance.Amount < 1f)
				|| (technique.KaiRefillPts > 0f && playerState.KaiPower.Amount < 1f)
				|| (technique.LifeRefillPts < 0f || technique.EnduranceRefillPts < 0f || technique.KaiRefillPts < 0f);
	}
	
	
	/// <summary>
	/// True when any of health, endurance or Kai power has an Amount below 1.
	/// </summary>
	public bool IsRestUseful()
	{
		PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
		
		return playerState.Health.Amount < 1f || playerState.Endurance.Amount < 1f || playerState.KaiPower.Amount < 1f;
	}
	
	
	/// <summary>
	/// Forces the next page to be the game-over page and flips to it; focus returns to the book and
	/// the scroll's previous page is cleared first so nothing is restored behind it.
	/// </summary>
	public void OnBookDeath()
	{
		Scroll.Instance.ClearPreviousPage();
		
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		NGUITools.Broadcast("Refresh");
		
		dynamicPageManager.ForceNextPageGameOver();
		FullFlip(Flip.FlipType.FORWARD_CENTER, null);
	}
	
	
	/// <summary>
	/// Queues the Sommersack popup, once per application flag, for owners of the Pass234 product;
	/// with a game loaded, premium equipment is checked first. The popup is deferred until the
	/// bookstand FSM is stable, and then waits further in ShowSommersackPopupWhenReady.
	/// </summary>
	public void CheckSommersackUnlock()
	{
		LWApplication application = LWApplication.GetInstance();
		
		BookshelfProduct bookPass234 = BookshelfManager.Instance.GetProduct(BookshelfProduct.SKU.Pass234);
		bool pass234Purchased = bookPass234.skuPurchased;

		if (application.CurrentGame != null) {
			application.CurrentPlayerState.Equipment.CheckPremiumItems();
			
			if (!application.HasShownSommersackPopup && pass234Purchased) {
				BookstandFsm.Instance.CallWhenStable(new Action(() => StartCoroutine(ShowSommersackPopupWhenReady())));
			}
		} else {
			if (!application.HasShownSommersackPopup && pass234Purchased) {
				BookstandFsm.Instance.CallWhenStable(new Action(() => StartCoroutine(ShowSommersackPopupWhenReady())));
			}
		}
	}
	
	
	/// <summary>
	/// Joins story id and node id with a slash, e.g. story "A" at node "n5" gives "A/n5"; needs a
	/// story state and a reading state, so it is not valid in menu mode.
	/// </summary>
	public string GetCurrentNodeLongId()
	{
		return LWApplication.GetInstance().CurrentStoryState.StoryId
				+ "/" + storyReadingState.CurrentNodeId;
	}
	
	
	/// <summary>
	/// Builds "mapName/location" from the loaded story's map name and the reading state's current
	/// location.
	/// </summary>
	public string GetCurrentLocationLongId()
	{
		return LWApplication.GetInstance().CurrentStory.mapName
				+ "/" + storyReadingState.CurrentLocation;
	}
	
	
	/// <summary>
	/// Only in the main menu state; sends at most one content request, for the first of acts 2, 3
	/// and 4 the user has no licence to play.
	/// </summary>
	public void OnWhiteShadeRemoved()
	{
		if (menuFlowState.State == MenuFlowState.StateEnum.MainMenu) {
			BookshelfManager bmgr = BookshelfManager.Instance;
			
			// Currently the shade is removed when act 2, 3, and 4
			// require a license to play, so no need to check if the
			// user has purchased the product.
			if (!bmgr.GetProduct(BookshelfProduct.SKU.Act2).userHasLicenseToPlay) {
				Playhaven.sendContentRequest("main_menu_2", false, true, null);
			} else if (!bmgr.GetProduct(BookshelfProduct.SKU.Act3).userHasLicenseToPlay) {
				Playhaven.sendContentRequest("main_menu_3", false, true, null);
			} else if (!bmgr.GetProduct(BookshelfProduct.SKU.Act4).userHasLicenseToPlay) {
				Playhaven.sendContentRequest("main_menu_4", false, true, null);
			}
		}
	}
	#endregion
	
	#region Private Methods
	/// <summary>
	/// This finder and the ones below return the first matching controller in hierarchy order, or
	/// null when every one is already resolved; the public handlers throw on null.
	/// </summary>
	private MapButtonController GetUndecidedMapButton(Page p)
	{
		foreach (MapButtonController mapBtnCtl in p.gameObject.GetComponentsInChildren<MapButtonController>()) {
			if (!mapBtnCtl.IsDecided) {
				return mapBtnCtl;
			}
		}
		return null;
	}

	
	private MinigameButtonController GetUnplayedMinigameButton(Page p)
	{
		foreach (MinigameButtonController minigameBtnCtl in p.gameObject.GetComponentsInChildren<MinigameButtonController>()) {
			if (!minigameBtnCtl.IsPlayed) {
				return minigameBtnCtl;
			}
		}
		return null;
	}

	
	private BranchButtonController GetUndecidedBranchButton(Page p)
	{
		foreach (BranchButtonController branchBtnCtl in p.gameObject.GetComponentsInChildren<BranchButtonController>()) {
			if (!branchBtnCtl.IsDecided) {
				return branchBtnCtl;
			}
		}
		return null;
	}
	
	
	private LootButtonController GetUnclaimedLootButton(Page p)
	{
		foreach (LootButtonController lootBtnCtl in p.gameObject.GetComponentsInChildren<LootButtonController>()) {
			if (!lootBtnCtl.IsClaimed) {
				return lootBtnCtl;
			}
		}
		return null;
	}
	
	
	private CombatButtonController GetUnplayedCombatButton(Page p)
	{
		foreach (CombatButtonController combatBtnCtl in p.gameObject.GetComponentsInChildren<CombatButtonController>()) {
			if (!combatBtnCtl.IsDone) {
				return combatBtnCtl;
			}
		}
		return null;
	}
	
	
	private StoryEndButtonController GetUnplayedStoryEndButton(Page p) 
	{
		// This finder and the next two search with GetAllComponentsInChildren, while the four
		// above use Unity's GetComponentsInChildren.
		foreach (StoryEndButtonController endBtnCtl in p.gameObject.GetAllComponentsInChildren<StoryEndButtonController>()) {
			if (!endBtnCtl.IsPlayed) {
				return endBtnCtl;
			}
		}
		return null;
	}
	
	
	private BookGameOverButtonController GetUnplayedGameOverButton(Page p)
	{
		foreach (BookGameOverButtonController gameOverBtnCtl in p.gameObject.GetAllComponentsInChildren<BookGameOverButtonController>()) {
			if (!gameOverBtnCtl.IsPlayed) {
				return gameOverBtnCtl;
			}
		}
		return null;
	}
	
	
	private CharacterCreationStepButtonController GetCharacterCreationStepButton(Page p)
	{
		foreach (CharacterCreationStepButtonController ccStepBtnCtl in p.gameObject.GetAllComponentsInChildren<CharacterCreationStepButtonController>()) {
			if (!ccStepBtnCtl.IsPlayed) {
				return ccStepBtnCtl;
			}
		}
		return null;
	}

	
	/// <summary>
	/// Picks the page's pending button in a fixed priority: map, minigame, branch, loot, combat,
	/// story end, then game over. Without a loaded game only the character creation step button is
	/// considered; the result is null if nothing is pending.
	/// </summary>
	private GenericButtonController GetActiveButtonController(Page p)
	{
		LWApplication application = LWApplication.GetInstance();

		GenericButtonController buttonController;
		
		if (application.CurrentGame != null) {
			buttonController = GetUndecidedMapButton(p);
			if (buttonController != null) {
				return buttonController;
			}
		
			buttonController = GetUnplayedMinigameButton(p);
			if (buttonController != null) {
				return buttonController;
			}
			
			buttonController = GetUndecidedBranchButton(p);
			if (buttonController != null) {
				return buttonController;
			}
			
			buttonController = GetUnclaimedLootButton(p);
			if (buttonController != null) {
				return buttonController;
			}
			
			buttonController = GetUnplayedCombatButton(p);
			if (buttonController != null) {
				return buttonController;
			}
			
			buttonController = GetUnplayedStoryEndButton(p);
			if (buttonController != null) {
				return buttonController;
			}
			
			buttonController = GetUnplayedGameOverButton(p);
		} else {
			buttonController = GetCharacterCreationStepButton(p);
		}
		return buttonController;
	}
	
	
	// StoryEnd = EndChapter
	private void EndChapterSequence(StorySchema.OutcomeEnd outcome, Action onEnded = null)
	{
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		NGUITools.Broadcast("Refresh");
		
		BookmarkController.Instance.HideFacebookButton();
		
		if (outcome.scope == StorySchema.EndScope.Chapter) {
			BookshelfProduct product = BookshelfManager.Instance.GetProductForStory(outcome.nextStory);
			if (product.userHasLicenseToPlay && product.isAvailableInApp) {
				FlipToNextStory(onEnded);
			} else {
				PageInputBypass.Instance.Disable();
				BookstandFsm.Instance.ShowMiniBookshelfPopup(product.sku, delegate {
					FlipToNextStory(null);
				}, delegate {
					FlipBackToMenu(null);
				});
			}	
		} else if (outcome.scope == StorySchema.EndScope.Book) {
			FlipBackToMenu(onEnded);
		} else {
			throw new Exception(
					string.Format("Invalid end scope: {0}",	outcome.scope.ToString()));
		}
	}
	
	
	/// <summary>
	/// ForceNextPageLast reports whether a last page was queued. If so, the callback is deferred to
	/// afterFlip, run after the optional validate function once the forward flip completes;
	/// otherwise it runs at once with no flip.
	/// </summary>
	private void FlipToLastPage(Action whenFlipped)
	{
		Action validateFunc;
		if (dynamicPageManager.ForceNextPageLast(out validateFunc)) {
			afterFlip = (validateFunc != null)
					? new Action(() => { validateFunc(); whenFlipped(); }) : whenFlipped;
			FullFlip(Flip.FlipType.FORWARD_CENTER, null);
		} else {
			whenFlipped();
		}
	}
	
	
	/// <summary>
	/// Queues a StoryTransitionPage and flips to it; IntroAnimationEndedStory then sees that tag in
	/// the StoryEnd state and loads the next story.
	/// </summary>
	private void FlipToNextStory(Action onEnded)
	{
		AudioManager.instance.PlayBookMusic(AudioManager.BookMusic.Story);
		dynamicPageManager.ForceNextPageEmpty("StoryTransitionPage");
		FullFlip(Flip.FlipType.FORWARD_CENTER, onEnded);
	}
	
	
	/// <summary>
	/// Queues a BackToMenuTransitionPage and flips to it; IntroAnimationEndedStory handles that tag
	/// by disposing story mode and starting menu mode.
	/// </summary>
	private void FlipBackToMenu(Action onEnded)
	{
		AudioManager.instance.StopMusic(null);
		
		dynamicPageManager.ForceNextPageEmpty("BackToMenuTransitionPage");
		FullFlip(Flip.FlipType.FORWARD_CENTER, onEnded);
	}
	
	
	/// <summary>
	/// Registers the singleton early so other components can reach Book.Instance during their
	/// Start.
	/// </summary>
	private void Awake()
	{
		if (instance != null) {
			throw new Exception(string.Format("An object of type {0} already exists: {1}",
					GetType().ToString(), instance.name));
		}
		instance = this;
	}
	
	
	/// <summary>
	/// Unloads unused assets and forces a garbage collection before the book's own resources are
	/// set up. The flip manager must exist before InitBookMode, because both mode initialisers call
	/// SetFirstPage on it. Menu mode is chosen when no game is loaded, Story mode otherwise.
	/// </summary>
	private void Start()
	{
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		bookMode = BookMode.Unknown;
		
		guiBookmark = BookmarkController.Instance;
		
		myTransform = transform;
		
		pagesRootTr = myTransform.FindChild("PagesRoot");
		
		Transform camsRootTr = myTransform.FindChild("CamerasRoot");
		Camera pagesCamera = camsRootTr.FindChild("Page1Camera").camera;
		
		/*** GUI Events
		 */
		BookGuiManager.ShowGuiEvent += this.ShowGuiEventHandler;
		BookGuiManager.HideGuiEvent += this.HideGuiEventHandler;
		
		/*
		 * DynamicPageManager is created in InitBookMode. By that time, the current game should be
		 * loaded as well, since it is a prerequisite for selecting BookMode.Game.
		 */
		LWApplication application = LWApplication.GetInstance();
		if (application.CurrentGame == null) {
			bookMode = BookMode.Menu;
		} else {
			bookMode = BookMode.Story;
		}
		
		flipManager = new FlipManager(pagesRootTr, pagesCamera);
		flipManager.PageFlippedDelegate = PageFlipped;
		flipManager.SetFlips(flips);
		
		InitBookMode();
	}
	
	
	private void Update()
	{
		// Each frame, input goes to the flip manager together with the page manager of the active
		// mode.
		flipManager.ProcessInput(GetCurrentPageManager());
	}
	
	
	/// <summary>
	/// The static GUI events are unsubscribed so they keep no reference to a destroyed book. Both
	/// page managers release their Unity resources, and Instance is cleared so a later Book can
	/// wake.
	/// </summary>
	private void OnDestroy()
	{
		/*** GUI Events
		 */
		BookGuiManager.ShowGuiEvent -= this.ShowGuiEventHandler;
		BookGuiManager.HideGuiEvent -= this.HideGuiEventHandler;
		
		if (dynamicPageManager != null) {
			DisposeDynamicPageManager();
		}
		if (menuPageManager != null) {
			DisposeMenuPageManager();
		}
		
		backHandler.Pop();
		
		instance = null;
	}
	
	
	/// <summary>
	/// Unknown throws here; Start always sets Menu or Story before calling this.
	/// </summary>
	private void InitBookMode()
	{
		switch (bookMode) {
		case BookMode.Menu:
			InitMenuMode();
			break;
		case BookMode.Story:
			InitStoryMode(false);
			break;
		case BookMode.Unknown:
			throw new Exception(string.Format("Invalid book mode: {0}", bookMode.ToString()));
		}
	}
	
	
	/// <summary>
	/// Sets up menu mode. A font chosen while reading was stored as delayed and is applied now. If
	/// the app was purged with a non-empty selected slot and game recovery enabled, the menu opens
	/// on the story loading page so the game resumes. Otherwise the slot selection is reset to -1
	/// and the main menu is shown.
	/// </summary>
	private void InitMenuMode()
	{
		storyReadingState = null;
		
		LWApplication application = LWApplication.GetInstance();
		
		DeviceOrientationManager deviceOrientationManager = DeviceOrientationManager.Instance;
		
		// Update font setting (delayed font is set to empty string if selection is default)
		Registry userPrefs = application.UserPrefs;
		string delayedFont = userPrefs.GetString("Options/BookFontDelayed", string.Empty);
		if (!string.IsNullOrEmpty(delayedFont)) {
			userPrefs.SetString("Options/BookFont", delayedFont);
			userPrefs.SetString("Options/BookFontDelayed", string.Empty);
			application.SerializeGlobalSettings();
		}
		
		MenuFlowState.StateEnum state;
		if (deviceOrientationManager.PurgedStatus
				&& application.CurrentSelectedSlot != -1
				&& !application.GetSlotInfo(application.CurrentSelectedSlot).IsEmpty
				&& application.IsGameRecoveryEnabled()) {
			state = MenuFlowState.StateEnum.StoryLoadingMenu;
		} else {
			application.CurrentSelectedSlot = -1;
			application.SerializeGlobalSettings();
			
			state = MenuFlowState.StateEnum.MainMenu;
			
			/*
			 * Note: remember to reset PurgedStatus in all the condition branches, since we don't want
			 * to get stuck on the storybook menu in case of a crash.
			 */
			deviceOrientationManager.ResetPurgedStatus();
		}
		
		application.ResetGameRecoveryStatus();
		
		menuFlowState = new MenuFlowState(state);
		menuPageManager = new MenuPageManager(menuFlowState);
		menuPageManager.IntroAnimationEndedDelegate = IntroAnimationEndedMenu;
		menuPageManager.PlayIntroAnimation();
		
		flipManager.SetFirstPage(menuPageManager.CurrentPage);
		// The Menu track plays when resuming after a purge, the Title track on a normal start.
		AudioManager.instance.PlayBookMusic(deviceOrientationManager.PurgedStatus
				? AudioManager.BookMusic.Menu : AudioManager.BookMusic.Title);
		
		// The previous mode's back handler is released first; in the menu the back button asks to
		// quit, except while focus is Unknown or ScrollExclusive.
		backHandler.Pop();
		backHandler = AndroidBackManager.PushHandler(delegate {
			if (BookstandFsm.Instance != null && BookstandFsm.Instance.CurrentFocus != BookstandFsm.FocusType.Unknown
					&& BookstandFsm.Instance.CurrentFocus != BookstandFsm.FocusType.ScrollExclusive) {
				LWApplication.AskUserToQuit();
			}
		}, 0);
	}
	
	
	/// <summary>
	/// Sets up story mode. The story id comes from the current story state, else the game's custom
	/// story id (which also sets the map's debug flag), else the "Book/InitialStory" setting. The
	/// XML is loaded only when the loaded story differs, and a first load without a chapter-start
	/// save schedules one.
	/// </summary>
	private void InitStoryMode(bool comingFromBookMenu)
	{
		LWApplication application = LWApplication.GetInstance();
		
		string storyId;
		
		CurrentStoryState currentStoryState = application.CurrentStoryState;
		if (currentStoryState != null) {
			storyId = currentStoryState.StoryId;
		} else if (!string.IsNullOrEmpty(application.CurrentGame.CustomStoryId)) {
			storyId = application.CurrentGame.CustomStoryId;
			MapScrollPage.debugCustomStory = true;
		} else {
			storyId = application.Settings.GetString("Book/InitialStory", string.Empty);
		}		

		nextAutoSaveType = SaveGameType.None;
		if (application.CurrentStory == null || application.CurrentStory.storyId != storyId) {
			LoadStoryFromXML(storyId);
			if (application.CurrentGame.ChapterStartSave == null) {
				nextAutoSaveType = SaveGameType.ChapterStart;
			}
		}
		
		CurrentFillerImageGroup = BookResourceManager.GetFillerImageGroup(application.CurrentStory.imageGroup);
		
		storyReadingState = null;
		
		// Validate last bookmark (if any)
		if (currentStoryState != null && currentStoryState.StoryBookmarks.Count > 0) {
			StoryReadingState.Bookmark lastBookmark =
					currentStoryState.StoryBookmarks[currentStoryState.StoryBookmarks.Count - 1];
			StorySchema.Story story = LWApplication.GetInstance().CurrentStory;
			StorySchema.Node lastNode = story.nodeMap[lastBookmark.currentNode];
			int lastCounter = lastBookmark.nodeCounter;
						
			// Prevent NullReferenceException to occur after a CriticalNullReferenceException
			if (lastBookmark.currentPara > lastNode.para.Length - 1) {
				Log.LogWarning("Last bookmark points to a non-existent paragraph!"
						+ " Current location: {0}, current node: {1}, node counter: {2:D}",
						lastNode.location, lastNode.id, lastCounter);
				
				lastBookmark.currentPara = lastNode.para.Length - 1;
				currentStoryState.StoryBookmarks[currentStoryState.StoryBookmarks.Count - 1] =
						lastBookmark;
				currentStoryState.ForceInvalid = true;
			}
		}
		
		dynamicPageManager = new DynamicPageManager();
		dynamicPageManager.IntroAnimationEndedDelegate = IntroAnimationEndedStory;
		storyReadingState = dynamicPageManager.GetStoryReadingState();
		
		// The location marked visited is the saved current location when there is one, otherwise
		// the reading state's location.
		if(string.IsNullOrEmpty(application.CurrentSave.CurrentLocationId)) {
			MapScrollPage.SetLocationVisited(storyReadingState.CurrentLocation, true);
		} else {
			MapScrollPage.SetLocationVisited(application.CurrentSave.CurrentLocationId, true);
		}
		
		if (currentStoryState == null) {
			// StoryState is null on _brand new_ games, when book is started from the main menu: no
			// navigation push (=bookmark) had happened
			dynamicPageManager.PlayIntroAnimation();
		} else {
			// At most one pending screen is resumed, checked in the order combat, ambush, then
			// minigame; each requests a checkpoint save for the next autosave.
			if (!string.IsNullOrEmpty(application.CurrentSave.CurrentCombatNode)) {
				OnReturnFromCombat(comingFromBookMenu);
				nextAutoSaveType = SaveGameType.Checkpoint;
			} else if (!string.IsNullOrEmpty(application.CurrentSave.CurrentLocationAfterAmbush)) {
				OnReturnFromAmbush(comingFromBookMenu);
				nextAutoSaveType = SaveGameType.Checkpoint;
			} else if (application.CurrentGame.CurrentMinigameSession != null) {
				OnReturnFromMinigame(comingFromBookMenu);
				nextAutoSaveType = SaveGameType.Checkpoint;
			}
			if (!comingFromBookMenu
					&& dynamicPageManager.CurrentPage.tag != "TitlePage") {
				guiBookmark.Enable();
			}
		}
		
		// When loading from the book menu, the first page is left to the menu's forward flip in
		// LoadStory.
		if (!comingFromBookMenu) {
			flipManager.SetFirstPage(dynamicPageManager.CurrentPage);
		}
		
		// Update GUI data
		BookGuiManager.Instance.InitializeGameData();
		
		// Start up music
		AudioManager.instance.SetStoryMusicTense(dynamicPageManager.CurrentNodeIsTense());
		AudioManager.instance.PlayBookMusic(AudioManager.BookMusic.Story);
		
		// Unlock vendor
		if (UnityEngine.Debug.isDebugBuild) {
			Registry settings = application.Settings;
			if (settings.GetBool("Book/Debug/UnlockTestVendor", false)) {
				application.CurrentSave.SetVendorUnlocked("TestVendor");
			}
		}

		// Back button handling
		backHandler.Pop();
		// In story mode the back button opens a confirmation popup for returning to the main menu;
		// it is ignored while focus is Unknown or ScrollExclusive or while the GUI is scrolling.
		backHandler = AndroidBackManager.PushHandler(delegate {
			if (BookstandFsm.Instance != null && BookstandFsm.Instance.CurrentFocus != BookstandFsm.FocusType.Unknown
					&& BookstandFsm.Instance.CurrentFocus != BookstandFsm.FocusType.ScrollExclusive
					&& !BookGuiManager.Instance.IsScrolling()) {
				GUILocalization localization = GUILocalization.Instance;
				BookstandFsm.Instance.ShowSimplePopup(
						PopupType.ConfirmPopup,
						string.Empty,
						localization.Localize("BACKBUTTON_CONFIRM_EXIT_TO_MAIN_MENU", "Do you want to go back to the main menu?"),
						delegate { StartCoroutine(BackToMainMenuCoroutine()); },
						null, null, default(Vector3));
			}
		}, 0);
		
		// Check for story unlocks (weapon mastery or tech unlocked at last combat)
		if (application.CurrentSave.HasUnlockedTechniqueInLastCombat
				|| application.CurrentSave.HasUnlockedWeaponMasteryInLastCombat) {
			BookGuiManager.Instance.SetActiveWarning(BookGuiManager.BookGuiWarning.CharacterSheet);
			BookstandFsm.Instance.CallWhenStable(new Action(() => StartCoroutine(ShowUnlockPopupWhenReady())));
		}
		
		CheckSommersackUnlock();
	}
	
	
	/// <summary>
	/// Blocks input, stops music and restores the scroll's earlier content, then waits for the
	/// scroll transition to end before flipping to the back-to-menu transition page; input is
	/// released when that flip ends.
	/// </summary>
	private IEnumerator BackToMainMenuCoroutine()
	{
		PageInputBypass.Instance.Enable();
		
		AudioManager.instance.StopMusic(null);
		Scroll.Instance.ClearPreviousPage();
		Scroll.Instance.RestorePreviousContent();
		
		while (Scroll.Instance.IsInContentTransition) {
			yield return null;
		}
		
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Book));
		
		Instance.DynamicPageManager.ForceNextPageEmpty("BackToMenuTransitionPage");
		Instance.FullFlip(Flip.FlipType.FORWARD_CENTER, delegate { PageInputBypass.Instance.Disable(); });
		
		Flurry.LogEvent("BOOK_EXITED", new string[] { "action", "quitToMenu" });
	}
	
	
	/// <summary>
	/// Replaces the running story with storyId. The old dynamic page manager is disposed and the
	/// story state cleared before loading, so nothing from the previous story's reading state
	/// carries over. A chapter-start save is then requested for the next autosave.
	/// </summary>
	private void ChangeStory(string storyId)
	{
		LWApplication application = LWApplication.GetInstance();
		
		DisposeDynamicPageManager();

		application.CurrentStoryState = null;
		LoadStoryFromXML(storyId);
		
		CurrentFillerImageGroup = BookResourceManager.GetFillerImageGroup(application.CurrentStory.imageGroup);
		
		storyReadingState = null;
		
		dynamicPageManager = new DynamicPageManager();
		dynamicPageManager.IntroAnimationEndedDelegate = IntroAnimationEndedStory;
		storyReadingState = dynamicPageManager.GetStoryReadingState();
		
		dynamicPageManager.PlayIntroAnimation();
		flipManager.SetFirstPage(dynamicPageManager.CurrentPage);
		
		nextAutoSaveType = SaveGameType.ChapterStart;
	}
	
	
	/// <summary>
	/// Releases the manager's Unity resources and drops the reference; callers null-check before
	/// calling.
	/// </summary>
	private void DisposeMenuPageManager()
	{
		menuPageManager.ReleaseUnityResources();
		menuPageManager = null;
	}
	
	
	private void DisposeDynamicPageManager()
	{
		dynamicPageManager.ReleaseUnityResources();
		dynamicPageManager = null;
	}
		
		
	/// <summary>
	/// Receives flip events from the flip manager. A completed flip advances or rewinds the active
	/// page manager and then runs afterFlip once. A started flip hides the bookmark unless it is an
	/// active flip hint. A cancelled flip shows it again, except on the title page.
	/// </summary>
	private void PageFlipped(Flip.FlipState state, Flip.FlipType type)
	{
		switch (state) {
		case Flip.FlipState.COMPLETED:
			switch (type) {
			case Flip.FlipType.BACKWARD_BOTTOM:
			case Flip.FlipType.BACKWARD_CENTER:
			case Flip.FlipType.BACKWARD_TOP:
				GetCurrentPageManager().FlipBackward();
				if (GetCurrentPageManager().CurrentPage.tag != "TitlePage") {
					guiBookmark.Enable();
				}
				break;
			case Flip.FlipType.FORWARD_BOTTOM:
			case Flip.FlipType.FORWARD_CENTER:
			case Flip.FlipType.FORWARD_TOP:
				GetCurrentPageManager().FlipForward();
				break;
			}
			
			if (afterFlip != null) {
				afterFlip();
				afterFlip = null;
			}
			break;
		case Flip.FlipState.STARTED:
			if (!(flipManager.GetCurrentAutoFlip() is FlipHint)
					|| !flipManager.GetCurrentAutoFlip().IsActive()) {
				guiBookmark.Disable();
			}
			break;
		case Flip.FlipState.CANCELLED:
			if (GetCurrentPageManager().CurrentPage.tag != "TitlePage") {
				guiBookmark.Enable();
			}
			break;
		}
	}
	
	
	/// <summary>
	/// Runs when a menu page's intro animation ends. On the loading page the game is loaded with
	/// recovery locked. On BeforeDisposingMenu the menu is torn down and story mode takes over,
	/// with the bookmark shown only if a story state already exists. On the main menu, a one-time
	/// popup reports corrupted data.
	/// </summary>
	private void IntroAnimationEndedMenu()
	{
		switch (menuFlowState.State) {
		case MenuFlowState.StateEnum.StoryLoadingMenu:
			LWApplication.GetInstance().LockGameRecovery();
			StartCoroutine(LoadStory());
			break;
		case MenuFlowState.StateEnum.BeforeDisposingMenu:
			LWApplication.GetInstance().CharacterCreationChoices = null;
			DisposeMenuPageManager();
			Scroll.Instance.DisposePages(ScrollPageType.DataSelection, ScrollPageType.CharacterSelection,
					ScrollPageType.CharacterCreationConfirm, ScrollPageType.Extras);
			bookMode = BookMode.Story;
			// At first run there's no CurrentStoryState, so we don't show the bookmark:
			if (LWApplication.GetInstance().CurrentStoryState != null
					&& dynamicPageManager.CurrentPage.tag != "TitlePage") {
				guiBookmark.Enable();
			}
			flipManager.SetFirstPage(dynamicPageManager.CurrentPage);
			NGUITools.Broadcast("Refresh");
			LWApplication.GetInstance().UnlockGameRecovery();
			break;
		case MenuFlowState.StateEnum.MainMenu:
			if (LWApplication.WasCorrupted) {
				LWApplication.WasCorrupted = false;
				
				GUILocalization localization = GUILocalization.Instance;
				string popupTitle = localization.Localize("BOOKSHELF_RESTORE_ERROR_TITLE", "Error");
				string popupMessage = localization.Localize("POPUP_APPDATA_CORRUPTED", "Application data corrupted");
				BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup, popupTitle, popupMessage,
						null, null, null, new Vector3(0f, 0f, -25f));
			}
			break;
		}
	}
	
	
	/// <summary>
	/// Runs when a story page's intro animation ends. Transition page tags are checked first: back
	/// to the menu, revert to chapter start, revert to the last checkpoint, or game over; each
	/// returns early. Otherwise the reading state decides. Para advances the story and either
	/// replays the refreshed page or autosaves. Combat, branch, loot, minigame and world map
	/// autosave. StoryEnd on a transition page switches to the next story. Any other state throws.
	/// </summary>
	private void IntroAnimationEndedStory()
	{
		LWApplication application = LWApplication.GetInstance();
		
		switch (dynamicPageManager.CurrentPage.tag) {
		case "BackToMenuTransitionPage":
			DisposeDynamicPageManager();
			Scroll.Instance.DisposePages(ScrollPageType.CharacterSheet, ScrollPageType.MapScroll,
					ScrollPageType.Inventory, ScrollPageType.Loot, ScrollPageType.EndChapter,
					ScrollPageType.ScrollBranch, ScrollPageType.Journal, ScrollPageType.GameOverRight);
			bookMode = BookMode.Menu;
			// The game is cleared before InitMenuMode so the menu starts with no current game.
			application.ClearCurrentGame();
			InitMenuMode();
			NGUITools.Broadcast("Refresh");
			
			if (application.PlayFinalCredits) {
				application.PlayFinalCredits = false;
				StartCoroutine(PostFinalCredits());
			}
			
			return;
		case "BackToChapterStart":
			DisposeDynamicPageManager();
			Scroll.Instance.DisposePages(ScrollPageType.MapScroll);
			bookMode = BookMode.Story;
			application.CurrentGame.RevertToChapterStart();
			InitStoryMode(false);
			// Reverting keeps a save type already chosen by InitStoryMode; only when none was
			// chosen is a chapter-start save forced.
			if (nextAutoSaveType == SaveGameType.None) {
				nextAutoSaveType = SaveGameType.ChapterStart;
			}
			
			StartCoroutine(AutoSaveWithBusyIcon());
			NGUITools.Broadcast("Refresh");
			
			return;
		case "BackToLastCheckpoint":
			DisposeDynamicPageManager();
			Scroll.Instance.DisposePages(ScrollPageType.MapScroll);
			bookMode = BookMode.Story;
			
			application.CurrentGame.RevertToCheckpoint();
			
			InitStoryMode(false);
			NGUITools.Broadcast("Refresh");
			
			return;
		case "BookGameOverPage":
			dynamicPageManager.DestroyPreviousPage();
			return;
		}
		
		// A force transition page will add another page to the buffer (but we need to wait for
		// the flip to be completed to perform the jump and enqueue real pages).
		// Yes, it's kind of a hack ("transition page" instead of "storyreadingstate").       
		switch (storyReadingState.State) {
		case StoryReadingState.StateEnum.Para:
			dynamicPageManager.AdvanceStory();
			if (dynamicPageManager.NextPage == null) {
				flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
				dynamicPageManager.PlayIntroAnimation();
			} else {
				StartCoroutine(AutoSaveWithBusyIcon());
			}
			return;
		case StoryReadingState.StateEnum.Combat:
			StartCoroutine(AutoSaveWithBusyIcon());
			return;
		case StoryReadingState.StateEnum.Branch:
		case StoryReadingState.StateEnum.Loot:
		case StoryReadingState.StateEnum.Minigame:
		case StoryReadingState.StateEnum.WorldMap:
			StartCoroutine(AutoSaveWithBusyIcon());
			return;
		case StoryReadingState.StateEnum.StoryEnd:
			// The next story id is read and then cleared in the game before ChangeStory, so the
			// pending transition is consumed once.
			if (dynamicPageManager.CurrentPage.tag == "StoryTransitionPage") {
				string nextStoryId = application.CurrentGame.GetNextStoryId();
				application.CurrentGame.SetNextStoryId(null);
				ChangeStory(nextStoryId);
				NGUITools.Broadcast("Refresh");
			}
			return;
		default:
			throw new Exception(string.Format("Invalid story state: {0}", storyReadingState.State.ToString()));
		}
	}
	
	
	// This should be a generic IEnumerator which takes a delay parameter, but probably it's never going to be
	// useful again (the "End" sequence is strange enough to require ad hoc code).
	private IEnumerator PostFinalCredits()
	{
		PageInputBypass.Instance.Enable();
		yield return new WaitForSeconds(1f);
		
		yield return GUIAnimation.AnimateHide(BookGuiManager.Instance.shade, 1f, null);
		
		LWApplication application = LWApplication.GetInstance();
		
		AudioManager.instance.SetChannelVolume(AudioManager.ChannelType.GUI, application.SavedGUIVolume);
		application.SavedGUIVolume = 0f;
		
		// GUI page is now active, there's nothing important behind it after The End of a chapter,
		// so we don't disable the input bypass until the white shade disappears (in Bookstand).
		PageInputBypass.Instance.Disable();
	}

	
	/// <summary>
	/// Depends on SaveGameType order: ChapterStart, MapCheckpoint and Checkpoint (below Recovery)
	/// show a busy icon and wait a frame so it can appear before the save. Recovery and
	/// TempCheckpoint save at once, then yield. None does nothing.
	/// </summary>
	private IEnumerator AutoSaveWithBusyIcon()
	{
		if (nextAutoSaveType != SaveGameType.None) {
			if (nextAutoSaveType < SaveGameType.Recovery) {
				BookGuiManager.Instance.SetBusyIcon(true);
				yield return null;
				
				AutoSave();
				
				BookGuiManager.Instance.SetBusyIcon(false);
			} else {
				AutoSave();
				yield return null;
			}
		}
	}
	
	
	/// <summary>
	/// For both checkpoint kinds, a set skip flag is consumed instead of saving, so exactly one
	/// checkpoint autosave is skipped per flag.
	/// </summary>
	private void AutoSave()
	{
		LWApplication application = LWApplication.GetInstance();
		switch (nextAutoSaveType) {
		case SaveGameType.ChapterStart:
			application.CurrentGame.SaveChapterStart();
			break;
		case SaveGameType.MapCheckpoint:
			if (!application.CurrentGame.SkipNextCheckpointAutosave)
				application.CurrentGame.SaveMapCheckpoint();
			else
				application.CurrentGame.SkipNextCheckpointAutosave = false;
			break;
		case SaveGameType.Checkpoint:
			if (!application.CurrentGame.SkipNextCheckpointAutosave)
				application.CurrentGame.SaveCheckpoint();
			else
				application.CurrentGame.SkipNextCheckpointAutosave = false;
			break;
		case SaveGameType.Recovery:
			application.CurrentGame.SaveRecovery();
			break;
		case SaveGameType.TempCheckpoint:
			application.CurrentGame.SaveTempCheckpoint();
			break;
		}
		nextAutoSaveType = SaveGameType.None;
	}
	
	
	/// <summary>
	/// Order matters: AutoSaveWithBusyIcon compares values with less-than against Recovery.
	/// </summary>
	public enum SaveGameType {
		None,
		ChapterStart,
		MapCheckpoint,
		Checkpoint,
		Recovery,
		TempCheckpoint
	}


	/// <summary>
	/// Blocks input and waits for the scroll and the bookstand FSM to settle, then shows the
	/// loading indicator. An empty slot gets a new game; otherwise the slot is loaded, or recovered
	/// after a purge. A load that leaves no current game is treated as corruption: the main menu is
	/// shown, the slot marked corrupted and recovery unlocked.
	/// </summary>
	private IEnumerator LoadStory()
	{
		PageInputBypass.Instance.Enable();
		
		// Wait for stand stabilization
		while (Scroll.Instance.IsInContentTransition
				|| !(BookstandFsm.Instance.GetCurrentState() is BookstandFsm.StableState)) {
			yield return null;
		}

		LWApplication application = LWApplication.GetInstance();
		DeviceOrientationManager deviceOrientationManager = DeviceOrientationManager.Instance;
		
		((LoadingMenuPage)menuPageManager.CurrentPage.GetComponent<LoadingMenuPage>()).StartLoading();
		application.SerializeGlobalSettings();
		yield return null;

		if (application.GetSlotInfo(application.CurrentSelectedSlot).IsEmpty) {
			Log.LogInfo("Creating a new game on slot {0}", application.CurrentSelectedSlot);
			Flurry.LogEvent("GAME_STARTED");
			application.CreateNewGame(application.CurrentSelectedSlot, true);
		} else {
			if (deviceOrientationManager.PurgedStatus) {
				Log.LogInfo("Recovering a game from file {0}",
						application.GetSlotInfo(application.CurrentSelectedSlot).FullPathName);
				deviceOrientationManager.ResetPurgedStatus();
			} else {
				Log.LogInfo("Loading a game from file {0}",
						application.GetSlotInfo(application.CurrentSelectedSlot).FullPathName);
				Flurry.LogEvent("GAME_LOADED", application.GetSlotInfo(application.CurrentSelectedSlot).FlurryStats());
			}
			
			yield return StartCoroutine(application.LoadGameAsync(application.CurrentSelectedSlot));
			
			if (application.CurrentGame == null) {
				// Can't launch a game if corrupted: go back to Main Menu
				menuPageManager.PushPage(PageTypeEnum.MainMenu);
				((LoadingMenuPage)menuPageManager.CurrentPage.GetComponent<LoadingMenuPage>()).StopLoading();
				FullFlip(Flip.FlipType.FORWARD_CENTER, delegate { PageInputBypass.Instance.Disable(); });
				
				GUILocalization localization = GUILocalization.Instance;
				string popupTitle = localization.Localize("BOOKSHELF_RESTORE_ERROR_TITLE", "Error");
				string popupMessage = localization.Localize("POPUP_LOADING_CORRUPTED", "Loading error: corrupted data");
				BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup, popupTitle, popupMessage,
						null, null, null, default(Vector3));
				application.MarkSlotAsCorrupted(application.CurrentSelectedSlot);
				application.UnlockGameRecovery();
				yield break;
			}
			
			// For old games (created with earlier version of storybook), CUrrentStoryState will be null,
			// forcing to CurrentSave to be initialized
			SaveState currentSave = application.CurrentSave;
			if (currentSave.CurrentStoryState == null) {
				throw new Exception("No story to show!");
			}
		}
		
		// Play time restarts for the session before story mode is built with comingFromBookMenu
		// true; the menu's empty page then carries the flip into the story.
		TimeManager.Instance.ResetPlayTime();
		TimeManager.Instance.RecordPlayTime(true);
		InitStoryMode(true);
		
		menuPageManager.PushEmptyPage();
		
		((LoadingMenuPage)menuPageManager.CurrentPage.GetComponent<LoadingMenuPage>()).StopLoading();

		FullFlip(Flip.FlipType.FORWARD_CENTER, delegate { PageInputBypass.Instance.Disable(); });
		
		// Cannot enter game if disabled
		BookshelfProduct product = BookshelfManager.Instance.GetProductForStory(application.CurrentStory.storyId);
		// An unlicensed or unavailable story shows the mini bookshelf popup, whose cancel flips
		// back to the menu; otherwise a forced difficulty popup may be shown.
		if (!product.userHasLicenseToPlay || !product.isAvailableInApp) {
			BookstandFsm.Instance.ShowMiniBookshelfPopup(product.sku, null, delegate {
				FlipBackToMenu(null);
			});
		} else if (application.CurrentGame != null && application.CurrentGame.ShouldForceDifficultyPopup) {
			BookstandFsm.Instance.ShowChangeDifficultyPopup(true, null, null);
		}
	}

	
	/// <summary>
	/// Waits one frame so page show events are handled before completing a combat that dropped no
	/// loot.
	/// </summary>
	private IEnumerator CompleteCombatAfterNoLoot()
	{
		// Wait a frame, to let show page events be handled
		yield return null;
		CompleteCombatAfterLoot(null);
	}
	
	
	/// <summary>
	/// Resumes after a won combat. Weapon mastery raises the character sheet warning once, and
	/// equipment durability is stepped. The combat's immediate effects are evaluated only if not
	/// already marked evaluated, so reloading cannot apply them twice. A loot set must exist: with
	/// items the loot button is shown, without items the combat completes next frame.
	/// </summary>
	private void OnReturnFromCombat(bool comingFromBookMenu)
	{
		LWApplication application = LWApplication.GetInstance();
		
		if (application.CurrentGame.WeaponMasteryUnlocked) {
			BookGuiManager.Instance.SetActiveWarning(BookGuiManager.BookGuiWarning.CharacterSheet);
			application.CurrentGame.WeaponMasteryUnlocked = false;
		}
		
		application.CurrentPlayerState.Equipment.CheckEquipmentDurabilityStep();
		
		string combatId = application.CurrentSave.CurrentCombatNode;
		
		if (!application.CurrentGame.AreCombatEffectsEvaluated(application.CurrentStory.storyId, combatId)) {
			StorySchema.Node node = application.CurrentStory.nodeMap[combatId];
			StorySchema.OutcomeCombat outcomeEvent = node.Item as StorySchema.OutcomeCombat;
			
			StorySchema.Effect.EvalImmediateEffects(outcomeEvent.effects);
			application.CurrentGame.SetCombatEffectsEvaluated(application.CurrentStory.storyId, combatId);
		}
		
		application.CurrentGame.SetCombatWon(application.CurrentStory.storyId, combatId);
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		CombatButtonController button = GetUnplayedCombatButton(page);
		if (button == null) {
			throw new System.Exception("Unplayed combat button not found in current page!");
		}
		
		if (application.CurrentSave.GetCurrentLootSet() != null) {
			if (application.CurrentSave.GetCurrentLootSet().items.Count > 0) {
				button.ShowLoot();
				
				flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
				if (!comingFromBookMenu) {
					dynamicPageManager.PlayIntroAnimation();
				}
			} else {
				StartCoroutine(CompleteCombatAfterNoLoot());
			}
		} else {
			throw new System.Exception("There's a combat without loot! That's impossible! It's the beginning of the end!");
		}
	}
	
	
	/// <summary>
	/// Waits for the scroll and camera to stop moving, then shows one popup: weapon mastery takes
	/// precedence over an unlocked technique. The weapon buff id is built from the tag name, e.g.
	/// Sword gives "Combat/ItemTechniques/Sword/Buff". Unlock notifications are cleared afterwards
	/// in every case.
	/// </summary>
	private IEnumerator ShowUnlockPopupWhenReady()
	{
		SaveState ss = LWApplication.GetInstance().CurrentSave;
		
		while (Scroll.Instance.IsInContentTransition ||
				BookCameraController.Instance.IsAnimating) {
			yield return 0;
		}

		if (ss.HasUnlockedWeaponMasteryInLastCombat) {
			ItemTag weaponTag = ss.UnlockedWeaponTag;
			string weaponType = string.Empty;
			if (weaponTag == ItemTag.Axe) {
				weaponType = "Axe";
			} else if (weaponTag == ItemTag.Mace) {
				weaponType = "Mace";
			} else if (weaponTag == ItemTag.Sword) {
				weaponType = "Sword";
			}
			
			string weaponBuffId = string.Format("Combat/ItemTechniques/{0}/Buff", weaponType);
			ItemTechniquesStringsSchema.ItemTechniquesStrings strings = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
			ItemTechniquesStringsSchema.ItemTechnique t = strings.GetTechniqueStrings(weaponBuffId);
			string shortDesc = t.shortDesc;
			string longDesc = ss.PlayerState.FormatStatsString(
					t.longDesc, ss.PlayerState.Equipment.MainWeapon);
			LWItemTechniquePrototype p = Resources.Load(weaponBuffId,
					typeof(LWItemTechniquePrototype)) as LWItemTechniquePrototype;
			UIAtlas spriteSheetName = p.IconAtlasBook;
			string spriteName = p.iconName;

			BookstandFsm.Instance.ShowWeaponBuffInfoPopup(shortDesc, longDesc, spriteSheetName,
					spriteName, null);
		} else if (ss.HasUnlockedTechniqueInLastCombat) {
			LWItemTechnique technique = ss.UnlockedTechnique;
			ItemTechniquesStringsSchema.ItemTechniquesStrings strings = ItemTechniquesStringsSchema.ItemTechniquesStrings.GetInstance();
			ItemTechniquesStringsSchema.ItemTechnique t = strings.GetTechniqueStrings(technique.Prototype.id);
			string shortDesc = t.shortDesc;
			string longDesc = ss.PlayerState.FormatStatsString(t.longDesc, technique);
			string buffDesc = ss.PlayerState.FormatStatsString(t.longDesc2, technique);
			string costMessage = CharacterSheetPage.GetCostMessage(technique);
			
			BookstandFsm.Instance.ShowItemTechniqueInfoPopup(shortDesc, longDesc, buffDesc, costMessage, null);
		}
		
		ss.ClearUnlockNotifications();
	}
	
	
	/// <summary>
	/// The flag is set after the popup is shown, so CheckSommersackUnlock does not queue it again.
	/// </summary>
	private IEnumerator ShowSommersackPopupWhenReady()
	{
		while (Scroll.Instance.IsInContentTransition ||
				BookCameraController.Instance.IsAnimating) {
			yield return 0;
		}
		BookstandFsm.Instance.ShowSommersackPopup(null, null, null);
		LWApplication.GetInstance().HasShownSommersackPopup = true;
	}
	
	
	private void ShowCharacterSheetNotification()
	{
		BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));
		Scroll.Instance.ShowContent(ScrollPageType.CharacterSheet, null, null);
	}
	
	
	/// <summary>
	/// Restores the location the player was at when ambushed and, if loot is pending, shows the
	/// loot button on the undecided map button and replays the page.
	/// </summary>
	private void OnReturnFromAmbush(bool comingFromBookMenu)
	{
		LWApplication application = LWApplication.GetInstance();
		
		MapScrollPage.SetCurrentLocationAfterAmbush(application.CurrentSave.CurrentLocationAfterAmbush);
		
		Page page = dynamicPageManager.CurrentPage.GetComponentInChildren<Page>();
		MapButtonController button = GetUndecidedMapButton(page);
		if (button == null) {
			throw new System.Exception("Undecided map button not found in current page!");
		}
		
		if (application.CurrentSave.GetCurrentLootSet() != null) {
			button.ShowLoot();
			flipManager.RefreshPage(dynamicPageManager.CurrentPage, "Page1Front");
			if (!comingFromBookMenu) {
				dynamicPageManager.PlayIntroAnimation();
			}
		}
	}
		
	#region Events Handling

	#region Show Gui Event Handling
	
	private void ShowGuiEventHandler()
	{
	}
	
	#endregion
	
	#region Hide Gui Event Handling
	
	private void HideGuiEventHandler()
	{
	}
	
	#endregion

	#endregion

	#region Helper Methods
	/// <summary>
	/// Menu mode maps to the menu page manager and Story mode to the dynamic one; Unknown throws.
	/// </summary>
	private PageManager GetCurrentPageManager()
	{
		switch (bookMode) {
		case BookMode.Menu:
			return menuPageManager;
		case BookMode.Story:
			return dynamicPageManager;
		default:
			throw new System.Exception(string.Format("Invalid book mode: {0}", bookMode.ToString()));
		}
	}
	
	
	/// <summary>
	/// Loads "Story/&lt;storyId&gt;" and indexes it, then reloads all localized texts from scratch.
	/// The optional side-quest story "Story/&lt;mapName&gt;-SideQuests" is merged into the same
	/// index, and its texts overwrite any base texts sharing an id.
	/// </summary>
	private void LoadStoryFromXML(string storyId)
	{
			LWApplication application = LWApplication.GetInstance();
			
			// Base story
			string path = string.Format("Story/{0}", storyId);
			StorySchema.Story story = BookResourceManager.LoadResourceFromXML<StorySchema.Story>(path);
			story.storyId = storyId;
			story.CreateIndex();
			application.CurrentStory = story;
			
			// Base localization
			StorySchema.StoryText storyText = BookResourceManager.LoadLocalizedResourceFromXML<StorySchema.StoryText>(path);
			application.CurrentStoryLocalizedText.Clear();
			foreach (StorySchema.LocalizedText lt in storyText.localizedText) {
				application.CurrentStoryLocalizedText[lt.id] = lt.Value;
			}
			
			// Side-quests story
			path = string.Format("Story/{0}-SideQuests", story.mapName);
			StorySchema.Story sqStory = BookResourceManager.LoadResourceFromXML<StorySchema.Story>(path);
			application.CurrentSideQuestsStory = sqStory;
			if (sqStory != null) {				
				story.AddToIndex(sqStory);
				
				// Side-quests localization
				storyText = BookResourceManager.LoadLocalizedResourceFromXML<StorySchema.StoryText>(path);
				foreach (StorySchema.LocalizedText lt in storyText.localizedText) {
					application.CurrentStoryLocalizedText[lt.id] = lt.Value;
				}
			}
	}

	#endregion
	
	#endregion
	
	#region Types
	// These are for internal run only, NOT for external serialization!
	// If you re-arrange these, be sure not to serialize!
	private enum BookMode {
		Unknown, Menu, Story
	}

	#endregion
}
