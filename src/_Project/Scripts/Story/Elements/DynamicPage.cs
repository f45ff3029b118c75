/*
 * Lays out one page of the story book from the top down. It places title text, paragraph text,
 * outcome buttons, filler images and full-page images under the content root while a cursor,
 * freeSpaceStart, moves from the top margin toward the bottom margin. The first Add call fixes the
 * page format, which activates a layout root and reads the margins and starting cursor from it;
 * each later Add instantiates a prefab at the cursor and lowers the cursor by the item's height.
 * Paragraph adds truncate the text box to the rows that fit and strip the placed characters from
 * the caller's buffer, so the rest can flow onto another page. AddBreak closes the page, after
 * which HasSpaceLeft is false and adds are refused, and GetDescriptor / FillFromDescriptor
 * snapshot the content and rebuild an empty page at the stored positions.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;

using P31.UI;

/// <summary>
/// Book page whose content is placed at run time by the Add methods or restored from a
/// DynamicPageDescriptor, rather than fixed in the page prefab.
/// </summary>
public class DynamicPage : Page {
	/// <summary>
	/// Cached in Awake and used to find the format roots, page mesh and shadow by child name.
	/// </summary>
	private Transform myTransform;
	/// <summary>
	/// Margin and image markers are children of the active format root and are set only in
	/// SetFormatType; they stay null while the format is None, which is why HasSpaceLeft returns
	/// before measuring in that case.
	/// </summary>
	private Transform topRightMargin;
	private Transform bottomLeftMargin;
	private Transform topRightImage;
	private Transform bottomLeftImage;
	
	/// <summary>
	/// Top-left corner of the space still free, in the same local space as the margins: x starts at
	/// the bottom-left margin's x and y at the top-right margin's y, and y only moves down as
	/// content is added. Free height is freeSpaceStart.y minus the bottom margin's y.
	/// </summary>
	private Vector3 freeSpaceStart;

	/// <summary>
	/// Once true the page reports no space, GetPageUsage returns 1 and every Add method warns or
	/// throws; set by AddBreak and restored by FillFromDescriptor.
	/// </summary>
	private bool hasBreak;

	/// <summary>
	/// Set at most once per page through SetFormatType.
	/// </summary>
	private FormatType formatType;

	/// <summary>
	/// Only Text and Title have a layout root in SetFormatType; the other values are recorded
	/// without activating one.
	/// </summary>
	public enum FormatType {
		None,
		Title,
		Text,
		Illustration,
		Transition
	}

	/// <summary>
	/// Each value selects a text box prefab, and its ToString is written as the text box tag that
	/// GetDescriptor and AddFillerImage later match on.
	/// </summary>
	public enum TextBoxType {
		Title,
		Paragraph,
		FillerParagraph
	}

	/// <summary>
	/// Becomes part of the quest objective id when the page's intro animation ends.
	/// </summary>
	private string nodeId;
	public string NodeId {
		set { nodeId = value; }
	}

	/// <summary>
	/// Cleared after it is first applied in OnPageIntroAnimationEnded, or by SetContentSeen, so the
	/// visit and music change happen only once per page.
	/// </summary>
	private string location;
	public string Location {
		set { location = value; }
	}

	/// <summary>
	/// Only the Tense value matters: it switches the story music to its tense variant in
	/// OnPageIntroAnimationEnded.
	/// </summary>
	private StorySchema.Mood locationMood;
	public StorySchema.Mood LocationMood {
		set { locationMood = value; }
	}

	/*
	 *            Configuration
	 */

	private static int RowsBeforeButton {
		// Read from settings on each access; a missing entry gives 0, which disables the
		// rows-before-button adjustments in FillTextBox.
		get {
			string configFileEntry = string.Format("Book/{0}/{1}", "DynamicPage", "RowsBeforeButton");
			return LWApplication.GetInstance().Settings.GetInt(configFileEntry, 0);
		}
	}

	private static int RowsAfterButton {
		// Rows of text that must still fit below a button for the preceding paragraph to end on
		// this page; a missing setting gives 0.
		get {
			string configFileEntry = string.Format("Book/{0}/{1}", "DynamicPage", "RowsAfterButton");
			return LWApplication.GetInstance().Settings.GetInt(configFileEntry, 0);
		}
	}

	/// <summary>
	/// Takes the height from the y scale of the background child of the button prefab; each button
	/// type keeps that background under a different state node, and both minigame types share one
	/// path. A type without a case yields 0.
	/// </summary>
	private static float GetButtonHeight(ButtonTypeEnum type) {
		float height = 0f;

		Transform buttonTransform = BookResourceManager.GetButtonPrefab(type).transform;
		switch (type) {
			case ButtonTypeEnum.BranchButton:
				height = buttonTransform.FindChild("Animated/Decided/ButtonBackground").localScale.y;
				break;
				
			case ButtonTypeEnum.CombatButton:
				height = buttonTransform.FindChild("Done/ButtonBackground").localScale.y;
				break;
				
			case ButtonTypeEnum.LootButton:
				height = buttonTransform.FindChild("Claimed/ButtonBackground").localScale.y;
				break;
				
			case ButtonTypeEnum.LockpickingButton:
			case ButtonTypeEnum.ShantiCubeButton:
				height = buttonTransform.FindChild("PlayedWon/ButtonBackground").localScale.y;
				break;
				
			case ButtonTypeEnum.StoryEndButton:
				height = buttonTransform.FindChild("Content/ButtonBackground").localScale.y;
				break;
				
			case ButtonTypeEnum.MapButton:
				height = buttonTransform.FindChild("Decided/ButtonBackground").localScale.y;
				break;
		}
		
		return height;
	}

	/// <summary>
	/// Scales the raw background height by the per-type MarginScaleFactor and, when asked, by
	/// VerticalAlignmentFactor as well. Example: background scale 40, margin factor 1.5 and
	/// alignment factor 0.5 give 60 without and 30 with alignment. Button adders offset the button
	/// by the aligned value and move the cursor by the unaligned one. A missing setting counts as 0
	/// and makes the height 0.
	/// </summary>
	private static float GetButtonHeightWithMargin(StorySchema.Outcome outcome, bool applyVerticalAlignmentFactor) {
		
		ButtonTypeEnum buttonType = GetButtonType(outcome);
		string name = buttonType.ToString();
		
		float height = GetButtonHeight(buttonType);
		
		// Key is built from the enum name, e.g. Book/LootButton/MarginScaleFactor.
		string configFileEntry = string.Format("Book/{0}/MarginScaleFactor", name);
		float marginfactor = LWApplication.GetInstance().Settings.GetFloat(configFileEntry, 0f);
		height *= marginfactor;
		
		if (applyVerticalAlignmentFactor) {
			configFileEntry = string.Format("Book/{0}/VerticalAlignmentFactor", name);
			marginfactor = LWApplication.GetInstance().Settings.GetFloat(configFileEntry, 0f);
			height *= marginfactor;
		}

		return height;
	}

	/// <summary>
	/// Maps an outcome's runtime class to its button type; minigames are split further by session
	/// type. Unknown minigame types, unsupported outcome classes and null all throw.
	/// </summary>
	private static ButtonTypeEnum GetButtonType(StorySchema.Outcome outcome) {
		if (outcome is StorySchema.OutcomeBranch) {
			return ButtonTypeEnum.BranchButton;
		}
		if (outcome is StorySchema.OutcomeCombat) {
			return ButtonTypeEnum.CombatButton;
		}
		if (outcome is StorySchema.OutcomeLoot) {
			return ButtonTypeEnum.LootButton;
		}
		if (outcome is StorySchema.OutcomeMinigame) {
			StorySchema.MinigameType minigameType = (outcome as StorySchema.OutcomeMinigame).session.type;
			switch (minigameType) {
				case StorySchema.MinigameType.Lockpicking:
					return ButtonTypeEnum.LockpickingButton;
				case StorySchema.MinigameType.ShiantiCube:
					return ButtonTypeEnum.ShantiCubeButton;
				default:
					throw new Exception(string.Format("Unknown minigame type: {0}", minigameType.ToString()));
			}
		}
		if (outcome is StorySchema.OutcomeEnd) {
			return ButtonTypeEnum.StoryEndButton;
		}
		if (outcome is StorySchema.OutcomeMap) {
			return ButtonTypeEnum.MapButton;
		}

		throw new Exception(string.Format("Unsupported outcome type: {0}", outcome != null ? outcome.GetType().ToString() : "null"));
	}
	
	/// <summary>
	/// Settings key is built from the filler enum name, e.g. Book/SmallFillerImage/Height; a
	/// missing entry gives 0.
	/// </summary>
	private static float GetFillerHeight(FillerImageTypeEnum type) {
		string configFileEntry = string.Format("Book/{0}Image/Height", type.ToString());
		return LWApplication.GetInstance().Settings.GetFloat(configFileEntry, 0f);
	}
	
	/// <summary>
	/// Example: a height setting of 200 with a MarginScaleFactor of 1.2 gives 240, the free height
	/// a filler of that type needs in GetBestFitFillerType.
	/// </summary>
	private static float GetFillerHeightWithMargin(FillerImageTypeEnum type) {
		string configFileEntry = string.Format("Book/{0}Image/MarginScaleFactor", type.ToString());
		float marginFactor = LWApplication.GetInstance().Settings.GetFloat(configFileEntry, 0f);
		return GetFillerHeight(type) * marginFactor;
	}
	
	/*
	 *            Helper methods
	 */

	private static int PageContentComparer(Transform left, Transform right) {
		// Sort order for page content: higher world y comes first, and on equal y the larger x
		// comes first; identical positions compare as equal. Example: items at y 5 and y 2 sort as
		// 5 then 2, so the list runs from the top of the page down.
		int comparisonResult = 0;
		
		if (left.position.y < right.position.y) {
			comparisonResult = 1;
		}
		else if (left.position.y > right.position.y) {
			comparisonResult = -1;
		}
		else if (left.position.x < right.position.x) {
			comparisonResult = 1;
		}
		else if (left.position.x > right.position.x) {
			comparisonResult = -1;
		}

		return comparisonResult;
	}

	/*
	 *            MonoBehaviour
	 */
	
	private void Awake() {
		// contentRoot is inherited from Page and must exist as a direct child named ContentRoot;
		// the format stays None until the first Add call or FillFromDescriptor picks one.
		base.Awake();
		
		this.hasBreak = false;
		this.myTransform = transform;
		this.contentRoot = myTransform.FindChild("ContentRoot");
		this.formatType = FormatType.None;
	}
	
	private void Update() {
		base.Update();
	}

	/// <summary>
	/// Activates the layout root for the format, reads its margin and image markers and puts the
	/// cursor at the top-left corner of the text area.
	/// </summary>
	public void SetFormatType(FormatType fType, bool startsVisible = false) {
		// A page keeps one format: asking for a different one after it is set throws, e.g.
		// AddTitle on a page that already holds paragraphs.
		if (formatType != FormatType.None && formatType != fType) {
			throw new Exception("Format type already set. It can be set only once. Current type is " + formatType + ", desired type is " + fType + ".");
		}

		// Repeated calls with the same type return here, so the cursor set on the first call is
		// not reset by later Add calls.
		if (formatType == fType) {
			return;
		}

		formatType = fType;
		GameObject go = null;

		switch (fType) {
			case FormatType.Text:
				go = transform.FindChild("TextFormatRoot").gameObject;
				go.SetActive(true);
				this.topRightMargin = go.transform.FindChild("TopRightMargin");
				this.bottomLeftMargin = go.transform.FindChild("BottomLeftMargin");
				this.topRightImage = go.transform.FindChild("TopRightImage");
				this.bottomLeftImage = go.transform.FindChild("BottomLeftImage");
				// Cursor starts at the left margin's x and the top margin's y, so free space
				// equals total space until something is added.
				this.freeSpaceStart = new Vector3(bottomLeftMargin.localPosition.x, topRightMargin.localPosition.y, 0f);
				break;
			
			case FormatType.Title:
				go = transform.FindChild("TitleFormatRoot").gameObject;
				go.SetActive(true);
				this.topRightMargin = go.transform.FindChild("TopRightMargin");
				this.bottomLeftMargin = go.transform.FindChild("BottomLeftMargin");
				this.topRightImage = go.transform.FindChild("TopRightImage");
				this.bottomLeftImage = go.transform.FindChild("BottomLeftImage");
				this.freeSpaceStart = new Vector3(bottomLeftMargin.localPosition.x, topRightMargin.localPosition.y, 0f);
				break;
		}

		// For pages already seen, each intro animation in the format root is started and skipped
		// at once so the frame appears in its finished state.
		if (startsVisible) {
			ContentAnimation[] animations = go.GetComponentsInChildren<ContentAnimation>();

			foreach (ContentAnimation animation in animations) {
				animation.PlayAnimation("Intro", null, 0f, 1f);
				animation.SkipCurrentAnimation();
			}
		}
	}

	public FormatType GetFormatType() {
		return formatType;
	}

	/// <summary>
	/// Builds a snapshot of the page fields and one descriptor per content child, in contentRoot
	/// child order; each descriptor reads its own data from the child transform.
	/// </summary>
	public DynamicPageDescriptor GetDescriptor() {
		DynamicPageDescriptor pageDesc = new DynamicPageDescriptor(false);
		pageDesc.Tag = base.tag;
		pageDesc.PageNumber = base.PageNumber;
		pageDesc.AlreadySeen = base.AlreadySeen;
		pageDesc.FreeSpaceStart = freeSpaceStart;
		pageDesc.HasBreak = hasBreak;
		pageDesc.FormatType = formatType;
		pageDesc.NodeId = nodeId;
		pageDesc.Location = location;
		pageDesc.LocationMood = locationMood;

		foreach (Transform childTransform in contentRoot) {
			ContentDescriptor childDesc = null;
			
			// The child's tag selects the descriptor class; children with any other tag are left
			// out of the snapshot.
			switch (childTransform.tag) {
				case "Title":
				case "Paragraph":
				case "FillerParagraph":
					childDesc = new TextBoxDescriptor();
					break;
				case "FillerImage":
					childDesc = new FillerImageDescriptor();
					break;
				case "BranchButton":
					childDesc = new BranchButtonDescriptor();
					break;
				case "CombatButton":
					childDesc = new CombatButtonDescriptor();
					break;
				case "LootButton":
					childDesc = new LootButtonDescriptor();
					break;
				case "MinigameButton":
					childDesc = new MinigameButtonDescriptor();
					break;
				case "StoryEndButton":
					childDesc = new StoryEndButtonDescriptor();
					break;
				case "MapButton":
					childDesc = new MapButtonDescriptor();
					break;
				case "FullPageImage":
					childDesc = new FullPageImageDescriptor();
					break;
			}

			if (childDesc != null) {
				childDesc.Initialize(childTransform);
				pageDesc.PageContent.Add(childDesc);
			}
		}

		return pageDesc;
	}

	/// <summary>
	/// Rebuilds the page from a snapshot without running the fitting logic: each item goes back to
	/// its stored local position.
	/// </summary>
	public void FillFromDescriptor(DynamicPageDescriptor pageDesc) {
		// Only an empty page can be filled, so restored content cannot overlap content laid out
		// earlier.
		if (contentRoot.childCount > 0) {
			throw new Exception(string.Format("Can't fill page {0} from descriptor. Content root is not empty.", name));
		}

		// AlreadySeen doubles as startsVisible, so a page that was seen shows its frame without
		// replaying the intro.
		SetFormatType(pageDesc.FormatType, pageDesc.AlreadySeen);

		// Descriptors are dispatched by class; TextBox, FillerImage and FullPageImage are tested
		// before the button base class, and any other descriptor class is skipped.
		foreach (ContentDescriptor contentDesc in pageDesc.PageContent) {
			if (contentDesc is TextBoxDescriptor) {
				AddTextBox(contentDesc as TextBoxDescriptor);
			}
			else if (contentDesc is FillerImageDescriptor) {
				AddFillerImage(contentDesc as FillerImageDescriptor);
			}
			else if (contentDesc is FullPageImageDescriptor) {
				AddFullPageImage(contentDesc as FullPageImageDescriptor);
			}
			else if (contentDesc is ButtonDescriptor) {
				AddButton(contentDesc as ButtonDescriptor);
			}
		}

		// Restored after SetFormatType on purpose: SetFormatType resets freeSpaceStart to the
		// top-left corner, which would lose the saved cursor.
		AlreadySeen = pageDesc.AlreadySeen;
		this.freeSpaceStart = pageDesc.FreeSpaceStart;
		this.hasBreak = pageDesc.HasBreak;
	}

	/// <summary>
	/// True only while the free height is strictly greater than the requested minimum. Example:
	/// free height 0 with the default minimum of 0 returns false.
	/// </summary>
	public bool HasSpaceLeft(float minSpaceRequired = 0f) {
		if (hasBreak) {
			return false;
		}
		
		// With no format chosen yet the page is still empty, and there are no margins to measure.
		if (formatType == FormatType.None) {
			return true;
		}
		
		float availableSpace = GetFreeSpace().y;
		if (availableSpace > minSpaceRequired) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Fraction of the page height already used. Example: total height 100 and free height 25 give
	/// 1 - 0.25 = 0.75; a broken page counts as full regardless of its real free height.
	/// </summary>
	public float GetPageUsage() {
		float usage;
		
		if (hasBreak) {
			usage = 1f;
		}
		else {
			usage = 1f - (GetFreeSpace().y / GetTotalSpace().y);
		}
		
		return usage;
	}
	
	/// <summary>
	/// Places the whole title in one box or fails: the title is not split across pages.
	/// </summary>
	public void AddTitle(StorySchema.TitlePage title) {
		SetFormatType(FormatType.Title);
		
		if (!hasBreak) {
			UniTextBox newTextBox = Instantiate<UniTextBox>(BookResourceManager.GetTextBoxPrefab(TextBoxType.Title));
			
			// The box is started half the free height below the cursor, so the title sits in the
			// middle of the free area rather than at its top.
			Vector3 textBoxStartPosition = this.freeSpaceStart;
			textBoxStartPosition.y -= GetFreeSpace().y * 0.5f;

			newTextBox.anchor = UniTextBox.AnchorType.Left;
			
			Transform newTextBoxContainer = InitTextBox(newTextBox, "BookTitle", textBoxStartPosition, TextBoxType.Title.ToString());
			
			// The whole free height is offered; if not all characters were placed the box is
			// detached, destroyed and the call throws.
			int remainedTextStart = FillTextBox(newTextBox, title.Value, GetFreeSpace().y, null);
			newTextBox.name = GetTextBoxName(newTextBox);
			
			if (remainedTextStart == title.Value.Length) {
				freeSpaceStart.y -= newTextBox.GetHeight();
			}
			else {
				RemoveFromPageContent(newTextBoxContainer);
				Destroy(newTextBox.gameObject);

				throw new Exception(string.Format("Cannot add big title in page {0}", name));
			}
		}
		else {
			throw new Exception(string.Format("Cannot add title to broken page {0}", name));
		}
	}
	
	/// <summary>
	/// Fits as much of the buffer as possible into a new text box at the cursor and removes the
	/// placed characters from the buffer; returns the number of lines added, 0 when nothing fit or
	/// the page is broken.
	/// </summary>
	public int AddParagraph(StringBuilder paragraph, StorySchema.Outcome nodeOutcome, bool firstParagraph, bool paragraphContinuation) {
		int linesAdded = 0;
		int remainedTextStart = 0;
		
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			UniTextBox newTextBox = Instantiate<UniTextBox>(BookResourceManager.GetTextBoxPrefab(TextBoxType.Paragraph));

			// First paragraph wins over continuation; a paragraph that is neither gets the plain
			// style.
			string textBoxStyle = firstParagraph ? "BookFirstParagraph" : paragraphContinuation ? "BookParagraphContinuation" : "BookParagraph";
			Transform newTextBoxContainer = InitTextBox(newTextBox, textBoxStyle, this.freeSpaceStart, TextBoxType.Paragraph.ToString());
			
			// The returned value is the character offset of the first character not placed;
			// passing the node outcome lets FillTextBox keep room for its button.
			remainedTextStart = FillTextBox(newTextBox, paragraph.ToString(), GetFreeSpace().y, nodeOutcome);
			newTextBox.name = GetTextBoxName(newTextBox);
			
			// Zero means no line fit, so the empty box is detached and destroyed and the buffer
			// keeps all its text for the next page.
			if (remainedTextStart > 0) {
				freeSpaceStart.y -= newTextBox.GetHeight();
				linesAdded = newTextBox.GetLinesCount();
			}
			else {
				RemoveFromPageContent(newTextBoxContainer);
				Destroy(newTextBox.gameObject);
			}
		}
		else {
			// On a broken page remainedTextStart stays 0, so the buffer below is left unchanged.
			Log.LogWarning("Cannot add paragraph to breaked page {0}", name);
		}
		
		// remove text added to page from buffer
		paragraph.Remove(0, remainedTextStart);
		return linesAdded;
	}

	/// <summary>
	/// Adds a one-space paragraph in its own style, used as vertical padding that AddFillerImage
	/// can later replace with an image.
	/// </summary>
	public void AddFillerParagraph() {
		SetFormatType(FormatType.Text);

		string fillerString = " ";
		int remainedTextStart = 0;

		if (!hasBreak) {
			UniTextBox newTextBox = Instantiate<UniTextBox>(BookResourceManager.GetTextBoxPrefab(TextBoxType.FillerParagraph));

			string textBoxStyle = "BookFillerParagraph";
			Transform newTextBoxContainer = InitTextBox(newTextBox, textBoxStyle, this.freeSpaceStart, TextBoxType.FillerParagraph.ToString());

			remainedTextStart = FillTextBox(newTextBox, fillerString, GetFreeSpace().y, null);
			newTextBox.name = "BookFillerParagraph";

			// Any positive offset means the box was kept, so its height is taken from the free
			// space even if the space character itself was not placed.
			if (remainedTextStart > 0) {
				freeSpaceStart.y -= newTextBox.GetHeight();
				if (remainedTextStart != fillerString.Length) {
					Log.LogWarning("Could not add full filler string in page {0}", name);
				}
			}
			else {
				RemoveFromPageContent(newTextBoxContainer);
				Destroy(newTextBox.gameObject);
			}
		}
		else {
			Log.LogWarning("Cannot add filler text to breaked page {0}", name);
		}
	}

	/// <summary>
	/// Button adders share one layout: the button is centred across the free width, lowered by its
	/// height with the alignment factor, and the cursor is lowered by the height without it.
	/// Example: cursor (-300, 400), free width 600, margin height 60 and alignment factor 0.5 put
	/// the button at (0, 370) and the cursor at y 340.
	/// </summary>
	public void AddUndecidedBranch(StorySchema.OutcomeBranch branch) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newBranchButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.BranchButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(branch, true);

			InitUndecidedBranchButton(newBranchButton, buttonStartPosition, branch);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(branch, false);
			
			// The check runs after the button is already parented and the cursor moved, so on
			// overflow the button stays on the page when the exception is thrown.
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a branch button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a branch button!");
		}
	}

	/// <summary>
	/// Same layout as AddUndecidedBranch; branchData supplies the chosen action and success status
	/// shown on the button.
	/// </summary>
	public void AddDecidedBranch(StorySchema.OutcomeBranch branch, DecidedStoryBranch branchData) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newBranchButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.BranchButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(branch, true);

			InitDecidedBranchButton(newBranchButton, branchData, buttonStartPosition, branch);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(branch, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a branch button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a branch button!");
		}
	}

	/// <summary>
	/// Shows a combat that can still be started; the looting and won variants below differ only in
	/// the button state they initialise.
	/// </summary>
	public void AddActiveCombat(StorySchema.OutcomeCombat combat) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newCombatButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.CombatButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(combat, true);

			InitActiveCombatButton(newCombatButton, buttonStartPosition, combat);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(combat, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a combat button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a combat button!");
		}
	}

	public void AddLootingCombat(StorySchema.OutcomeCombat combat) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newCombatButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.CombatButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(combat, true);

			InitLootingCombatButton(newCombatButton, buttonStartPosition, combat);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(combat, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a combat button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a combat button!");
		}
	}

	public void AddWonCombat(StorySchema.OutcomeCombat combat) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newCombatButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.CombatButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(combat, true);

			InitDoneCombatButton(newCombatButton, buttonStartPosition, combat);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(combat, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a combat button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a combat button!");
		}
	}

	/// <summary>
	/// The minigame session type picks the prefab; unsupported types throw before anything is
	/// instantiated.
	/// </summary>
	public void AddPlayedMinigame(StorySchema.OutcomeMinigame minigame, bool isWon) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			ButtonTypeEnum type;
			
			switch (minigame.session.type) {
				case StorySchema.MinigameType.Lockpicking:
					type = ButtonTypeEnum.LockpickingButton;
					break;
				case StorySchema.MinigameType.ShiantiCube:
					type = ButtonTypeEnum.ShantiCubeButton;
					break;
				default:
					throw new Exception(string.Format("Unsupported minigame type: {0}", minigame.session.type.ToString()));
			}
			
			Transform newMinigameButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(type));
			
			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(minigame, true);

			InitPlayedMinigameButton(newMinigameButton, isWon, buttonStartPosition, minigame);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(minigame, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a minigame button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a minigame button!");
		}
	}

	/// <summary>
	/// Loot button in its unclaimed state; AddClaimedLoot below places the same prefab in the
	/// claimed state.
	/// </summary>
	public void AddUnclaimedLoot(StorySchema.OutcomeLoot loot) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newLootButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.LootButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(loot, true);

			InitUnclaimedLootButton(newLootButton, buttonStartPosition, loot);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(loot, false);

			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a loot button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a loot button!");
		}
	}

	public void AddClaimedLoot(StorySchema.OutcomeLoot loot) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newLootButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.LootButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(loot, true);

			InitClaimedLootButton(newLootButton, buttonStartPosition, loot);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(loot, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a loot button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a loot button!");
		}
	}

	/// <summary>
	/// Map button awaiting a decision; AddDecidedMap below places the same prefab in its decided
	/// state.
	/// </summary>
	public void AddUndecidedMap(StorySchema.OutcomeMap mapOutcome) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newMapButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.MapButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(mapOutcome, true);

			InitUndecidedMapButton(newMapButton, buttonStartPosition, mapOutcome);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(mapOutcome, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a map button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a map button!");
		}
	}

	public void AddDecidedMap(StorySchema.OutcomeMap mapOutcome) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newMapButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.MapButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(mapOutcome, true);

			InitDecidedMapButton(newMapButton, buttonStartPosition, mapOutcome);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(mapOutcome, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a map button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a map button!");
		}
	}

	/// <summary>
	/// Same prefab selection as AddPlayedMinigame, but the button is shown in its unplayed state.
	/// </summary>
	public void AddUnplayedMinigame(StorySchema.OutcomeMinigame minigame) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			ButtonTypeEnum type;
			
			switch (minigame.session.type) {
				case StorySchema.MinigameType.Lockpicking:
					type = ButtonTypeEnum.LockpickingButton;
					break;
				case StorySchema.MinigameType.ShiantiCube:
					type = ButtonTypeEnum.ShantiCubeButton;
					break;
				default:
					throw new Exception(string.Format("Unsupported minigame type: {0}", minigame.session.type.ToString()));
			}
			
			Transform newMinigameButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(type));
			
			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(minigame, true);
			
			InitUnplayedMinigameButton(newMinigameButton, buttonStartPosition, minigame);
			
			this.freeSpaceStart.y -= GetButtonHeightWithMargin(minigame, false);
			
			if (GetFreeSpace().y < 0f) {
				throw new Exception("Not enough space to add a minigame button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a minigame button!");
		}
	}

	/// <summary>
	/// Unlike the other button adders, overflow here is only logged, so the call returns normally
	/// with the cursor below the bottom margin.
	/// </summary>
	public void AddStoryEndButton(StorySchema.OutcomeEnd end) {
		SetFormatType(FormatType.Text);

		if (!hasBreak) {
			Transform newStoryEndButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(ButtonTypeEnum.StoryEndButton));

			Vector3 buttonStartPosition = this.freeSpaceStart;
			buttonStartPosition.x += GetFreeSpace().x * 0.5f;
			buttonStartPosition.y -= GetButtonHeightWithMargin(end, true);

			InitStoryEndButton(newStoryEndButton, buttonStartPosition, end);

			this.freeSpaceStart.y -= GetButtonHeightWithMargin(end, false);
			
			if (GetFreeSpace().y < 0f) {
				Log.LogError("Not enough space to add a story end button!");
			}
		}
		else {
			throw new Exception("Unexpected page break while adding a story end button!");
		}
	}

	/// <summary>
	/// Places a full-page image only on a page with nothing on it yet; returns false without
	/// logging when the page already has content.
	/// </summary>
	public bool AddFullPageImage(GameObject imagePrefab) {		
		SetFormatType(FormatType.Text);

		bool isAdded = false;
		
		if (!hasBreak) {
			// Free space equals total space only while the cursor is still at the top-left corner
			// set by SetFormatType.
			if (this.GetFreeSpace() == this.GetTotalSpace()) {
				Transform pageImage = Instantiate<Transform>(imagePrefab);
				
				InitFullPageImage(pageImage, imagePrefab.name);
				
				// Moving the cursor to the bottom margin leaves zero free height, so HasSpaceLeft
				// reports the page as full afterwards.
				this.freeSpaceStart.y = bottomLeftMargin.localPosition.y;
				
				// The prefab name is recorded as viewed in the current game.
				LWApplication.GetInstance().CurrentGame.SetFullPageImageViewed(imagePrefab.name);

				isAdded = true;
			}
		}
		else {
			Log.LogWarning("Cannot add image {0} to breaked page {1}", imagePrefab.name, name);
		}
		
		return isAdded;
	}
	
	/// <summary>
	/// Fills the page's remaining free height with a filler image taken from the current filler
	/// group and returns the filler type used, or None when nothing was placed.
	/// </summary>
	public FillerImageTypeEnum AddFillerImage(FillerImageTypeEnum fillerTypeMask) {
		if (fillerTypeMask == FillerImageTypeEnum.None) {
			return FillerImageTypeEnum.None;
		}
		
		// A filler is only placed on pages holding at least one paragraph or filler paragraph.
		List<Transform> filterableContent = GetContentsWithTag(TextBoxType.Paragraph.ToString(), TextBoxType.FillerParagraph.ToString());
		
		if (filterableContent.Count == 0) {
			return FillerImageTypeEnum.None;
		}
		
		// With a button on the page, the filler goes at the cursor below all content instead of
		// being inserted between paragraphs.
		bool hasButton = HasContentWithTag("BranchButton", "CombatButton", "LootButton", "MapButton", "MinigameButton", "StoryEndButton");
		
		/*
	     * 1. Calculate free space on page. Try to find a free space filler paragraph and remove it (get its height to used it as part of free space)
	     * 2. Find a different available filler type depending on the free space (there's only one at this point)
	     * 3. Add filler image to the designated spot
	     */
		
		Vector2 freeSpace = GetFreeSpace();
		// The free height before any filler-paragraph height is added; it is the distance content
		// is shifted down and the cursor lowered, so after the filler the free height is 0.
		float freeSpaceHeight = freeSpace.y;
		
		// Sorted top to bottom so list indices follow reading order.
		SortPageContent(filterableContent);
		
		int idx = GetFirstIndexWithTag(filterableContent, DynamicPage.TextBoxType.FillerParagraph.ToString());
		float fillerParagraphHeight = 0f;
		// A filler paragraph can be replaced by the image: its height counts as free space only
		// when it is not the last item, and the small and very small filler types become allowed.
		if (idx > -1 && !hasButton) {
			fillerParagraphHeight = filterableContent[idx].GetComponent<UniTextBox>().GetHeight();
			if (idx < filterableContent.Count - 1) {
				freeSpace.y += fillerParagraphHeight;
			}
			
			fillerTypeMask |= FillerImageTypeEnum.SmallFiller;
			fillerTypeMask |= FillerImageTypeEnum.VerySmallFiller;
		}
		
		// Nothing fits in the available height, so the page is left unchanged.
		FillerImageTypeEnum selectedFillerType = GetBestFitFillerType(freeSpace, fillerTypeMask);
		if (selectedFillerType == FillerImageTypeEnum.None) {
			return FillerImageTypeEnum.None;
		}
		
		if (!hasBreak) {
			FillerImageGroup currentFillerGroup = Book.Instance.CurrentFillerImageGroup;
			
			Vector3 fillerPosition;
			
			// A single paragraph or a page with buttons gets the filler right below its content.
			if (filterableContent.Count == 1 || hasButton) {
				fillerPosition = freeSpaceStart;
			}
			else {
				int nextContentIndex;
				// The filler paragraph is detached and destroyed and its slot becomes the filler
				// position; content after it is pushed down.
				if (idx > -1) {
					fillerPosition = filterableContent[idx].localPosition;
					nextContentIndex = idx + 1;
					
					RemoveFromPageContent(filterableContent[idx]);
					Destroy(filterableContent[idx].gameObject);
				}
				else {
					// Without a filler paragraph the image is inserted before the middle item.
					// Example: 4 items give index 2 and 3 items give ceil(1.5) = 2, so items from
					// that index move down by the free height and open a gap where they started.
					nextContentIndex = Mathf.CeilToInt(filterableContent.Count * 0.5f);
					fillerPosition = filterableContent[nextContentIndex].localPosition;
				}
				for (int i = nextContentIndex; i < filterableContent.Count; i++) {
					Vector3 contentPosition = filterableContent[i].position;
					contentPosition.y -= freeSpaceHeight;
					filterableContent[i].position = contentPosition;
				}
			}
			
			// Centres the filler horizontally in the free width and vertically in the free height
			// below the chosen position.
			fillerPosition.x += freeSpace.x * 0.5f;
			fillerPosition.y -= freeSpace.y * 0.5f;
			
			Transform fillerTransform = Instantiate<Transform>(BookResourceManager.GetFillerPrefab());
			UIAtlas fillerAtlas;
			string fillerSprite;
			currentFillerGroup.GetNextSprite(selectedFillerType, this.location, out fillerAtlas, out fillerSprite);
			
			InitFillerImage(fillerTransform, fillerPosition, fillerAtlas, fillerSprite);
			this.freeSpaceStart.y -= freeSpaceHeight;
		}
		else {
			throw new Exception("Unexpected page break while adding a filler button!");
		}
		
        return selectedFillerType;
	}

	/// <summary>
	/// Closes the page, first filling its remaining space with a filler image; a second call does
	/// nothing and returns None.
	/// </summary>
	public FillerImageTypeEnum AddBreak(FillerImageTypeEnum fillerTypeMask = FillerImageTypeEnum.BigFiller | FillerImageTypeEnum.SmallFiller | FillerImageTypeEnum.VerySmallFiller) {
		FillerImageTypeEnum selectedFillerType = FillerImageTypeEnum.None;

		if (!hasBreak) {
			// Add filler Image in as much as we can
			selectedFillerType = AddFillerImage(fillerTypeMask);

			hasBreak = true;
		}

		return selectedFillerType;
	}

	/// <summary>
	/// Linear search returning the first index whose tag matches, or -1 when none does.
	/// </summary>
	private int GetFirstIndexWithTag(List<Transform> contentList, string tag) {
		int idx = 0;
		foreach (Transform tr in contentList) {
			if (tr.tag == tag) {
				return idx;
			}

			idx++;
		}

		return -1;
	}

	/// <summary>
	/// Returns the first enum value in the mask whose height with margin fits the free height, or
	/// None when none fits.
	/// </summary>
	private FillerImageTypeEnum GetBestFitFillerType(Vector2 freeSpace, FillerImageTypeEnum fillerTypeMask) {
		FillerImageTypeEnum selectedFillerType = FillerImageTypeEnum.None;

		// Enum.GetValues returns the values in ascending numeric order, so which allowed filler
		// size is tried first depends on the numeric values of FillerImageTypeEnum.
		Array typeArray = Enum.GetValues(typeof(FillerImageTypeEnum));
		foreach (FillerImageTypeEnum filterCandidate in typeArray) {
			if ((fillerTypeMask & filterCandidate) != 0) {
				if (freeSpace.y >= GetFillerHeightWithMargin(filterCandidate)) {
					selectedFillerType = filterCandidate;
					break;
				}
			}
		}

		return selectedFillerType;
	}

	/// <summary>
	/// Vector from the bottom-left to the top-right margin; the z component is dropped by the
	/// Vector2 conversion.
	/// </summary>
	private Vector2 GetTotalSpace() {
		return topRightMargin.localPosition - bottomLeftMargin.localPosition;
	}

	/// <summary>
	/// Height of the image area is used by GetFullPageLocalScale.
	/// </summary>
	private Vector2 GetTotalImageSpace() {
		return topRightImage.localPosition - bottomLeftImage.localPosition;
	}

	/// <summary>
	/// Width runs from the cursor to the right margin and height from the cursor down to the bottom
	/// margin. Example: cursor (-300, 400), right margin x 300 and bottom margin y -500 give (600,
	/// 900); a negative height means content overran the bottom.
	/// </summary>
	private Vector2 GetFreeSpace() {
		Vector2 freeSpace = new Vector2(topRightMargin.localPosition.x - freeSpaceStart.x, freeSpaceStart.y - bottomLeftMargin.localPosition.y);
		return freeSpace;
	}

	/// <summary>
	/// Parenting comes first so the position is read as local to the content root.
	/// </summary>
	private void AddToPageContent(Transform child, Vector3 localPosition) {
		child.parent = contentRoot;
		child.localPosition = localPosition;
	}
	
	/// <summary>
	/// Detaching removes the child from contentRoot at once, while Destroy only takes effect later
	/// in the frame; without this, child counts and tag scans would still see the discarded item.
	/// </summary>
	private void RemoveFromPageContent(Transform child) {
		child.parent = null;
	}

	/// <summary>
	/// Restores a text box exactly as saved: stored text, style, anchor and position, with no
	/// fitting or truncation.
	/// </summary>
	private void AddTextBox(TextBoxDescriptor textBoxDesc) {
		UniTextBox newTextBox = Instantiate<UniTextBox>(BookResourceManager.GetTextBoxPrefab(textBoxDesc.BoxType));
		newTextBox.anchor = textBoxDesc.AnchorType;

		InitTextBox(newTextBox, textBoxDesc.Style, textBoxDesc.LocalPosition, textBoxDesc.BoxType.ToString());

		newTextBox.text = textBoxDesc.Text;
		
		newTextBox.deferRender = true;
		newTextBox.FormatText(null, false);

		// Visible boxes play their intro and skip to its end so they appear already shown.
		if (!textBoxDesc.IsHidden) {
			ContentAnimation contentAnimation = newTextBox.GetComponentInChildren<ContentAnimation>();
			bool isPlaying = contentAnimation.PlayAnimation("Intro", null, 0f, 1f);
			if (isPlaying) {
				contentAnimation.SkipCurrentAnimation();
			}
		}
	}

	/// <summary>
	/// Restores a filler image from a descriptor; a sprite missing from the current group is
	/// replaced by the group's first sprite, and the descriptor is updated with that name.
	/// </summary>
	private void AddFillerImage(FillerImageDescriptor fillerDesc) {
		Transform newFillerImage = Instantiate<Transform>(BookResourceManager.GetFillerPrefab());
		FillerImageGroup currentFillerGroup = Book.Instance.CurrentFillerImageGroup;

		if (!currentFillerGroup.HasSprite(fillerDesc.SpriteName)) {
			Log.LogWarning("Filler image \"{0}\" defined in descriptor not found in current group", fillerDesc.SpriteName);
			fillerDesc.SpriteName = currentFillerGroup.GetFirstSprite();
		}

		InitFillerImage(newFillerImage, fillerDesc.LocalPosition, currentFillerGroup.GetAtlasOfSprite(fillerDesc.SpriteName), fillerDesc.SpriteName);

		if (!fillerDesc.IsHidden) {
			ContentAnimation filterContentAnimation = newFillerImage.GetComponent<ContentAnimation>();
			bool isPlaying = filterContentAnimation.PlayAnimation("Intro", null, 0f, 1f);
			if (isPlaying) {
				filterContentAnimation.SkipCurrentAnimation();
			}
		}
	}

	/// <summary>
	/// Restores a full-page image by prefab name; InitFullPageImage hides the page mesh and text
	/// frame as on the first placement.
	/// </summary>
	private void AddFullPageImage(FullPageImageDescriptor fullPageImgDesc) {
		GameObject prefab = BookResourceManager.GetFullPageImagePrefab(fullPageImgDesc.PrefabName);
		Transform fullPageImgTransform = Instantiate<Transform>(prefab);
		InitFullPageImage(fullPageImgTransform, prefab.name);
		
		if (!fullPageImgDesc.IsHidden) {
			ContentAnimation filterContentAnimation = fullPageImgTransform.GetComponent<ContentAnimation>();
			bool isPlaying = filterContentAnimation.PlayAnimation("Intro", null, 0f, 1f);
			if (isPlaying) {
				filterContentAnimation.SkipCurrentAnimation();
			}
		}
	}

	/// <summary>
	/// Recreates a button from its descriptor: the outcome is looked up in the current story's node
	/// map by source node, and the descriptor flags pick which Init method sets the button state.
	/// </summary>
	private void AddButton(ButtonDescriptor buttonDesc) {
		LWApplication app = LWApplication.GetInstance();

		switch (buttonDesc.Type) {
			case ButtonTypeEnum.BranchButton:
				BranchButtonDescriptor branchButtonDesc = buttonDesc as BranchButtonDescriptor;
				Transform newBranchButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));
				BranchButtonController branchController = newBranchButton.GetComponentInChildren<BranchButtonController>();
				
				StorySchema.OutcomeBranch buttonBranch = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeBranch;
				if (!branchButtonDesc.IsDecided) {
					InitUndecidedBranchButton(newBranchButton, buttonDesc.LocalPosition, buttonBranch);
				}
				else {
					// Decided branch data is read from the current game by story id and the id of
					// the node owning the branch.
					string buttonId = app.GetOwnerNode(buttonBranch);
					DecidedStoryBranch branchData = app.CurrentGame.GetBranchChoiceData(app.CurrentStory.storyId, buttonId);
					InitDecidedBranchButton(newBranchButton, branchData, buttonDesc.LocalPosition, buttonBranch);
				}

				if (!buttonDesc.IsHidden) {
					branchController.AppearImmediately();
				}
				break;

			case ButtonTypeEnum.CombatButton:
				CombatButtonDescriptor combatButtonDesc = buttonDesc as CombatButtonDescriptor;
				Transform newCombatButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));
				CombatButtonController combatController = newCombatButton.GetComponentInChildren<CombatButtonController>();
				
				StorySchema.OutcomeCombat buttonCombat = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeCombat;
				if (!combatButtonDesc.IsDone) {
					if (!combatButtonDesc.IsLooting) {
						InitActiveCombatButton(newCombatButton, buttonDesc.LocalPosition, buttonCombat);
					}
					else {
						InitLootingCombatButton(newCombatButton, buttonDesc.LocalPosition, buttonCombat);
					}
				}
				else {
					InitDoneCombatButton(newCombatButton, buttonDesc.LocalPosition, buttonCombat);
				}

				if (!buttonDesc.IsHidden) {
					combatController.AppearImmediately();
				}
				break;

			case ButtonTypeEnum.LootButton:
				LootButtonDescriptor lootButtonDesc = buttonDesc as LootButtonDescriptor;
				Transform newLootButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));
				LootButtonController lootController = newLootButton.GetComponentInChildren<LootButtonController>();
				
				StorySchema.OutcomeLoot buttonLoot = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeLoot;
				if (!lootButtonDesc.IsClaimed) {
					InitUnclaimedLootButton(newLootButton, buttonDesc.LocalPosition, buttonLoot);
				}
				else {
					InitClaimedLootButton(newLootButton, buttonDesc.LocalPosition, buttonLoot);
				}

				if (!buttonDesc.IsHidden) {
					lootController.AppearImmediately();
				}
				break;

			case ButtonTypeEnum.LockpickingButton:
			case ButtonTypeEnum.ShantiCubeButton:
				MinigameButtonDescriptor minigameButtonDesc = buttonDesc as MinigameButtonDescriptor;
				Transform newMinigameButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));
				MinigameButtonController minigameController = newMinigameButton.GetComponentInChildren<MinigameButtonController>();
				
				StorySchema.OutcomeMinigame buttonMinigame = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeMinigame;
				if (!minigameButtonDesc.IsPlayed) {
					InitUnplayedMinigameButton(newMinigameButton, buttonDesc.LocalPosition, buttonMinigame);
				}
				else {
					InitPlayedMinigameButton(newMinigameButton, minigameButtonDesc.IsWon, buttonDesc.LocalPosition, buttonMinigame);
				}

				if (!buttonDesc.IsHidden) {
					minigameController.AppearImmediately();
				}
				break;

			case ButtonTypeEnum.StoryEndButton:
				Transform newStoryEndButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));	
				StoryEndButtonController storyEndController = newStoryEndButton.GetComponentInChildren<StoryEndButtonController>();
				
				StorySchema.OutcomeEnd buttonEnd = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeEnd;
				InitStoryEndButton(newStoryEndButton, buttonDesc.LocalPosition, buttonEnd);

				if (!buttonDesc.IsHidden) {
					storyEndController.AppearImmediately();
				}
				break;

			case ButtonTypeEnum.MapButton:
				MapButtonDescriptor mapButtonDesc = buttonDesc as MapButtonDescriptor;
				Transform newMapButton = Instantiate<Transform>(BookResourceManager.GetButtonPrefab(buttonDesc.Type));
				MapButtonController mapController = newMapButton.GetComponentInChildren<MapButtonController>();
				
				StorySchema.OutcomeMap buttonMap = app.CurrentStory.nodeMap[buttonDesc.SourceNode].Item as StorySchema.OutcomeMap;

				// The looting state is checked before the decided flag, so a looting map button
				// ignores IsDecided.
				if (mapButtonDesc.IsLooting) {
					InitLootMapButton(newMapButton, buttonDesc.LocalPosition, buttonMap);
				}
				else if (!mapButtonDesc.IsDecided) {
					InitUndecidedMapButton(newMapButton, buttonDesc.LocalPosition, buttonMap);
				}
				else {
					InitDecidedMapButton(newMapButton, buttonDesc.LocalPosition, buttonMap);
				}

				if (!mapButtonDesc.IsHidden) {
					mapController.AppearImmediately();
				}
				break;
		}
	}

	/// <summary>
	/// Builds a readable object name from the style name and the first ten characters of text with
	/// spaces as underscores. Example: style BookParagraph and text "Once upon a time" give
	/// "BookParagraph-Once_upon_".
	/// </summary>
	private string GetTextBoxName(UniTextBox textBox) {
		// get style name
		string textBoxStyleName = textBox.style != null ? textBox.style.name : "NoStyle";
		
		// get the beginning of the text in the text box
		string textBoxText = null;
		if (!string.IsNullOrEmpty(textBox.text)) {
			textBoxText = textBox.text.Substring(0, Mathf.Min(10, textBox.text.Length)).Replace(" ", "_");
		}
		else {
			textBoxText = "NoText";
		}

		return string.Format("{0}-{1}", textBoxStyleName, textBoxText);
	}

	/// <summary>
	/// Parents the box at the given position, resets its rotation and scale, tags it and sets its
	/// width to the current free width; returns the transform so callers can detach it on failure.
	/// </summary>
	private Transform InitTextBox(UniTextBox textBox, string style, Vector3 localPosition, string tag) {
		Transform uniTransform = textBox.transform;
		AddToPageContent(uniTransform, localPosition);
		uniTransform.localRotation = Quaternion.identity;
		uniTransform.localScale = Vector3.one;
		// The tag is what GetDescriptor and AddFillerImage later use to recognise text boxes.
		uniTransform.tag = tag;

		textBox.LoadStyle(style);
		// Width is taken from the cursor to the right margin, so it must be set after the box is
		// placed.
		textBox.width = GetFreeSpace().x;

		return uniTransform;
	}
	
	/// <summary>
	/// Places the image at the content root origin and hides the page mesh and text frame, so the
	/// image replaces the page's normal look.
	/// </summary>
	private void InitFullPageImage(Transform fullPageImage, string prefabName) {
		fullPageImage.tag = "FullPageImage";
		fullPageImage.name = prefabName;
		AddToPageContent(fullPageImage, Vector3.zero);
		
		myTransform.FindChild("PageMesh").gameObject.SetActive(false);
		myTransform.FindChild("TextFormatRoot").gameObject.SetActive(false);
		Transform shadow = myTransform.FindChild("ShadowRoot").transform;
		// The shadow is pushed 6 units along negative local z from wherever it currently is, so
		// each call moves it further.
		shadow.localPosition = shadow.localPosition - new Vector3(0f, 0f, 6f);
	}

	/// <summary>
	/// Interactive button states clone the material of the background for the state shown before
	/// showing it; the decided, done, claimed and played states below do not.
	/// </summary>
	private void InitUndecidedBranchButton(Transform button, Vector3 localPosition, StorySchema.OutcomeBranch branch) {
		AddToPageContent(button, localPosition);
		
		BranchButtonController branchController = button.gameObject.GetComponentInChildren<BranchButtonController>();
		branchController.branchToShow = branch;
		
		UIFreeSprite freeSprite = branchController.transform.FindChild("Undecided/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();
		
		branchController.ShowUndecided();
	}

	private void InitDecidedBranchButton(Transform button, DecidedStoryBranch branchData, Vector3 localPosition, StorySchema.OutcomeBranch branch) {		
		AddToPageContent(button, localPosition);
		
		BranchButtonController branchController = button.gameObject.GetComponentInChildren<BranchButtonController>();
		branchController.branchToShow = branch;

		branchController.ShowDecided(branchData.action, branchData.successStatus, false);
	}

	private void InitDoneCombatButton(Transform button, Vector3 localPosition, StorySchema.OutcomeCombat combat) {
		AddToPageContent(button, localPosition);
		
		CombatButtonController combatController = button.gameObject.GetComponentInChildren<CombatButtonController>();
		combatController.combatToStart = combat;

		combatController.ShowDone();
	}
	
	private void InitLootingCombatButton(Transform button, Vector3 localPosition, StorySchema.OutcomeCombat combat) {
		AddToPageContent(button, localPosition);
		
		CombatButtonController combatController = button.gameObject.GetComponentInChildren<CombatButtonController>();
		combatController.combatToStart = combat;
		
		UIFreeSprite freeSprite = combatController.transform.FindChild("Loot/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		combatController.ShowLoot();
	}
	
	private void InitActiveCombatButton(Transform button, Vector3 localPosition, StorySchema.OutcomeCombat combat) {
		AddToPageContent(button, localPosition);
		
		CombatButtonController combatController = button.gameObject.GetComponentInChildren<CombatButtonController>();
		combatController.combatToStart = combat;
		
		UIFreeSprite freeSprite = combatController.transform.FindChild("Active/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		combatController.ShowActive();
	}

	private void InitClaimedLootButton(Transform button, Vector3 localPosition, StorySchema.OutcomeLoot loot) {
		AddToPageContent(button, localPosition);
		
		LootButtonController lootController = button.gameObject.GetComponentInChildren<LootButtonController>();
		lootController.lootOutcome = loot;

		lootController.ShowClaimed();
	}

	private void InitUnclaimedLootButton(Transform button, Vector3 localPosition, StorySchema.OutcomeLoot loot) {
		AddToPageContent(button, localPosition);
		
		LootButtonController lootController = button.gameObject.GetComponentInChildren<LootButtonController>();
		lootController.lootOutcome = loot;

		UIFreeSprite freeSprite = lootController.transform.FindChild("Unclaimed/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		lootController.ShowUnclaimed();
	}
	
	private void InitDecidedMapButton(Transform button, Vector3 localPosition, StorySchema.OutcomeMap mapOutcome) {
		AddToPageContent(button, localPosition);
		
		MapButtonController mapController = button.gameObject.GetComponentInChildren<MapButtonController>();
		mapController.mapOutcome = mapOutcome;

		mapController.ShowDecided();
	}

	private void InitUndecidedMapButton(Transform button, Vector3 localPosition, StorySchema.OutcomeMap mapOutcome) {
		AddToPageContent(button, localPosition);

		MapButtonController mapController = button.gameObject.GetComponentInChildren<MapButtonController>();
		mapController.mapOutcome = mapOutcome;

		UIFreeSprite freeSprite = mapController.transform.FindChild("Undecided/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		mapController.ShowUndecided();
	}
	
	/// <summary>
	/// Clones the background under the Undecided node, then shows the button in its loot state.
	/// </summary>
	private void InitLootMapButton(Transform button, Vector3 localPosition, StorySchema.OutcomeMap mapOutcome) {
		AddToPageContent(button, localPosition);
		
		MapButtonController mapController = button.gameObject.GetComponentInChildren<MapButtonController>();
		mapController.mapOutcome = mapOutcome;
				
		UIFreeSprite freeSprite = mapController.transform.FindChild("Undecided/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		mapController.ShowLoot();
	}

	private void InitPlayedMinigameButton(Transform button, bool isWon, Vector3 localPosition, StorySchema.OutcomeMinigame minigame) {
		AddToPageContent(button, localPosition);
		
		MinigameButtonController minigameController = button.gameObject.GetComponentInChildren<MinigameButtonController>();
		minigameController.minigameOutcome = minigame;

		minigameController.ShowPlayed(isWon);
	}

	private void InitUnplayedMinigameButton(Transform button, Vector3 localPosition, StorySchema.OutcomeMinigame minigame) {
		AddToPageContent(button, localPosition);
		
		MinigameButtonController minigameController = button.gameObject.GetComponentInChildren<MinigameButtonController>();
		minigameController.minigameOutcome = minigame;

		UIFreeSprite freeSprite = minigameController.transform.FindChild("Unplayed/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		minigameController.ShowUnplayed();
	}

	private void InitStoryEndButton(Transform button, Vector3 localPosition, StorySchema.OutcomeEnd end) {
		AddToPageContent(button, localPosition);
		
		StoryEndButtonController storyEndController = button.gameObject.GetComponentInChildren<StoryEndButtonController>();
		storyEndController.endOutcome = end;
		
		UIFreeSprite freeSprite = storyEndController.transform.FindChild("Content/ButtonBackground").GetComponent<UIFreeSprite>();
		freeSprite.CloneMaterial();

		storyEndController.Show();
	}

	/// <summary>
	/// Parents the filler, assigns the atlas and sprite, then sizes it pixel-perfect from the
	/// sprite.
	/// </summary>
	private void InitFillerImage(Transform fillerImage, Vector3 fillerPosition, UIAtlas atlas, string spriteName) {
		AddToPageContent(fillerImage, fillerPosition);
		
		UIFreeSprite freeSprite = fillerImage.GetComponent<UIFreeSprite>();
		freeSprite.atlas = atlas;
		freeSprite.spriteName = spriteName;
		freeSprite.CloneMaterial();
		freeSprite.MakePixelPerfect();
	}

	/// <summary>
	/// Decides how many formatted lines of text stay on this page and returns the character offset
	/// where the unplaced text begins; returns text.Length when all of it fits and 0 when none
	/// does.
	/// </summary>
	private int FillTextBox(UniTextBox textBox, string text, float maxHeight, StorySchema.Outcome nodeOutcome) {
		// No row fits in maxHeight, so the box is left without text and callers discard it.
		int lineCount = textBox.GetMaxRows(maxHeight);
		if (lineCount <= 0) {
			return 0;
		}

		textBox.text = text;
		textBox.deferRender = true;
		textBox.FormatText(null, false);
		// The code treats entry k as the character offset where line k starts.
		List<int> stringOffsets = new List<int>(textBox.StringOffsets());

		int remainingText;
		int usedLineCount = Mathf.Min(lineCount, stringOffsets.Count);

		// When the text does not all fit, short paragraphs are kept whole and single lines are not
		// left alone at either end. Example: 5 lines with 4 fitting places 3 and carries 2; 5
		// lines with 1 fitting places none; 3 lines with 2 fitting places none.
		if (stringOffsets.Count > 1 && usedLineCount < stringOffsets.Count) {
			if (stringOffsets.Count <= 3) {
				usedLineCount = 0;
			}
			else if (usedLineCount == 1 || usedLineCount == stringOffsets.Count - 1) {
				usedLineCount--;
			}
		}

		// For outcomes shown as buttons, lines are held back so the end of the paragraph lands on
		// the same page as its button.
		if (nodeOutcome != null && nodeOutcome.IsButtonOutcome()) {
			if (usedLineCount == stringOffsets.Count) {
				// All lines fit: if the height left cannot hold the button plus RowsAfterButton
				// rows, RowsBeforeButton lines are moved off the page. Example: 6 lines with
				// RowsBeforeButton 2 and too little room keeps 4.
				float heightLeftBeforeAdd = maxHeight - textBox.GetHeightWithRows(usedLineCount);
				float requiredHeight = GetButtonHeightWithMargin(nodeOutcome, false) + textBox.GetHeightWithRows(RowsAfterButton);
				if (heightLeftBeforeAdd < requiredHeight) {
					usedLineCount -= RowsBeforeButton;
					if (usedLineCount < 0) {
						usedLineCount = 0;
					}
				}
			}
			else {
				// Partial fit: when fewer than RowsBeforeButton lines would be carried over, more
				// are held back. Example: 10 lines with 8 fitting gives linesLeft 3; with
				// RowsBeforeButton 4, 7 lines are kept.
				int linesLeft = stringOffsets.Count + 1 - usedLineCount;
				if (linesLeft < RowsBeforeButton) {
					usedLineCount -= RowsBeforeButton - linesLeft;
					if (usedLineCount < 0) {
						usedLineCount = 0;
					}
				}
			}
		}

		textBox.TruncateToLines(usedLineCount);

		// Appending the text length as a sentinel lets index usedLineCount be used directly,
		// including the case where every line is placed.
		stringOffsets.Add(text.Length);
		remainingText = stringOffsets[usedLineCount];

		return remainingText;
	}

	/// <summary>
	/// Uniform scale that makes the y scale equal the image area height and keeps the x to y ratio.
	/// Example: scale (2, 4, 1) and image height 8 give factor 2 and (4, 8, 1).
	/// </summary>
	private Vector3 GetFullPageLocalScale(Transform page) {
		float newPageScale = GetTotalImageSpace().y / page.localScale.y;
		Vector3 fullPageImageScale = page.localScale;
		fullPageImageScale.Scale(new Vector3(newPageScale, newPageScale, 1f));
		
		return fullPageImageScale;
	}

	private void SortPageContent(List<Transform> contentList) {
		contentList.Sort(PageContentComparer);
	}

	/// <summary>
	/// Only direct children of the content root are checked.
	/// </summary>
	private bool HasContentWithTag(params string[] tags) {
		foreach (Transform contentTr in contentRoot) {
			if (Array.IndexOf(tags, contentTr.tag) != -1) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Runs when the page's intro animation ends: applies the pending location once, updates the
	/// quest objective, shows tutorial popups, re-enables consumables and may raise the next
	/// autosave.
	/// </summary>
	protected override void OnPageIntroAnimationEnded() {
		// Pages tagged as the transition back to the menu skip all of this.
		if (this.tag == "BackToMenuTransitionPage") {
			return;
		}
		
		LWApplication app = LWApplication.GetInstance();
		
		// The location is cleared after use so it is applied once per page.
		if (!string.IsNullOrEmpty(this.location)) {
			MapScrollPage.SetLocationVisited(location, true);
			AudioManager.instance.SetStoryMusicTense(this.locationMood == StorySchema.Mood.Tense);
			this.location = null;
		}
		
		string storyName = string.Empty;
		// The objective id is the node id, prefixed with the map name and a slash except for one
		// map name that uses the bare node id.
		if (app.CurrentStory.mapName != "Rockstarn") {
			storyName = app.CurrentStory.mapName + "/";
		}
		app.CurrentSave.UpdateQuestObjective(storyName + this.nodeId);

		BookstandFsm.Instance.ShowTutorialPopup(new string[] { "BookTurnPage", "BookTomeInterface" });

		app.CurrentSave.ConsumablesInhibited = false;

		// An undecided, non-looting map button raises the next autosave to at least Checkpoint; it
		// never lowers a higher level, and the loop stops after the first raise.
		List<Transform> mapTransforms = GetContentsWithTag("MapButton");
		foreach (Transform mapTr in mapTransforms) {
			MapButtonController mapController = mapTr.GetComponent<MapButtonController>();
			if (!mapController.IsDecided && !mapController.IsLooting) {
				Book book = Book.Instance;
				if (book.NextAutoSaveType < Book.SaveGameType.Checkpoint) {
					book.NextAutoSaveType = Book.SaveGameType.Checkpoint;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Clearing the location stops OnPageIntroAnimationEnded from marking it visited or changing
	/// the music for content already seen.
	/// </summary>
	public override void SetContentSeen() {
		base.SetContentSeen();

		if (!string.IsNullOrEmpty(this.location)) {
			this.location = null;
		}
	}

	public void SetReadingState(StoryReadingState state) {
		nodeId = state.CurrentNodeId;
		
		// Location and mood are only overwritten when the state has a location; otherwise the page
		// keeps any it already holds.
		if (state.CurrentLocation != null) {
			this.location = state.CurrentLocation;
			this.locationMood = state.CurrentMood;
		}
	}

	private static T Instantiate<T>(GameObject prefab)
		where T : Component {
		// Instantiates the prefab and returns its component of type T from the root object, or
		// null when the root has no such component.
		return (Instantiate(prefab) as GameObject).GetComponent<T>();
	}
}
