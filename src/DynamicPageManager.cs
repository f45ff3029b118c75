/*
 * Lays story content out onto numbered book pages that are created as reading moves forward. Each
 * page is filled from a StoryReadingState until it runs out of space, the story ends, or a node
 * needs player input. A nested cache keeps at most three page objects alive and stores a
 * descriptor for each page it evicts, so that page can be rebuilt by number later. The manager
 * tracks the previous, current and next page transforms and shifts them on every flip. It also
 * writes its layout state (one bookmark per page, the unplaced paragraph remainder and the line
 * counters) into CurrentStoryState. On construction it either restores a valid saved layout,
 * retypes the story up to the saved reading point when the layout is invalid, or starts a new
 * story on page 1.
 */
using UnityEngine;
using UnityEngine.Assertions;
using System;
using System.Text;
using System.Collections.Generic;

public class DynamicPageManager : PageManager {
	/// <summary>
	/// The part of the current paragraph not yet placed on a page: the text still to lay out and a
	/// full-page image prefab still to show.
	/// </summary>
	private struct ParagraphRemainder {
		public StringBuilder text;
		public GameObject imagePrefab;
		public ParagraphRemainder(StringBuilder builder, GameObject prefab) {
			this.text = builder;
			this.imagePrefab = prefab;
		}
		/// <summary>
		/// FillPage uses this to choose between stepping to the next story element, when the
		/// remainder is empty, and ending the page with a break, when the page could not take
		/// everything.
		/// </summary>
		public bool IsEmpty() {
			return this.text.Length == 0 && this.imagePrefab == null;
		}
	}
	/// <summary>
	/// Keeps one descriptor slot per page number, at index page number minus one, and a list of at
	/// most MaxPageCacheSize live pages. The list is ordered with the least recently used page
	/// first and the most recently used last.
	/// </summary>
	private class PageCache {
		private const int MaxPageCacheSize = 3;

		/// <summary>
		/// A null slot belongs to a page that was created and is still live. Its descriptor is
		/// written only when the page is evicted or when UpdateStoryState runs.
		/// </summary>
		private List<DynamicPageDescriptor> descriptorsList;
		private List<DynamicPage> pageCache;
		/// <summary>
		/// The highest page number known to the cache, and the upper bound GetPage accepts.
		/// </summary>
		private int lastAddedPageNumber;

		public bool destroyPagesImmediately = false;

		public PageCache() {
			CurrentStoryState currentStoryState = LWApplication.GetInstance().CurrentStoryState;

			this.descriptorsList = new List<DynamicPageDescriptor>();
			this.pageCache = new List<DynamicPage>();

			// Descriptors are fixed before they are copied. The last descriptor's PageNumber is
			// taken as the page count, so the list must be non-empty and in page order.
			if (currentStoryState != null && currentStoryState.IsLayoutValid()) {
				currentStoryState.FixPageDescriptors();

				this.descriptorsList.AddRange(currentStoryState.PageDescriptors);
				this.lastAddedPageNumber = this.descriptorsList[this.descriptorsList.Count - 1].PageNumber;

				// Rebuilds the last pages, up to three, inserting each at the front. For
				// lastAddedPageNumber 5 the pages are created in the order 5, 4, 3, which gives
				// the list [3, 4, 5], so the highest page counts as most recently used. With 2
				// pages, Min(3, 2) = 2 and the list is [1, 2].
				for (int d = 0 ; d < Mathf.Min(MaxPageCacheSize, this.lastAddedPageNumber) ; d++) {
					this.pageCache.Insert(0, CreatePageFromDescriptor(this.descriptorsList[this.lastAddedPageNumber - d - 1]));
				}
			} else {
				// If the layout is invalid, all the descriptors will be regenerated.
				this.lastAddedPageNumber = 0;
			}
		}

		public int LastPageNumber {
			get {
				return this.lastAddedPageNumber;
			}
		}

		/// <summary>
		/// The appended null slot matches page.PageNumber - 1 only when pages are added in
		/// increasing order from 1. AddPageThenTrim runs before lastAddedPageNumber changes and may
		/// evict an older page into its own slot.
		/// </summary>
		public void AddPage(DynamicPage page) {
			this.descriptorsList.Add(null);
			AddPageThenTrim(page);
			this.lastAddedPageNumber = page.PageNumber;
		}

		/// <summary>
		/// Moves a cached page to the most-recently-used end. A page that is not in the cache is
		/// left alone.
		/// </summary>
		public void TouchPage(DynamicPage page) {
			int index = this.pageCache.IndexOf(page);
			if (index >= 0) {
				this.pageCache.RemoveAt(index);
				this.pageCache.Add(page);
			}
		}

		public T GetPage<T> (int pageNumber) where T : UnityEngine.Component {
			DynamicPage page = GetPage(pageNumber);
			return page != null ? page.GetComponent<T>() : default(T);
		}

		/// <summary>
		/// Returns null for numbers outside 1..lastAddedPageNumber. On a hit the page moves to the
		/// most-recently-used end. On a miss the page is rebuilt from its descriptor and added,
		/// which can evict another page. Example: with cache [3, 4, 5], GetPage(2) builds page 2,
		/// giving [3, 4, 5, 2]; page 3 is then evicted with its descriptor saved, leaving [4, 5,
		/// 2].
		/// </summary>
		public DynamicPage GetPage(int pageNumber) {
			DynamicPage page = null;
			if (pageNumber > 0 && pageNumber <= this.lastAddedPageNumber) {
				foreach (DynamicPage p in this.pageCache) {
					if (p.PageNumber == pageNumber) {
						page = p;
						break;
					}
				}

				if (page != null) {
					// If page exists, move it to top of LRU cache.
					this.pageCache.Remove(page);
					this.pageCache.Add(page);
				} else {
					page = CreatePageFromDescriptor(this.descriptorsList[pageNumber - 1]);
					AddPageThenTrim(page);
				}
			}
			return page;
		}

