/*
 * Runs the journal page: a journal view with the quest objective, a slot for the player's
 * SwordOfTheSun and a two-column grid of story items, plus a three-level codex (categories, one
 * category's entry list, one entry) built from prefabs in Awake. InitializePage fills the slots
 * and wires the codex buttons. Each click then goes through the SetDisplayedContent coroutine,
 * which swaps the visible object using exit and intro animations that a tap can skip. The handlers
 * share displayedContent, skipContentAnimation and the Android back-handler token, and
 * FinalizePage hides the shown content and releases the token. Static Refresh methods update the
 * instance found through Scroll.Instance.
 */
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class JournalPage : BaseInventoryPage
{
	public OptionButton journalButton;
	public OptionButton codexButton;
	public GameObject journalContent;

	// Child content for the codex elements
	public GameObject codexContent;
	public GameObject codexCategoryContent;
	public GameObject codexEntryContent;
	
	public string defaultEntrySpriteName;
	
	/// <summary>
	/// When true, the next SetDisplayedContent swaps content instantly, and a running animation
	/// jumps to its end. InitializePage sets it so the page opens without animation, a tap during a
	/// transition sets it, and each finished swap clears it.
	/// </summary>
	private bool skipContentAnimation = false;
	
	/// <summary>
	/// The content object currently shown (the journal or one of the three codex objects), or null
	/// before the first swap and after FinalizePage.
	/// </summary>
	private GameObject displayedContent = null;
	/// <summary>
	/// True while backHandler holds a pushed Android back handler that still has to be popped; it
	/// keeps the handler from being pushed twice or popped twice.
	/// </summary>
	private bool customBackHandler = false;
	private AndroidBackManager.Token backHandler;
	private BookGuiButton backButton;
	private JournalItemSlot sosSlot = null;
	private JournalItemSlot[] storyItemSlots = null;
	/// <summary>
	/// Last slot reported through SlotSelected; IsSelected compares against it.
	/// </summary>
	private InventorySlot selectedSlot = null;
	
	// Codex data necessary to conform to LWItemInfoHelper interface.
	private CodexSchema.CodexCategory currentCodexCategory;
	/// <summary>
	/// ConfigureCodexCategoryPage remembers these so that RefreshCodex can rebuild the same
	/// category list later.
	/// </summary>
	private string currentCodexCategoryTitle;
	
	
	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.Journal;
	}
	
	// ---- Codex helper methods ----
	private GameObject AddContentFromPrefab(GameObject prefab, Transform parent)
	{
		// The new object is parented with an identity local transform, so it sits exactly at the
		// parent's origin whatever position, rotation or scale the prefab was saved with.
		GameObject newContent = GameObject.Instantiate(prefab) as GameObject;
		newContent.transform.parent = parent;
		newContent.transform.localPosition = Vector3.zero;
		newContent.transform.localRotation = Quaternion.identity;
		newContent.transform.localScale = Vector3.one;
		return newContent;
	}
	
	/// <summary>
	/// Shows the shared back button and routes its click to onClickAction, replacing any earlier
	/// action. The Android back handler is pushed only once per enabled period and forwards the
	/// hardware back key as an OnClick message, so it always runs whichever action is current. The
	/// alpha tween is rewound and replayed so the button fades in each time.
	/// </summary>
	private void EnableBackButton(UIEventListener.VoidDelegate onClickAction)
	{
		if (!customBackHandler)
		{
			backHandler = AndroidBackManager.PushHandler(delegate()
			{
				backButton.SendMessage("OnClick");
			});
			customBackHandler = true;
		}
		
		backButton.Enable();
		backButton.OnButtonClicked = delegate(GameObject g) { onClickAction(g); };
		
		var tween = backButton.GetAllComponentsInChildren<TweenAlpha>()[0];
		tween.Reset();
		tween.Sample(0, false);
		tween.Play(false);
	}
	
	/// <summary>
	/// Reverses EnableBackButton: it pops the Android handler if one is held, drops the click
	/// action and disables the button. It then stops the alpha tween and forces the sprite fully
	/// opaque, so the disabled button stays drawn.
	/// </summary>
	private void DisableBackButton()
	{
		if (customBackHandler)
		{
			backHandler.Pop();
			customBackHandler = false;
		}
		backButton.OnButtonClicked = null;
		backButton.Disable();
		
		// not disable the sprite color
		var tween = backButton.GetAllComponentsInChildren<TweenAlpha>()[0];
		tween.Reset();
		tween.Sample(0, true);
		tween.enabled = false;
		var sprite = backButton.GetComponentInChildren<UISprite>();
		sprite.alpha = 1.0f;
		sprite.MarkAsChanged();
	}
	// ---- End codex helper methods ----
	
	protected new void Awake()
	{
		// The codex pages are created once here and reused on every visit; the back button and
		// later slots are found by fixed hierarchy paths, so renaming those children breaks the
		// lookups.
		base.Awake();

		// Find back button.
		backButton = transform.FindChild("ContentRoot/GearsRoot/SideButtonsParent/RotationRoot/BackButton").GetComponent<BookGuiButton>();
		
		// Suppress back button by default.
		DisableBackButton();
		
		displayedContent = null;
		
		// Instantiate codex content; set them as children of journalContent.transform.parent
		Transform contentParent = journalContent.transform.parent;
		// All three codex pages become siblings of journalContent, so SetDisplayedContent swaps
		// them in the same place as the journal.
		codexContent = AddContentFromPrefab(BookResourceManager.GetCodexMainPagePrefab(), contentParent);
		codexCategoryContent = AddContentFromPrefab(BookResourceManager.GetCodexCategoryPagePrefab(), contentParent);
		codexEntryContent = AddContentFromPrefab(BookResourceManager.GetCodexEntryPagePrefab(), contentParent);
		
		// Set up left buttons.
		journalButton.OnClickDelegate = OnJournalButtonClicked;
		codexButton.OnClickDelegate = OnCodexButtonClicked;
		
		codexContent.SetActive(false);
		
		// Initialize each category list structure.
		codexCategoryContent.SetActive(true);
		// The page is active only long enough to find and Init its ShopItemList, because
		// GetComponentInChildren skips inactive objects; the entry page below repeats this
		// pattern.
		ShopItemList categoryScrollList = codexCategoryContent.GetComponentInChildren<ShopItemList>();
		categoryScrollList.Init();
		codexCategoryContent.SetActive(false);
		
		// Initialize entry pages.
		codexEntryContent.SetActive(true);
		ShopItemList entryScrollList = codexEntryContent.GetComponentInChildren<ShopItemList>();
		entryScrollList.Init();
		codexEntryContent.SetActive(false);
	}
	
	protected new void Start()
	{
		base.Start();
		itemInfoPopupPrefab = BookResourceManager.GetPopupPrefab(PopupType.ItemInfoPopup);
	}
	
	public override void InitializePage(object inputData, Action<object> outputDelegate)
	{
		// With the flag cleared, the DisableBackButton call below resets the button but pops no
		// handler.
		customBackHandler = false;
		DisableBackButton();
		var app = LWApplication.GetInstance();
		PlayerState playerState = app.CurrentPlayerState;
		
		LWEquipment equipment = playerState.Equipment;
		selectedSlot = null;
		
		sosSlot = this.transform
				.FindChild("ContentRoot/DisplayRoot/JournalRoot/SosRoot/SosContent")
					.GetComponent<JournalItemSlot>();
		sosSlot.SetItem (equipment.SwordOfTheSun);
		
		storyItemSlots = this.transform
				.FindChild("ContentRoot/DisplayRoot/JournalRoot/StoryItemRoot")
					.GetAllComponentsInChildren<JournalItemSlot>();
		
		// Called with false so the sword slot is shown or hidden right away, even if the scroll is
		// mid-transition.
		UpdateSommerswerdContent(false);
		LWItemContainer bag = equipment.StoryItemBag;
		
		// The bag is read again after UpdateStoryItemBag so the slots use the refreshed contents.
		equipment.UpdateStoryItemBag(); 
		bag = equipment.StoryItemBag;
		
		// Slots map to bag indices row by row over maxCols columns (2, from GetMaxCols): the slot
		// at row 1, col 1 gets index 1*2+1 = 3. A slot is cleared if its column is outside the
		// grid or its index is not below bag.Slots, and every slot is cleared while the player's
		// equipment is locked. With bag.Slots = 3, that row-1, col-1 slot is cleared.
		int maxCols = GetMaxCols(bag.Slots);
		foreach(JournalItemSlot bagContent in storyItemSlots)
		{
			if(bagContent.col < maxCols)
			{
				int slotId = bagContent.row*maxCols + bagContent.col;
				if(slotId < (int)bag.Slots && playerState.LockedEquipment == false)
				{
					InitializeBagContent( bagContent, slotId, bag );
				}
				else
				{
					InitializeBagContent( bagContent, -1, null );
				}
			}
			else
			{
				InitializeBagContent( bagContent, -1, null );
			}
		}
		
		// Set before forcing the journal button so that a content swap started by this selection
		// skips its animation.
		skipContentAnimation = true;
		journalButton.ForceSelected(true);
		
		// Set callbacks for the main codex content.
		var mcController = codexContent.transform.FindChild("CategoriesRoot");
		// Each category button opens its own category page; the text on the clicked button becomes
		// that page's title.
		var go = mcController.FindChild("CategoryNotablePeople").gameObject;
		var uiel = UIEventListener.Get(go);
		uiel.onClick = OnCategoryNotablePeopleClicked;

		go = mcController.FindChild("CategoryMonstersAndCreatures").gameObject;
		uiel = UIEventListener.Get(go);
		uiel.onClick = OnCategoryMonstersAndCreaturesClicked;
		
		go = mcController.FindChild("CategoryGeography").gameObject;
		uiel = UIEventListener.Get(go);
		uiel.onClick = OnCategoryGeographyClicked;
		
		go = mcController.FindChild("CategoryHistoryAndCulture").gameObject;
		uiel = UIEventListener.Get(go);
		uiel.onClick = OnCategoryHistoryAndCultureClicked;
		
		// Hide backButtons for main codex and categories.
		go = codexContent.transform.FindChild("BackButton").gameObject;
		// The main codex page's own back button is hidden. The entry and category pages keep
		// theirs, wired to the same handlers that the shared side back button uses.
		go.SetActive(false);
		
		go = codexEntryContent.transform.FindChild("BackButton").gameObject;
		uiel = UIEventListener.Get(go);
		uiel.onClick = OnEntryBackButtonPressed;
		
		go = codexCategoryContent.transform.FindChild("BackButton").gameObject;
		uiel = UIEventListener.Get(go);
		uiel.onClick = OnCategoryBackButtonPressed;
		
		// Show quest objective info
		SaveState state = LWApplication.GetInstance().CurrentSave;
		SetQuestObjective(state.GetQuestObjective());

		// Log this timed event over
		Flurry.BeginTimedEvent("PAGE_JOURNAL", "node", Book.Instance.GetCurrentNodeLongId());
	}
	
	/// <summary>
	/// Restarts the page's analytics timed event, tagged with the current node, whenever the page
	/// regains focus; FocusLost and FinalizePage end it.
	/// </summary>
	public override void FocusGained()
	{
		// Log this timed event over
		Flurry.BeginTimedEvent("PAGE_JOURNAL", "node", Book.Instance.GetCurrentNodeLongId());
	}
	
	public override void FocusLost()
	{
		// End this timed event
		Flurry.EndTimedEvent("PAGE_JOURNAL");
	}
	
	private void SetQuestObjective(string objective)
	{
		// A null or empty objective leaves the current text in place rather than clearing it.
		if (!string.IsNullOrEmpty(objective))
		{
			UniTextBox quest = this.journalContent.transform.FindChild("ObjectiveRoot/ObjectiveDescription").GetComponent<UniTextBox>();
			quest.text = objective;
			quest.FormatText();
		}
	}
	
	private void Update()
	{
		base.Update();

		// Rechecked every frame, but skipped while the scroll is moving between pages.
		UpdateSommerswerdContent(true);
	}
	
	public void UpdateContent()
	{	
		// Do nothing
	}
	
	public override void FinalizePage() 
	{
		// Releases the Android handler directly; the button itself is reset by the next
		// InitializePage.
		if (customBackHandler)
		{
			backHandler.Pop();
			customBackHandler = false;
		}
		
		// We should be in one of the three top-level codex content objects at this point.
		if (displayedContent != null)
		{
			// The shown content is mapped back to the left-hand button that selected it, so that
			// button can be deselected: the journal maps to journalButton, and any of the three
			// codex levels maps to codexButton.
			OptionButton selectedButton = null;
			if (displayedContent == journalContent)
			{
				selectedButton = journalButton;
			}
			else if (displayedContent == codexContent
				|| displayedContent == codexCategoryContent
				 || displayedContent == codexEntryContent)
			{
				selectedButton = codexButton;
			}
			
			selectedButton.ForceSelected(false);
			displayedContent.SetActive(false);
			displayedContent = null;
		}

		// End this timed event
		Flurry.EndTimedEvent("PAGE_JOURNAL");
	}
	
	private int GetMaxCols(int slots)
	{
		// The grid width is fixed at 2, whatever the slot count.
		return 2;
	}
	
	private void InitializeBagContent(JournalItemSlot bagContentSlot, int slotId, LWItemContainer bag)
	{
		// A null bag clears the slot, and slotId is then ignored; otherwise the slot shows the
		// bag's content at slotId.
		if(bag != null)
		{
			bagContentSlot.SetItem(bag.GetSlotContent(slotId));
			return;
		}
		bagContentSlot.SetItem(null);
	}
	
	public override void SlotSelected(InventorySlot slot)
	{
		selectedSlot = slot;
	}
	
	/// <summary>
	/// Journal slots are view-only: nothing can be handled, discarded or dragged, and the item
	/// callbacks report success without changing anything.
	/// </summary>
	public override ItemInfoPopup.DiscardResult DiscardItemCallback(LWItem item, int count = 1)
	{
		return ItemInfoPopup.DiscardResult.Success;
	}
	
	public override ItemInfoPopup.HandleResult HandleItemCallback(LWItem item, int count = 1)
	{
		return ItemInfoPopup.HandleResult.Success;
	}
	
	public override bool CanHandleSlot(InventorySlot slot)
	{
		return false;
	}
	
	public override bool CanDiscardSlot(InventorySlot slot)
	{
		return false;
	}
	
	
	public override void SlotDraggedStart(InventorySlot slot)
	{
		return;
	}
	
	public override void SlotDraggedEnd(InventorySlot slot)
	{
	}
	
	public override void PerformDrop(InventorySlot source, GameObject destObj)
	{
	}
		
	public override bool IsSelected(InventorySlot slot)
	{
		return selectedSlot == slot;
	}
	
	public override bool IsCurrentBag(ItemContainerSlot slot)
	{
		return false;
	}
	
	// ---- Codex methods ----
	private void OnJournalButtonClicked(GameObject sender)
	{
		// Started as a coroutine because the exit and intro animations run over several frames.
		StartCoroutine(SetDisplayedContent(journalContent));
		
		// disable back button
		DisableBackButton();
	}
	
	private void OnCodexButtonClicked(GameObject sender)
	{
		StartCoroutine(SetDisplayedContent(codexContent));
		
		// disable back button
		DisableBackButton();
	}
	
	private void OnEntryBackButtonPressed(GameObject sender)
	{
		// Going back from an entry returns to the category list and re-arms the side back button,
		// so one more press steps back to the main codex.
		StartCoroutine(SetDisplayedContent(codexCategoryContent));
		EnableBackButton(this.OnCategoryBackButtonPressed);
	}
	
	/// <summary>
	/// Rebuilds the entry page for one entry. It logs the view, destroys the previous entry's
	/// scroll contents, sets the title and image, then fills the description. The page is active
	/// only while its children are found and changed, and is left inactive for SetDisplayedContent
	/// to show.
	/// </summary>
	private void ConfigureCodexEntryPage(CodexSchema.CodexEntry entry)
	{
		Flurry.LogEvent("CODEX_ENTRY",
			new string[]
			{
				"@entry", entry.key,
				"context", "journal"
			});
		

		// Display page
		codexEntryContent.SetActive(true);
		
		
		// set up the scroll list
		ShopItemList entryScrollList = codexEntryContent.GetComponentInChildren<ShopItemList>();
		// first, close the previous entry's page
		Transform[] currentChildren = entryScrollList.RemoveAll();
		foreach(Transform child in currentChildren)
		{
			var go = child.gameObject;
			go.SetActive(false);
			GameObject.Destroy(go);
		}
		
		// Entry title (remove/clear current header text box)
		UniTextBox uniEntryTitle = codexEntryContent.transform.FindChild("TitleRoot/EntryTitle").GetComponent<UniTextBox>();
		uniEntryTitle.text = entry.title;
		uniEntryTitle.FormatText();
		
		// Big entry image
		UISprite entryImage = codexEntryContent.transform.FindChild("ImageRoot/ImageScale/CodexMainImage").GetComponent<UISprite>();
		var atlas = entryImage.atlas;
		// Falls back to defaultEntrySpriteName when the entry has no image name or the atlas has
		// no sprite by that name.
		if (!string.IsNullOrEmpty(entry.image) && (atlas.GetSprite(entry.image) != null))
		{
			entryImage.spriteName = entry.image;
		}
		else
		{
			entryImage.spriteName = defaultEntrySpriteName;
		}
		
		codexEntryContent.SetActive(false);
		
		GameObject entryDescriptionResource = Resources.Load("Book/Prefabs/PageElements/CodexEntryDescription") as GameObject;
		Transform separator = (GameObject.Instantiate(entryDescriptionResource) as GameObject).transform;
		// The description's total height becomes the scroll list's element spacing, so the single
		// description element takes up its full height before the empty End object.
		var spacing = FillText(separator, entry.description);

		entryScrollList.elementSpacing = spacing;
		entryScrollList.Init();
		entryScrollList.Add(separator);
		
		// Create an empty game object, and attach as a child to the scroll list.
		GameObject scrollbarEnd = new GameObject("End");
		entryScrollList.Add(scrollbarEnd.transform);
	}
	
	// Splits the text into chunks of 20 rows, stacks them vertically
	// and returns their total height.
	private float FillText(Transform entryDescriptionRoot, string fullText)
	{
		// The 'original' text block, used as a template and hidden afterwards
		GameObject text = entryDescriptionRoot.FindChild("Text").gameObject;
		
		string remainingText = fullText;
		UniTextBox lastBox = null;
		float totalHeight = 0;
		// Each pass clones the template, fills it with the text not yet placed and cuts it to 20
		// rows; the characters TruncateToLines reports as consumed are removed from the front. The
		// loop ends on a result of 0 or when the text runs out. Null or empty input makes no
		// chunks and returns 0.
		while (!string.IsNullOrEmpty(remainingText))
		{
			GameObject chunk = (GameObject)GameObject.Instantiate(text);
			chunk.transform.parent = entryDescriptionRoot;
			chunk.transform.localPosition = text.transform.localPosition;
			chunk.transform.localRotation = text.transform.localRotation;
			chunk.transform.localScale = text.transform.localScale;
			
			UniTextBox uniText = chunk.GetComponent<UniTextBox>();
			uniText.text = remainingText;
			uniText.FormatText();
			
			int consumed = uniText.TruncateToLines(20);
			if (consumed > 0)
			{
				// Cut the front of text up until we get to the end of the chunk that
				// we've already printed
				remainingText = remainingText.Substring(consumed);
			}
			else
			{
				remainingText = null;
			}
			
			
			// Each chunk after the first goes below the previous one by the ceiling of a full
			// 20-row height. For example, if a 20-row box measures 412.3 units, the next chunk
			// starts 413 units lower.
			if (lastBox != null)
			{
				
				var pos = lastBox.transform.localPosition;
				pos.y -= Mathf.Ceil(lastBox.GetHeightWithRows(20));
				uniText.transform.localPosition = pos;
			}
			// The total adds each chunk's own height, so a shorter last chunk counts only its real
			// height.
			totalHeight += uniText.GetHeight();
			lastBox = uniText;
		}
		
		// The template is hidden only after every clone has been made from it.
		text.SetActive(false);
			
		return totalHeight;
	}
	
	/// <summary>
	/// Returns from a category list to the main codex, where the side back button has nothing left
	/// to do.
	/// </summary>
	private void OnCategoryBackButtonPressed(GameObject sender)
	{
		StartCoroutine(SetDisplayedContent(codexContent));
		
		// disable back button
		DisableBackButton();
	}
	
	private void OnEntryButtonClicked(GameObject sender)
	{
		// Locked entry buttons get a null Entry and no click handler, so this runs only for
		// unlocked entries.
		ConfigureCodexEntryPage(sender.GetComponent<CodexEntryButton>().Entry);
		// Display it
		StartCoroutine(SetDisplayedContent(codexEntryContent));
		
		// enable back button
		EnableBackButton(this.OnEntryBackButtonPressed);
	}
	
	/// <summary>
	/// Rebuilds a category's entry list from the codex. It destroys the old buttons, sets the
	/// title, and adds one button per entry in the order GetEntriesByCategory returns them,
	/// inserting a separator each time the act changes.
	/// </summary>
	private void ConfigureCodexCategoryPage(CodexSchema.CodexCategory category, string categoryTitle)
	{
		// Save this information so we don't have to reconfigure the codex when we
		// return from equipping an item.
		this.currentCodexCategory = category;
		this.currentCodexCategoryTitle = categoryTitle;
		
		// Display page.
		codexCategoryContent.SetActive(true);
		
		// set up the scroll list
		ShopItemList categoryScrollList = codexCategoryContent.GetComponentInChildren<ShopItemList>();
		// first, close the previous category pages
		Transform[] currentChildren = categoryScrollList.RemoveAll();
		if (currentChildren != null)
		{
			foreach(Transform child in currentChildren)
			{
				var go = child.gameObject;
				go.SetActive(false);
				GameObject.Destroy(go);
			}
		}
		
		// Category title (remove/clear current header text box)
		UniTextBox uniCatHeader = codexCategoryContent.transform.FindChild("ObjectiveRoot/CategoryTitle").GetComponent<UniTextBox>();
		uniCatHeader.text = categoryTitle;
		uniCatHeader.FormatText();
		
		// Hide page while we configure it.
		codexCategoryContent.SetActive(false);
		
		// create entry button / entry category separator resource handles
		GameObject entryButtonResource = Resources.Load("Book/Prefabs/PageElements/CodexEntryButton") as GameObject;
		GameObject entryCategoryResource = Resources.Load("Book/Prefabs/PageElements/CodexEntrySeparator") as GameObject;
		
		LWApplication app = LWApplication.GetInstance();
		CodexSchema.Codex codex = app.CurrentCodex;
		List<CodexSchema.CodexEntry> entryList = codex.GetEntriesByCategory(category);
		
		// Debug builds can unlock every entry through a settings flag; other builds use the real
		// unlock state.
		bool unlockEveryEntry = UnityEngine.Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/Codex/UnlockEveryEntry", false);
		
		// Starting at act 1 means no separator comes before leading act-1 entries. Acts 1, 1, 2, 3
		// give separators before the first act-2 entry and the first act-3 entry, while a list
		// that starts at act 2 gets a separator at the top.
		int lastAct = 1;
		foreach (var entry in entryList)
		{
			if (entry.act != lastAct)
			{
				lastAct = entry.act;
				
				// Insert a ruler :)
				Transform categorySeparator = (GameObject.Instantiate(entryCategoryResource) as GameObject).transform;
				categoryScrollList.Add(categorySeparator);
			}
			
			// Build button that will configure the desired codex entry page.
			Transform entryButton = (GameObject.Instantiate(entryButtonResource) as GameObject).transform;
			OptionButton optButton = entryButton.GetComponent<OptionButton>();
			optButton.groupParent = this.gameObject;
			
			GameObject buttonObj = entryButton.gameObject;
			UIEventListener uielButton = UIEventListener.Get(buttonObj);
			
			CodexEntryButton cbButton = entryButton.GetComponent<CodexEntryButton>();
			// An entry is clickable if the player has unlocked it, it starts unlocked, or the
			// debug flag is on. Other entries still get a button, but with no entry and no click
			// action.
			if (app.HasUnlockedCodexEntry(entry.key) || entry.startsUnlocked || unlockEveryEntry)
			{
				cbButton.Entry = entry;
				uielButton.onClick = this.OnEntryButtonClicked;
			}
			else
			{
				cbButton.Entry = null;
			}
			categoryScrollList.AddWithUniTextBoxAdjust(entryButton);
		}
	}
	
	private void OnCategoryNotablePeopleClicked(GameObject sender)
	{
		ConfigureCodexCategoryPage(CodexSchema.CodexCategory.NotablePeople, sender.GetComponentInChildren<UniTextBox>().text);
		// Display it
		StartCoroutine(SetDisplayedContent(codexCategoryContent));
		
		// enable back button
		EnableBackButton(this.OnCategoryBackButtonPressed);
	}
	
	private void OnCategoryMonstersAndCreaturesClicked(GameObject sender)
	{
		ConfigureCodexCategoryPage(CodexSchema.CodexCategory.MonstersAndCreatures, sender.GetComponentInChildren<UniTextBox>().text);
		// Display it
		StartCoroutine(SetDisplayedContent(codexCategoryContent));
		
		// enable back button
		EnableBackButton(this.OnCategoryBackButtonPressed);
	}
	
	private void OnCategoryGeographyClicked(GameObject sender)
	{
		ConfigureCodexCategoryPage(CodexSchema.CodexCategory.Geography, sender.GetComponentInChildren<UniTextBox>().text);
		// Display it
		StartCoroutine(SetDisplayedContent(codexCategoryContent));
		
		// enable back button
		EnableBackButton(this.OnCategoryBackButtonPressed);
	}
	
	private void OnCategoryHistoryAndCultureClicked(GameObject sender)
	{
		ConfigureCodexCategoryPage(CodexSchema.CodexCategory.HistoryAndCulture, sender.GetComponentInChildren<UniTextBox>().text);
		// Display it
		StartCoroutine(SetDisplayedContent(codexCategoryContent));
		
		// enable back button
		EnableBackButton(this.OnCategoryBackButtonPressed);
	}
	
	/// <summary>
	/// Does nothing when asked for the content already shown. Otherwise it hides the old content
	/// and shows the new, either instantly when skipContentAnimation is set, or by playing the old
	/// content's Exit animation and then the new content's Intro. During an animated swap, input
	/// goes to PageInputBypass; a tap sets the skip flag, and the remaining loops then call
	/// SkipAnimation instead of waiting a frame. The flag is cleared after every swap, and showing
	/// the main codex asks for its tutorial popup.
	/// </summary>
	private IEnumerator SetDisplayedContent(GameObject newContent)
	{	
		if (newContent != displayedContent)
		{
			if (skipContentAnimation)
			{
				// If skipping content animation, simply turn off all content and select
				if (displayedContent != null)
				{
					displayedContent.SetActive(false);
				}
				
				displayedContent = newContent;
				displayedContent.SetActive(true);
			}
			else
			{
				// Disable tapping
				PageInputBypass.Instance.Enable();
				// The handler is removed once both animations finish, so a tap only skips the swap
				// in progress.
				PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

				ContentAnimationPlayer animationPlayer;
				if (displayedContent != null)
				{
					animationPlayer = new ContentAnimationPlayer(displayedContent, "Exit");
					while (!animationPlayer.HasFinished())
					{
						if (skipContentAnimation)
						{
							animationPlayer.SkipAnimation();
						}
						else
						{
							yield return null;
						}
					}
					
					displayedContent.SetActive(false);
				}
				
				displayedContent = newContent;
				displayedContent.SetActive(true);
				
				animationPlayer = new ContentAnimationPlayer(displayedContent, "Intro");
				while (!animationPlayer.HasFinished())
				{
					if (skipContentAnimation)
					{
						animationPlayer.SkipAnimation();
					}
					else
					{
						yield return null;
					}
				}

				// Re-enable tapping
				PageInputBypass.Instance.Disable();
				PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
			}

			skipContentAnimation = false;

			if (newContent == codexContent)
			{
				BookstandFsm.Instance.ShowTutorialPopup(new string[] {"BookCodex"});
			}
		}
	}
	
	private void OnAnimationSkipped()
	{
		skipContentAnimation = true;
	}
	
	/// <summary>
	/// These static methods find the live journal page through Scroll.Instance and do nothing when
	/// there is none, so callers need no reference to the page.
	/// </summary>
	public static void RefreshObjective(string objective)
	{
		JournalPage jp = Scroll.Instance.GetPage<JournalPage>(ScrollPageType.Journal);
		if(jp != null)
		{
			jp.SetQuestObjective(objective);
		}
	}
	
	public static void RefreshStoryItems()
	{
		JournalPage jp = Scroll.Instance.GetPage<JournalPage>(ScrollPageType.Journal);
		if(jp != null)
		{
			var app = LWApplication.GetInstance();
			PlayerState playerState = app.CurrentPlayerState;
			
			LWEquipment equipment = playerState.Equipment;
			
			// Repeats the slot mapping from InitializePage; see there for how a row and column
			// become a bag index.
			jp.storyItemSlots = jp.transform
					.FindChild("ContentRoot/DisplayRoot/JournalRoot/StoryItemRoot")
						.GetAllComponentsInChildren<JournalItemSlot>();
			LWItemContainer bag = equipment.StoryItemBag;
			
			equipment.UpdateStoryItemBag (); 
			bag = equipment.StoryItemBag;
			
			int maxCols = jp.GetMaxCols(bag.Slots);
			foreach(JournalItemSlot bagContent in jp.storyItemSlots)
			{
				if(bagContent.col < maxCols)
				{
					int slotId = bagContent.row*maxCols + bagContent.col;
					if(slotId < (int)bag.Slots && playerState.LockedEquipment == false)
					{
						jp.InitializeBagContent( bagContent, slotId, bag );
					}
					else
					{
						jp.InitializeBagContent( bagContent, -1, null );
					}
				}
				else
				{
					jp.InitializeBagContent( bagContent, -1, null );
				}
			}
			
		}
	}
	
	// Do NOTHING but update if we're on the item page because the codexCategory page is cached.
	public static void RefreshCodex(string objective)
	{
		JournalPage jp = Scroll.Instance.GetPage<JournalPage>(ScrollPageType.Journal);
		// Only a category list that is being shown is rebuilt. ConfigureCodexCategoryPage leaves
		// the page inactive, so the page is reactivated right after.
		if(jp != null && jp.displayedContent == jp.codexCategoryContent)
		{
			jp.ConfigureCodexCategoryPage(jp.currentCodexCategory, jp.currentCodexCategoryTitle);
			jp.codexCategoryContent.SetActive(true);
		}
	}
	
	public override string[] GetTutorials()
	{
		return new string[]{ "BookJournal" };
	}
	
	
	/// <summary>
	/// Hides the SwordOfTheSun slot when the player has the Tower:NoSommerswerd story item and
	/// shows it otherwise, snapping the Exit or Intro animation straight to its end. It acts only
	/// when the slot's active state disagrees with the item. With skipIfContentTransition set, it
	/// waits while the scroll is transitioning.
	/// </summary>
	private void UpdateSommerswerdContent(bool skipIfContentTransition)
	{
		if (sosSlot != null)
		{
			if (!skipIfContentTransition || !Scroll.Instance.IsInContentTransition)
			{
				PlayerState ps = LWApplication.GetInstance().CurrentPlayerState;
				
				if (ps.HasStoryItem("Tower:NoSommerswerd") && sosSlot.gameObject.activeSelf)
				{
					ContentAnimationPlayer acp = new ContentAnimationPlayer(sosSlot.gameObject, "Exit");
					acp.SkipAnimation(); 
					sosSlot.gameObject.SetActive(false);
				}
				else if (!ps.HasStoryItem("Tower:NoSommerswerd") && !sosSlot.gameObject.activeSelf)
				{
					sosSlot.gameObject.SetActive(true);
					ContentAnimationPlayer acp = new ContentAnimationPlayer(sosSlot.gameObject, "Intro");
					acp.SkipAnimation();
				}
			}
		}
	}
}