		/// <summary>
		/// The second check uses Unity's overloaded bool conversion to skip pages whose GameObjects
		/// are already destroyed. Descriptors and lastAddedPageNumber are kept.
		/// </summary>
		public void ReleaseUnityResources() {
			foreach (DynamicPage page in this.pageCache) {
				if (page != null && page) {
					GameObject.Destroy(page.gameObject);
				}
			}
			this.pageCache.Clear();
		}

		/// <summary>
		/// Drops the descriptors as well as the live pages, so numbering starts again from page 1.
		/// </summary>
		public void Reset() {
			ReleaseUnityResources();
			this.descriptorsList.Clear();
			this.lastAddedPageNumber = 0;
		}

		/// <summary>
		/// Live pages write their current descriptors into their null slots before the list is
		/// handed over. The story state receives this same List instance, not a copy, so later
		/// changes to the cache's list appear there too.
		/// </summary>
		public void UpdateStoryState() {
			CurrentStoryState storyState = LWApplication.GetInstance().CurrentStoryState;

			foreach (DynamicPage page in this.pageCache) {
				this.descriptorsList[page.PageNumber - 1] = page.GetDescriptor();
			}

			storyState.PageDescriptors = this.descriptorsList;
		}

		/// <summary>
		/// The evicted page's descriptor is captured before its GameObject is destroyed, because
		/// GetPage rebuilds it from that slot. Destroy is deferred to the end of the frame.
		/// DestroyImmediate is used while destroyPagesImmediately is set, for the retyping pass
		/// that creates many pages in one call.
		/// </summary>
		private void AddPageThenTrim(DynamicPage page) {
			this.pageCache.Add(page);

			// Remove least recently used page when page cache becomes full.
			if (this.pageCache.Count > MaxPageCacheSize) {
				DynamicPage lru = this.pageCache[0];
				this.pageCache.RemoveAt(0);
				this.descriptorsList[lru.PageNumber - 1] = lru.GetDescriptor();
				if (destroyPagesImmediately) {
					GameObject.DestroyImmediate(lru.gameObject);
				} else {
					GameObject.Destroy(lru.gameObject);
				}
			}
		}

		/// <summary>
		/// Always instantiates the DynamicRight prefab and names it "&lt;prefab name&gt;_&lt;page
		/// number&gt;", then copies the descriptor's tag, number, node and location fields before
		/// filling the content.
		/// </summary>
		private DynamicPage CreatePageFromDescriptor(DynamicPageDescriptor desc) {
			GameObject pagePrefab = BookResourceManager.GetPagePrefab(PageTypeEnum.DynamicRight);
			DynamicPage page = InstantiatePage<DynamicPage>(pagePrefab, string.Format("{0}_{1}", pagePrefab.name, desc.PageNumber));

			page.tag = desc.Tag;
			page.PageNumber = desc.PageNumber;
			page.NodeId = desc.NodeId;
			page.Location = desc.Location;
			page.LocationMood = desc.LocationMood;

			FillPage(page, desc);

			return page;
		}

		private void FillPage(DynamicPage page, DynamicPageDescriptor desc) {
			page.FillFromDescriptor(desc);
		}

		private string CacheToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("[");
			foreach (DynamicPage page in this.pageCache) {
				sb.Append(page.name);
				sb.Append(",");
			}
			sb.Append("]");
			return sb.ToString();
		}
	}

	// A function to be called once the intro animation for the current page has completed.
	private IntroAnimationEndedDelegate introAnimationEndedDelegate;
	/// <summary>
	/// Write-only. OnIntroAnimationEnded invokes the delegate after every intro animation if one is
	/// set.
	/// </summary>
	public IntroAnimationEndedDelegate IntroAnimationEndedDelegate {
		set {
			this.introAnimationEndedDelegate = value;
		}
	}

	private DynamicPage currentPage;
	public override Transform CurrentPage {
		get {
			return this.currentPage.transform;
		}
	}

	private BookmarkController guiBookmark;
	private DynamicPageManager.PageCache pageCache;
	private StoryReadingState storyReadingState;
	/// <summary>
	/// Set when FillPage reaches a node that waits for the player, or a non-story end. It stops the
	/// fill loop until Jump is called with advanceStory true.
	/// </summary>
	private bool storyReadingStopped;

	/// <summary>
	/// True right after the title page is added, so the first AddParagraph call is flagged as the
	/// story's first paragraph. It is cleared after one paragraph.
	/// </summary>
	private bool firstParagraph;
	/// <summary>
	/// True when the last page ended part-way through a paragraph after placing some of its lines.
	/// It is passed to AddParagraph so the next page continues that paragraph.
	/// </summary>
	private bool paragraphContinuation;
	private int currentPageNumber;
	/// <summary>
	/// Running count of text lines added over the whole story. bigFillerImageLastLine holds this
	/// count at the moment the last big filler image was placed, and TryFillerImage spaces images
	/// by the difference.
	/// </summary>
	private int textLinesCounter;
	private int bigFillerImageLastLine;
	private DynamicPageManager.ParagraphRemainder paragraphRemainder;
	/// <summary>
	/// The reading bookmark taken after each page was filled, at index page number minus one.
	/// </summary>
	private List<StoryReadingState.Bookmark> storyBookmarks;

	public DynamicPageManager() {
		LWApplication app = LWApplication.GetInstance();
		CurrentStoryState currentStoryState = app.CurrentStoryState;

		this.guiBookmark = BookmarkController.Instance;
		this.storyReadingState = new StoryReadingState();
		this.pageCache = new DynamicPageManager.PageCache();
		this.paragraphRemainder = new DynamicPageManager.ParagraphRemainder(new StringBuilder(), null);
		this.storyBookmarks = new List<StoryReadingState.Bookmark>();

		if (currentStoryState != null) {
			if (currentStoryState.IsLayoutValid()) {
				// Restore the saved layout.
				this.textLinesCounter = currentStoryState.TextLinesCounter;
				this.bigFillerImageLastLine = currentStoryState.BigFillerImageLastLine;
				// CurrentBookmarkIndex is zero-based, and UpdateStoryState stores
				// currentPageNumber - 1 into it, so adding one gives the page number back.
				this.currentPageNumber = currentStoryState.CurrentBookmarkIndex + 1;
				this.paragraphRemainder.text.Append(currentStoryState.CurrentParagraphRemainder.text);
				this.paragraphRemainder.imagePrefab = GetFullPageImagePrefab(currentStoryState.CurrentParagraphRemainder.imagePrefabName);
				this.storyBookmarks.AddRange(currentStoryState.StoryBookmarks);
				// Reading resumes from the bookmark of the last filled page, so further filling
				// continues where that page ended.
				this.storyReadingState.Jump(this.storyBookmarks[this.storyBookmarks.Count - 1]);
				// GetPage returns null outside the known range, so previousPage is null on page 1
				// and nextPage is null on the last page.
				this.previousPage = this.pageCache.GetPage<Transform>(currentPageNumber - 1);
				this.nextPage = this.pageCache.GetPage<Transform>(currentPageNumber + 1);
				this.currentPage = this.pageCache.GetPage<DynamicPage>(currentPageNumber);
			} else {
				// Layout is invalid; retype the story up to the saved reading point.
				StoryReadingState.Bookmark currentReadingPoint = currentStoryState.StoryBookmarks[currentStoryState.CurrentBookmarkIndex];
				StoryReadingState.Bookmark storyRetypeEnd = currentStoryState.StoryBookmarks[currentStoryState.StoryBookmarks.Count - 1];
				RetypeStoryPages(currentReadingPoint, storyRetypeEnd);
				currentStoryState.UpdateLayoutMetadata();
			}
		} else {
			// New story
			this.textLinesCounter = 0;
			this.bigFillerImageLastLine = 0;
			this.currentPageNumber = 0;
			// The pre-increment makes this page 1. FillPage adds the title page when the reading
			// state is at StoryStart.
			this.currentPage = CreateNewPage<DynamicPage>(++currentPageNumber);
		}
	}

	/// <summary>
	/// Requires nextPage to be set. The previous page is touched before the current one, so any
	/// page GetPage evicts for the new next page is neither of them. Example: current 2 and cache
	/// [1, 2, 3]; after the flip the list is [1, 2, 3] with 3 current, and GetPage(4) either
	/// returns null if page 4 does not exist yet, or rebuilds it and evicts page 1.
	/// </summary>
	public override void FlipForward() {
		currentPageNumber++;

		// Old next page becomes current, old current becomes previous.
		this.previousPage = this.currentPage.transform;
		this.pageCache.TouchPage(this.previousPage.GetComponent<DynamicPage>());
		this.currentPage = this.nextPage.GetComponent<DynamicPage>();
		this.pageCache.TouchPage(this.currentPage);
		this.nextPage = pageCache.GetPage<Transform>(currentPageNumber + 1);

		// A page seen for the first time plays its intro animation, which keeps the bookmark
		// disabled until the animation ends. A page seen before enables the bookmark at once.
		if (!this.currentPage.AlreadySeen) {
			PlayIntroAnimation();
		} else {
			this.guiBookmark.Enable();
		}
	}

	/// <summary>
	/// Mirror of FlipForward. It plays no intro animation and does not change the bookmark state.
	/// </summary>
	public override void FlipBackward() {
		currentPageNumber--;

		// Old previous page becomes current, old current becomes next.
		this.nextPage = this.currentPage.transform;
		this.pageCache.TouchPage(this.currentPage.GetComponent<DynamicPage>());
		this.currentPage = this.previousPage.GetComponent<DynamicPage>();
		this.pageCache.TouchPage(this.currentPage);
		this.previousPage = pageCache.GetPage<Transform>(currentPageNumber - 1);
	}

	public override void ReleaseUnityResources() {
		base.ReleaseUnityResources();
		this.pageCache.ReleaseUnityResources();
	}

	/// <summary>
	/// Detaching the page takes it out of the hierarchy at once, because Destroy only takes effect
	/// at the end of the frame.
	/// </summary>
	public void DestroyPreviousPage() {
		if (this.previousPage != null) {
			this.previousPage.parent = null; // Remove from hierarchy
			GameObject.Destroy(this.previousPage.gameObject);
		}
	}

	/// <summary>
	/// Returns false when there is no next page. Returns true with a null callback when the next
	/// page is already the last one. Otherwise it swaps in the last page and returns a callback to
	/// run afterwards. Example: with current 2, next 3 and last page 6, nextPage becomes page 6.
	/// </summary>
	public bool ForceNextPageLast(out Action validate) {
		if (this.nextPage == null) {
			validate = null;
			return false;
		} else if (this.nextPage.GetComponent<DynamicPage>().PageNumber == this.pageCache.LastPageNumber) {
			validate = null;
			return true;
		} else {
			this.nextPage = this.pageCache.GetPage<Transform>(this.pageCache.LastPageNumber);
			validate = ValidateAfterForceNextPageLast;
			return true;
		}
	}

	public StoryReadingState GetStoryReadingState() {
		return this.storyReadingState;
	}

	/// <summary>
	/// Realigns currentPageNumber with the page currentPage holds, looks up the page before it, and
	/// clears nextPage.
	/// </summary>
	private void ValidateAfterForceNextPageLast() {
		currentPageNumber = this.currentPage.PageNumber;
		this.previousPage = this.pageCache.GetPage<Transform>(currentPageNumber - 1);
		this.pageCache.TouchPage(this.currentPage);
		this.nextPage = null;
	}

	/// <summary>
	/// The page is registered in the cache under the next number but is left unfilled, so no
	/// bookmark is recorded for it.
	/// </summary>
	public void ForceNextPageEmpty(string tag) {
		this.nextPage = CreateNewPage<Transform>(currentPageNumber + 1, false);
		if (!String.IsNullOrEmpty(tag)) {
			this.nextPage.tag = tag;
		}
	}

	/// <summary>
	/// The game-over page is not added to the cache and gets no descriptor or bookmark. Only
	/// nextPage refers to it.
	/// </summary>
	public void ForceNextPageGameOver() {
		GameObject pagePrefab = BookResourceManager.GetPagePrefab(PageTypeEnum.GameOverLeft);

		int gameOverPageNumber = currentPageNumber + 1;
		DynamicPage gameOverPage = InstantiatePage<DynamicPage>(pagePrefab, string.Format("{0}_{1}", pagePrefab.name, gameOverPageNumber));
		gameOverPage.PageNumber = gameOverPageNumber;
		this.nextPage = gameOverPage.transform;

		Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll);
	}

	/// <summary>
	/// Fills the current page while it has room. Otherwise it creates and fills the next page, and
	/// throws if a next page is already waiting.
	/// </summary>
	public void AdvanceStory() {
		if (currentPage.HasSpaceLeft(0)) {
			FillPage(currentPage);
		} else if (this.nextPage == null) {
			// Create and fill next page.
			this.nextPage = CreateNewPage<Transform>(currentPageNumber + 1);
		} else {
			throw new Exception("AdvanceStory() called when there's already a new page!");
		}
	}

	/// <summary>
	/// The destination's first paragraph text is appended, so any leftover remainder text stays in
	/// front of it, while the image prefab is replaced. FillPage calls this with advanceStory false
	/// so its own loop carries on filling the same page.
	/// </summary>
	public void Jump(string destinationNode, bool advanceStory = true) {
		this.storyReadingState.Jump(destinationNode);
		this.paragraphRemainder.text.Append(this.storyReadingState.CurrentPara.text);
		this.paragraphRemainder.imagePrefab = GetFullPageImagePrefab(this.storyReadingState.CurrentPara.image);

		if (advanceStory) {
			BookmarkController.Instance.HideFacebookButton();
			this.storyReadingStopped = false;
			AdvanceStory();
		}
	}

	/// <summary>
	/// The page is marked as seen before the coroutine starts, so flipping back to it later does
	/// not replay the animation.
	/// </summary>
	public void PlayIntroAnimation() {
		this.currentPage.AlreadySeen = true;
		this.guiBookmark.Disable();
		this.currentPage.StartCoroutine(this.currentPage.PlayIntroAnimation(OnIntroAnimationEnded));
	}

	/// <summary>
	/// The image is saved by prefab name. On restore GetFullPageImagePrefab turns the name back
	/// into a prefab, or into null if that image has been marked viewed.
	/// </summary>
	public void UpdateStoryState() {
		CurrentStoryState storyState = LWApplication.GetInstance().CurrentStoryState;

		this.pageCache.UpdateStoryState();
		storyState.CurrentBookmarkIndex = currentPageNumber - 1;
		storyState.StoryBookmarks = storyBookmarks;

		string currentImageName = null;
		if (this.paragraphRemainder.imagePrefab != null) {
			currentImageName = this.paragraphRemainder.imagePrefab.name;
		}
		storyState.CurrentParagraphRemainder = new CurrentStoryState.ParagraphRemainder(this.paragraphRemainder.text.ToString(), currentImageName);

		storyState.TextLinesCounter = this.textLinesCounter;
		storyState.BigFillerImageLastLine = this.bigFillerImageLastLine;
	}

	/// <summary>
	/// Rebuilds every page from page 1 up to the saved reading point, with rendering off and game
	/// items reset, so decided outcomes are replayed in order.
	/// </summary>
	private void RetypeStoryPages(StoryReadingState.Bookmark currentReadingPoint, StoryReadingState.Bookmark storyRetypeEnd) {
		Log.LogInfo("Retyping story page. CurrentReadingPoint: {0}, StoryRetypeEnd: {1}.", currentReadingPoint, storyRetypeEnd);

		// Disable unitext boxes rendering
		UniTextBox.DisableRendering();

		// Many pages are created and evicted within this one call, so evicted pages are destroyed
		// immediately instead of at the end of the frame.
		pageCache.destroyPagesImmediately = true;

		// Set variables as if story restarted
		this.textLinesCounter = 0;
		this.bigFillerImageLastLine = 0;
		this.currentPageNumber = 0;
		this.currentPage = null;

		LWApplication app = LWApplication.GetInstance();
		app.CurrentGame.ClearFullPageImageViewed();
		// The old items are kept so they can be put back if the retype is aborted.
		Dictionary<string, int> oldItems = app.CurrentGame.ResetStoryItems();

		// In retype mode FillPage re-applies the immediate effects of each decided outcome,
		// because the story items were just reset.
		ScriptEvaluator.GetInstance().SetStoryRetypeMode(storyRetypeEnd);

		// Loop detection: each new page should leave the reading state after the last accepted
		// bookmark. If ten pages in a row fail to do that, for example when Follow nodes jump back
		// into earlier text, the retype is aborted.
		StoryReadingState.Bookmark lastBookmark = storyReadingState.SaveBookmark();
		int jumpCount = 0;
		bool infiniteLoopHappened = false;

		// Each pass creates and fills one more page, and the old current page becomes the previous
		// one. Pages are marked seen so no intro animations play. The loop runs at least once and
		// stops when the reading state is no longer before the reading point.
		do {
			// Fill intermediate pages without animation
			this.previousPage = (this.currentPage != null) ? this.currentPage.transform : null;
			this.currentPage = CreateNewPage<DynamicPage>(++currentPageNumber);
			this.currentPage.AlreadySeen = true;
			this.currentPage.SetContentSeen();

			if (storyReadingState.IsAfter(lastBookmark)) {
				// Accepted jump
				lastBookmark = storyReadingState.SaveBookmark();
				jumpCount = 0;
			} else {
				// Jumps we already know about
				jumpCount++;
				if (jumpCount >= INFINITE_LOOP_THRESHOLD) {
					Log.LogWarning("Infinite loop detected, story retype aborted!");
					infiniteLoopHappened = true;
				}
			}
		} while (storyReadingState.IsBefore(currentReadingPoint) && !infiniteLoopHappened);

		// Abort path: discard everything built so far and start again from the reading point on
		// page 1, with retype mode off.
		if (infiniteLoopHappened) {
			// Reset...
			this.pageCache.Reset();
			app.CurrentGame.SetStoryItems(oldItems);
			this.storyReadingState = new StoryReadingState();
			this.storyReadingState.Jump(currentReadingPoint);
			this.paragraphRemainder = new DynamicPageManager.ParagraphRemainder(new StringBuilder(), null);
			this.storyBookmarks = new List<StoryReadingState.Bookmark>();
			this.textLinesCounter = 0;
			this.bigFillerImageLastLine = 0;
			this.currentPageNumber = 0;
			this.storyReadingStopped = false;
			this.firstParagraph = false;
			this.paragraphContinuation = false;
			this.previousPage = null;

			// ... and prepare for regular fill.
			ScriptEvaluator.GetInstance().SetStoryRetypeMode(default(StoryReadingState.Bookmark?));
			// If the reading point is the story's end, the fill loop adds nothing, so the page
			// gets only the end button and a break.
			bool storyEnded = (this.storyReadingState.State == StoryReadingState.StateEnum.StoryEnd);
			this.currentPage = CreateNewPage<DynamicPage>(++currentPageNumber);
			if (storyEnded) {
				StorySchema.OutcomeEnd end = this.storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeEnd>();
				this.currentPage.AddStoryEndButton(end);
				this.currentPage.AddBreak(FillerImageTypeEnum.None);
				this.storyReadingStopped = true;
			}
			this.currentPage.AlreadySeen = true;
			this.currentPage.SetContentSeen();
		}

		// A full last page gets its next page created now, unless the story has ended.
		if (!currentPage.HasSpaceLeft(0)
		    && this.storyReadingState.State != StoryReadingState.StateEnum.StoryEnd) {
			// Create next page.
			this.nextPage = CreateNewPage<Transform>(currentPageNumber + 1);
		}

		// Set full image animations on retyped pages
		List<Transform> fullPageImages = currentPage.GetContentsWithTag("FullPageImage");
		// Retyped pages skip their intros, so each full-page image is switched to "FullPageLoop"
		// if it has one, and to "FullPage" otherwise.
		foreach (Transform fullPageImage in fullPageImages) {
			ContentAnimation[] animations = fullPageImage.GetComponentsInChildren<ContentAnimation>();
			foreach (ContentAnimation animation in animations) {
				animation.StopCurrentAnimation();
				if (animation.HasAnimation("FullPageLoop")) {
					animation.PlayAnimation("FullPageLoop");
				} else {
					animation.PlayAnimation("FullPage");
				}
			}
		}

		// Update the state to match newly retyped page(s)
		UpdateStoryState();

		// Later evictions go back to deferred Destroy.
		pageCache.destroyPagesImmediately = false;

		// Enable unitext boxes rendering
		UniTextBox.EnableRendering();
	}

	/// <summary>
	/// The bookmark stays disabled on the title page and on transition, game-over and checkpoint
	/// pages.
	/// </summary>
	private void OnIntroAnimationEnded() {
		if (this.currentPage.tag != "StoryTransitionPage"
			&& this.currentPage.tag != "BackToMenuTransitionPage"
			&& this.currentPage.tag != "BookGameOverPage"
			&& this.currentPage.tag != "BackToChapterStart"
			&& this.currentPage.tag != "BackToLastCheckpoint"
			&& this.currentPage.tag != "TitlePage") {
			this.guiBookmark.Enable();
		}
		if (introAnimationEndedDelegate != null) {
			introAnimationEndedDelegate();
		}
	}

	/// <summary>
	/// The page is filled before it is added to the cache, so FillPage records its bookmark under
	/// page.PageNumber first. T selects the component returned, here DynamicPage or Transform.
	/// </summary>
	private T CreateNewPage<T>(int pageNumber, bool fillPage = true) where T : UnityEngine.Component {
		GameObject pagePrefab = BookResourceManager.GetPagePrefab(PageTypeEnum.DynamicRight);
		DynamicPage page = InstantiatePage<DynamicPage>(pagePrefab, string.Format("{0}_{1}", pagePrefab.name, pageNumber));
		page.PageNumber = pageNumber;

		if (fillPage) {
			FillPage(page);
		}

		this.pageCache.AddPage(page);

		return page.GetComponent<T>();
	}

	/// <summary>
	/// Number of consecutive retyped pages allowed to end without passing the last accepted
	/// bookmark.
	/// </summary>
	private static int INFINITE_LOOP_THRESHOLD = 10;

	/// <summary>
	/// Fills a page from the reading state, from the title at StoryStart through paragraphs, images
	/// and outcome nodes, and then records the page's bookmark.
	/// </summary>
	private void FillPage(DynamicPage page) {
		LWApplication app = LWApplication.GetInstance();
		ScriptEvaluator evaluator = ScriptEvaluator.GetInstance();

		// Transition-format pages are filled even when HasSpaceLeft reports no room. Any other
		// full page throws.
		if (page.HasSpaceLeft(0) || page.GetFormatType() == DynamicPage.FormatType.Transition) {
			page.SetReadingState(storyReadingState);

			// Title page: add the title, step to the first node and load its first paragraph into
			// the remainder.
			if (storyReadingState.State == StoryReadingState.StateEnum.StoryStart) {
				page.tag = "TitlePage";
				page.AddTitle(app.CurrentStory.titlepage);
				page.AddBreak(FillerImageTypeEnum.None);
				this.firstParagraph = true;
				storyReadingState.Step();
				if (evaluator.IsStoryRetypeMode()) {
					evaluator.UpdateStoryRetypeMode(storyReadingState);
				}
				if (storyReadingState.State == StoryReadingState.StateEnum.Para) {
					this.paragraphRemainder.text.Append(storyReadingState.CurrentPara.text);
					this.paragraphRemainder.imagePrefab = GetFullPageImagePrefab(storyReadingState.CurrentPara.image);
				}
			}

			// Runs until the reading is stopped, the page is full, or the story ends. Decided
			// outcomes jump and loop back here to keep filling the same page.
			while (!this.storyReadingStopped && page.HasSpaceLeft(0) && storyReadingState.State != StoryReadingState.StateEnum.StoryEnd) {
				// Start page with text
				while (page.HasSpaceLeft(0) && storyReadingState.State == StoryReadingState.StateEnum.Para) {
					// Add paragraph text/image
					int linesAdded = 0;

					// A pending image is placed before any text. It is cleared only when
					// AddFullPageImage succeeds; otherwise the remainder stays non-empty and the
					// page gets a break.
					if (this.paragraphRemainder.imagePrefab != null) {
						// Add image; remainder is empty
						if (page.AddFullPageImage(this.paragraphRemainder.imagePrefab)) {
							this.paragraphRemainder.imagePrefab = null;
						}
					} else if (this.paragraphRemainder.text.Length > 0) {
						// Add text; image is empty
						StorySchema.Outcome outcome = null;
						// The node's outcome is passed along only when it comes directly after
						// this paragraph.
						if(storyReadingState.IsNodeOutcomeNext()) {
							outcome = storyReadingState.GetCurrentNodeOutcome<StorySchema.Outcome>();
						}

						// AddParagraph receives the builder itself. The remainder counts as used
						// up only once the builder's length drops to zero.
						linesAdded = page.AddParagraph(this.paragraphRemainder.text, outcome, this.firstParagraph, this.paragraphContinuation);
						textLinesCounter += linesAdded;
						this.firstParagraph = false;
					}

					// Once the remainder is used up, the reading state steps on. A new paragraph
					// is loaded into the remainder and a big filler image may be placed before it.
					if (this.paragraphRemainder.IsEmpty()) {
						// Get next paragraph/image on next step
						storyReadingState.Step();
						if (evaluator.IsStoryRetypeMode()) {
							evaluator.UpdateStoryRetypeMode(storyReadingState);
						}
						if (storyReadingState.State == StoryReadingState.StateEnum.Para) {
							this.paragraphRemainder.text.Append(storyReadingState.CurrentPara.text);
							this.paragraphRemainder.imagePrefab = GetFullPageImagePrefab(storyReadingState.CurrentPara.image);
							TryFillerImage(page);
						}
						this.paragraphContinuation = false;
					} else {
						// Unsuccessful loop iteration; no room for new content
						FillerImageTypeEnum added = page.AddBreak();
						if (added == FillerImageTypeEnum.BigFiller) {
							this.bigFillerImageLastLine = this.textLinesCounter;
						}
						this.paragraphContinuation = linesAdded > 0;
					}
				}

				// Start page with choice (branching, combat, loot, or minigame)
				if (page.HasSpaceLeft(0)) {
					// Decided outcomes are drawn as finished and followed with Jump(advanceStory
					// false), so filling continues. Undecided ones add their interactive element
					// and stop the reading.
					switch (storyReadingState.State) {
					case StoryReadingState.StateEnum.Branch:
						StorySchema.OutcomeBranch branch = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeBranch>();
						if (app.CurrentGame.IsBranchDecided(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
							DecidedStoryBranch branchData = app.CurrentGame.GetBranchChoiceData(app.CurrentStory.storyId, storyReadingState.CurrentNodeId);
							// The chosen choice is found by matching its icon against the recorded
							// action, and its effects are re-applied only while retyping.
							if (evaluator.IsStoryRetypeMode()) {
								int branchChoiceIndex = Array.FindIndex(branch.choice, (StorySchema.Choice c) => c.icon == branchData.action);
								StorySchema.Effect.EvalImmediateEffects(branch.choice[branchChoiceIndex].effects);
							}
							page.AddDecidedBranch(branch, branchData);
							Jump(branchData.destination, advanceStory: false);
							if (evaluator.IsStoryRetypeMode()) {
								evaluator.UpdateStoryRetypeMode(storyReadingState);
							}
						} else {
							page.AddUndecidedBranch(branch);
							this.storyReadingStopped = true;
						}
						break;
					// Won and looted leads on to the first valid goto. Won but not looted shows
					// the looting view and stops. Not yet won shows the active combat and stops,
					// unless the debug skip applies.
					case StoryReadingState.StateEnum.Combat:
						StorySchema.OutcomeCombat combat = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeCombat>();
						if (app.CurrentGame.IsCombatWon(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
							if (app.CurrentGame.IsCombatLooted(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
								if (evaluator.IsStoryRetypeMode()) {
									StorySchema.Effect.EvalImmediateEffects(combat.effects);
								}
								page.AddWonCombat(combat);
								string destination = StorySchema.Effect.FindFirstValidGoto(combat.effects);
								Jump(destination, advanceStory: false);
								if (evaluator.IsStoryRetypeMode()) {
									evaluator.UpdateStoryRetypeMode(storyReadingState);
								}
							} else {
								page.AddLootingCombat(combat);
								this.storyReadingStopped = true;
							}
						} else {
							// The skip applies only in debug builds with the setting on. It
							// records the combat as won and looted and takes its destination from
							// evaluating the effects.
							bool skipCombat = UnityEngine.Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/SkipCombat", false);
							if (!skipCombat) {
								page.AddActiveCombat(combat);
								this.storyReadingStopped = true;
							} else {
								app.CurrentGame.SetCombatWon(app.CurrentStory.storyId, storyReadingState.CurrentNodeId);
								app.CurrentGame.SetCombatLooted(app.CurrentStory.storyId, storyReadingState.CurrentNodeId);
								page.AddWonCombat(combat);
								string destination = StorySchema.Effect.EvalImmediateEffects(combat.effects);
								Jump(destination, advanceStory: false);
								if (evaluator.IsStoryRetypeMode()) {
									evaluator.UpdateStoryRetypeMode(storyReadingState);
								}
							}
						}
						break;
					case StoryReadingState.StateEnum.Loot:
						StorySchema.OutcomeLoot loot = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeLoot>();
						if (app.CurrentGame.IsLootClaimed(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
							if (evaluator.IsStoryRetypeMode()) {
								StorySchema.Effect.EvalImmediateEffects(loot.effects);
							}
							page.AddClaimedLoot(loot);
							string LootDestination = StorySchema.Effect.FindFirstValidGoto(loot.effects);
							Jump(LootDestination, advanceStory: false);
							if (evaluator.IsStoryRetypeMode()) {
								evaluator.UpdateStoryRetypeMode(storyReadingState);
							}
						} else {
							page.AddUnclaimedLoot(loot);
							this.storyReadingStopped = true;
						}
						break;
					case StoryReadingState.StateEnum.Minigame:
						StorySchema.OutcomeMinigame minigame = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeMinigame>();
						if (app.CurrentGame.IsMinigamePlayed(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
							if (evaluator.IsStoryRetypeMode()) {
								StorySchema.Effect.EvalImmediateEffects(minigame.effects);
							}
							PlayedMinigame minigameData = app.CurrentGame.GetMinigameData(app.CurrentStory.storyId, storyReadingState.CurrentNodeId);
							page.AddPlayedMinigame(minigame, minigameData.succeeded);
							string destination = minigameData.destination;
							Jump(destination, advanceStory: false);
							if (evaluator.IsStoryRetypeMode()) {
								evaluator.UpdateStoryRetypeMode(storyReadingState);
							}
						} else {
							// The debug skip records the minigame as played. The setting read next
							// picks the success or failure destination.
							bool skipMinigame = UnityEngine.Debug.isDebugBuild && LWApplication.GetInstance().Settings.GetBool("Book/Debug/SkipMinigame", false);
							if (!skipMinigame) {
								page.AddUnplayedMinigame(minigame);
								this.storyReadingStopped = true;
							} else {
								bool cheatingSkipIsSuccess = LWApplication.GetInstance().Settings.GetBool("Book/Debug/OnSkipMinigameSuccess", false);
								string destination = cheatingSkipIsSuccess ? minigame.session.onSuccess : minigame.session.onFailure;
								app.CurrentGame.SetMinigamePlayed(app.CurrentStory.storyId, storyReadingState.CurrentNodeId, minigame.session.type, cheatingSkipIsSuccess, destination);
								page.AddPlayedMinigame(minigame, cheatingSkipIsSuccess);
								Jump(destination, advanceStory: false);
								if (evaluator.IsStoryRetypeMode()) {
									evaluator.UpdateStoryRetypeMode(storyReadingState);
								}
							}
						}
						break;
					// Follow nodes always evaluate their effects, not only while retyping, and
					// jump to the destination returned.
					case StoryReadingState.StateEnum.Follow:
						page.AddFillerParagraph();
						StorySchema.OutcomeFollow follow = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeFollow>();
						string followDestination = StorySchema.Effect.EvalImmediateEffects(follow.effects);
						Jump(followDestination, advanceStory: false);
						if (evaluator.IsStoryRetypeMode()) {
							evaluator.UpdateStoryRetypeMode(storyReadingState);
						}
						break;
					// End effects are always evaluated. A Story-scope end gets a break, and the
					// loop then ends because the state is StoryEnd. Any other scope adds the end
					// button and stops reading. Reaching an end also leaves retype mode.
					case StoryReadingState.StateEnum.StoryEnd:
						StorySchema.OutcomeEnd end = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeEnd>();
						StorySchema.Effect.EvalImmediateEffects(end.effects);
						if (end.scope == StorySchema.EndScope.Story) {
							FillerImageTypeEnum added = page.AddBreak();
							if (added == FillerImageTypeEnum.BigFiller) {
								this.bigFillerImageLastLine = this.textLinesCounter;
							}
						} else {
							page.AddStoryEndButton(end);
							page.AddBreak(FillerImageTypeEnum.None);
							this.storyReadingStopped = true;
						}

						if (evaluator.IsStoryRetypeMode()) {
							evaluator.SetStoryRetypeMode(default(StoryReadingState.Bookmark?));
						}
						break;
					case StoryReadingState.StateEnum.WorldMap:
						var map = storyReadingState.GetCurrentNodeOutcome<StorySchema.OutcomeMap>();
						if (app.CurrentGame.IsMapChoiceDecided(app.CurrentStory.storyId, storyReadingState.CurrentNodeId)) {
							if (evaluator.IsStoryRetypeMode()) {
								StorySchema.Effect.EvalImmediateEffects(map.effects);
							}
							page.AddDecidedMap(map);
							var decidedWorldMap = app.CurrentGame.GetMapChoiceDestination(app.CurrentStory.storyId, storyReadingState.CurrentNodeId);
							Jump(decidedWorldMap, advanceStory: false);
							if (evaluator.IsStoryRetypeMode()) {
								evaluator.UpdateStoryRetypeMode(storyReadingState);
							}
						} else {
							// The block below is to enable undecided state of a maps when the section (act) is
							// played/revisited before the init ending paragraph is reached
							StorySchema.Effect.EvalImmediateEffects(map.effects);

							page.AddUndecidedMap(map);
							this.storyReadingStopped = true;
						}
						break;
					// Any state not handled above is an error.
					default:
						throw new Exception(string.Format("Invalid story state: {0}", storyReadingState.State.ToString()));
					}
				}
			}

			// A page that already has a bookmark gets it overwritten. Otherwise the bookmark is
			// appended, which lands at index PageNumber - 1 only when pages are filled in order:
			// with Count 3, page 4 appends at index 3.
			if (storyBookmarks.Count > page.PageNumber - 1) {
				storyBookmarks[page.PageNumber - 1] = storyReadingState.SaveBookmark();
			} else {
				storyBookmarks.Add(storyReadingState.SaveBookmark());
			}
		} else {
			throw new Exception("Unexpected full page!");
		}
	}

	/// <summary>
	/// Both per-act settings default to 0. Example: with TextLines 20, textLinesCounter 45 and
	/// bigFillerImageLastLine 20, the gap 25 is over 20. The image is then tried only if the page
	/// usage is above PageUsage and below 1. A break and the new line mark follow only when the
	/// returned flags include BigFiller.
	/// </summary>
	private void TryFillerImage (DynamicPage page) {
		int actIndex = (int) LWApplication.GetInstance().GetCurrentAct();
		Registry settings = LWApplication.GetInstance().Settings;
		int textLinesBetweenImages = settings.GetInt(string.Format("Book/BigFillerImage/Act{0}/TextLines", actIndex), 0);
		float minimalPageUsage = settings.GetFloat(string.Format("Book/BigFillerImage/Act{0}/PageUsage", actIndex), 0f);

		if (this.textLinesCounter - this.bigFillerImageLastLine > textLinesBetweenImages) {
			float pageUsage = page.GetPageUsage();
			if (pageUsage > minimalPageUsage && pageUsage < 1) {
				FillerImageTypeEnum status = page.AddFillerImage(FillerImageTypeEnum.BigFiller);
				if ((status & FillerImageTypeEnum.BigFiller) != 0) {
					page.AddBreak(FillerImageTypeEnum.None);
					this.bigFillerImageLastLine = this.textLinesCounter;
				}
			}
		}
	}

	/// <summary>
	/// Returns null for a null name or for an image already marked viewed, so that image is not
	/// queued again until the viewed list is cleared.
	/// </summary>
	private GameObject GetFullPageImagePrefab (string prefabName) {
		GameObject imagePrefab = null;
		GameState gameState = LWApplication.GetInstance().CurrentGame;
		if (prefabName != null && !gameState.IsFullPageImageViewed(prefabName)) {
			imagePrefab = BookResourceManager.GetFullPageImagePrefab(prefabName);
		}
		return imagePrefab;
	}

	public bool CurrentNodeIsTense () {
		return storyReadingState.CurrentNode.mood == StorySchema.Mood.Tense;
	}
}
