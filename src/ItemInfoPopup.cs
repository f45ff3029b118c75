/*
 * Runs an item-information popup as a state machine. Awake caches and hides most child objects,
 * builds one instance of each page state and starts in Init; Initialize supplies the item and the
 * InfoType from which Intro picks the first page. Every move from Intro or a page goes through
 * TransitionBetweenMainStates, which diffs the two pages' visible-object lists so
 * ContentTransition animates out objects that leave and animates in those that arrive. Page states
 * answer forwarded clicks by calling the OnHandleItem, OnDiscardItem or OnDiscardAllConfirmed
 * hooks; Exit closes, runs callbacks and destroys the popup. Static helpers turn item tags and
 * stats into localized text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup component whose current state is one of the nested ItemInfoPopupState subclasses; the
/// fields below are shared by all of those states through their owner reference.
/// </summary>
public class ItemInfoPopup : LWActorFSMGeneric<ItemInfoPopup.ItemInfoPopupState>
{
   /// <summary>
   /// Called with the item and a count when a discard is confirmed; DiscardSingle passes 1 and
   /// DiscardMultiple passes the count chosen with the arrows.
   /// </summary>
   public ItemInfoPopup.DiscardItemDelegate OnDiscardItem;
   /// <summary>
   /// Called with the item and a count when the player takes or uses it; pages read the returned
   /// HandleResult to choose the next page. It is invoked without a null check, so it has to be set
   /// before a Use or Confirm button can be pressed.
   /// </summary>
   public ItemInfoPopup.HandleItemDelegate OnHandleItem;
   /// <summary>
   /// Invoked by ConfirmDiscardAll when its confirm button is pressed, with no null check.
   /// </summary>
   public Action OnDiscardAllConfirmed;
   /// <summary>
   /// Optional callback fired by Exit once the closing animation has finished, before OnExitAction.
   /// </summary>
   public Action OnItemInfoClosed;
   /// <summary>
   /// Read by ItemInfoInventory.GetVisibleObjects when the inventory page is built; Awake sets both
   /// to true, so a caller hiding a button has to set the flag after Awake and before that page is
   /// shown.
   /// </summary>
   public bool ShowDiscardButton;
   public bool ShowHandleButton;
   /// <summary>
   /// One-shot action run by Exit after OnItemInfoClosed and then cleared; InventoryFull sets it so
   /// the inventory scroll opens only once the popup has closed.
   /// </summary>
   private Action OnExitAction;
   private LWItem lwItem;
   /// <summary>
   /// Gate for Init: the machine stays in Init until Initialize sets this to true.
   /// </summary>
   private bool hasBeenInitialized;
   /// <summary>
   /// One instance of each state, built once in Awake and reused every time that page is shown, so
   /// per-visit values inside those states are reset in InitializeBeforeIntro rather than by
   /// construction.
   /// </summary>
   private ItemInfoPopup.ItemInfoPopupState INIT;
   private ItemInfoPopup.ItemInfoPopupState INTRO;
   private ItemInfoPopup.ItemInfoPopupState CONTENT_TRANSITION;
   private ItemInfoPopup.ItemInfoPopupState EXIT;
   private ItemInfoPopup.ItemInfoPopupState ITEMINFO_LOOT_STATS;
   private ItemInfoPopup.ItemInfoPopupState ITEMINFO_INVENTORY_STATS;
   private ItemInfoPopup.ItemInfoPopupState DISCARD;
   private ItemInfoPopup.ItemInfoPopupState CONFIRM_DISCARD_ALL;
   private ItemInfoPopup.ItemInfoPopupState DISCARD_MULTIPLE;
   private ItemInfoPopup.ItemInfoPopupState CANNOT_DISCARD_EQUIPPED;
   private ItemInfoPopup.ItemInfoPopupState TAKE_MULTIPLE;
   private ItemInfoPopup.ItemInfoPopupState INVENTORY_FULL;
   private ItemInfoPopup.ItemInfoPopupState CANNOT_USE_BELT_ACTION;
   private ItemInfoPopup.ItemInfoPopupState STATS_CHANGE_FEEDBACK;
   /// <summary>
   /// Chosen by the caller in Initialize; Intro reads it once to pick the first page.
   /// </summary>
   private ItemInfoPopup.InfoType infoType;
   /// <summary>
   /// Page the back button returns to. ItemInfo pages store themselves here when they are left,
   /// TakeMultiple and Init clear it, and MainState.OnBackButtonClicked consumes it once.
   /// </summary>
   private ItemInfoPopup.ItemInfoPopupState previousPopupPage;
   /// <summary>
   /// Hand-off lists: TransitionBetweenMainStates fills exitObjects and introObjects, and
   /// ContentTransition consumes them, moving exitObjects into objectsToDisable until their Exit
   /// animation ends. Awake nulls the first two, so values set in the inspector are dropped.
   /// </summary>
   public List<GameObject> exitObjects;
   public List<GameObject> introObjects;
   public List<GameObject> objectsToDisable;
   public GameObject steamOnlyObject;
   /// <summary>
   /// Cached popup parts; Awake finds each by path under Root and deactivates most of them, and
   /// each page lists which of them it shows.
   /// </summary>
   private GameObject objPopupBackgroundRoot;
   private GameObject objBackButton;
   private GameObject objUseButton;
   private GameObject objDiscardButton;
   private GameObject objInventoryButton;
   private GameObject objConfirmButton;
   private GameObject objMultipleSelector;
   private GameObject objSellValue;
   private GameObject objBarsRoot;
   private GameObject objTitleItemName;
   private GameObject objTitleWarning;
   private GameObject objItemDetails;
   private GameObject objConfirmDiscardSingleText;
   private GameObject objConfirmDiscardMultiText;
   private GameObject objConfirmDiscardAllText;
   private GameObject objFullInventoryText;
   private GameObject objCantSellRoot;
   private GameObject objCannotUseBeltActionText;
   private GameObject objItemInfoFrame;
   private GameObject objItemInfoFrameBottomBar;
   private GameObject objWarningFrame;
   private GameObject objWarningFrameNoButton;
   private GameObject obj3DModelButton;
   private GameObject obj3DModelRoot;
   private UISprite itemIconSprite;
   /// <summary>
   /// Health, Kai power and endurance captured just before an inventory item is used, so
   /// StatsChangeFeedback can start its bars from the old values and the inventory page can tell
   /// whether anything changed.
   /// </summary>
   private float prevHealthValue;
   private float prevKaiPowerValue;
   private float prevEnduranceValue;
   /// <summary>
   /// Token returned by AndroidBackManager.PushHandler in Initialize and popped by Exit right
   /// before the popup is destroyed.
   /// </summary>
   private AndroidBackManager.Token backHandler;
   private bool playHover;
   private bool playClick;

   /// <summary>
   /// Looks up a child by slash-separated path and hides it. A wrong path makes FindChild return
   /// null, so the gameObject access throws and Awake stops at that point.
   /// </summary>
   private GameObject FindChildAndDeactivateIt(string childName)
   {
      GameObject child = this.transform.FindChild(childName).gameObject;
      child.SetActive(false);
      return child;
   }

   /// <summary>
   /// Builds everything the states rely on. The child lookups have to run before the state
   /// constructors, because ConfirmDiscardAll and InventoryFull copy the owner's object fields into
   /// their visible lists while being constructed; InitialTransition comes last so Init starts with
   /// every state in place.
   /// </summary>
   private void Awake()
   {
      this.lwItem = (LWItem) null;
      this.hasBeenInitialized = false;
      this.exitObjects = (List<GameObject>) null;
      this.introObjects = (List<GameObject>) null;
      // The background root is kept active: Intro and Exit animate it as a whole.
      this.objPopupBackgroundRoot = this.transform.FindChild("Root/PopupBackground").gameObject;
      this.objBackButton = this.FindChildAndDeactivateIt("Root/BackButton");
      this.objUseButton = this.FindChildAndDeactivateIt("Root/UseButton");
      this.objDiscardButton = this.FindChildAndDeactivateIt("Root/DiscardButton");
      this.objInventoryButton = this.FindChildAndDeactivateIt("Root/InventoryButtonRoot");
      this.objConfirmButton = this.FindChildAndDeactivateIt("Root/ConfirmButton");
      this.objMultipleSelector = this.FindChildAndDeactivateIt("Root/MultipleSelector");
      this.objSellValue = this.FindChildAndDeactivateIt("Root/SellValueRoot");
      this.objCantSellRoot = this.FindChildAndDeactivateIt("Root/ContentText/CantSellRoot");
      this.objBarsRoot = this.FindChildAndDeactivateIt("Root/BarsRoot");
      this.objTitleItemName = this.FindChildAndDeactivateIt("Root/Title/ItemName");
      this.objTitleWarning = this.FindChildAndDeactivateIt("Root/Title/WarningTitle");
      Transform contentText = this.transform.FindChild("Root/ContentText");
      // The details panel is a separate prefab, instantiated here and placed at the local origin
      // of ContentText; unlike the other children it is not deactivated at this point.
      GameObject itemDetailsPrefab = BookResourceManager.GetItemDetailsPrefab();
      this.objItemDetails = UnityEngine.Object.Instantiate((UnityEngine.Object) itemDetailsPrefab) as GameObject;
      Transform itemDetailsTransform = this.objItemDetails.transform;
      itemDetailsTransform.parent = contentText;
      itemDetailsTransform.localPosition = Vector3.zero;
      this.objConfirmDiscardSingleText = this.FindChildAndDeactivateIt("Root/ContentText/ConfirmDiscardSingleText");
      this.objConfirmDiscardMultiText = this.FindChildAndDeactivateIt("Root/ContentText/ConfirmDiscardMultiText");
      this.objConfirmDiscardAllText = this.FindChildAndDeactivateIt("Root/ContentText/ConfirmDiscardAllText");
      this.objFullInventoryText = this.FindChildAndDeactivateIt("Root/ContentText/FullInventoryText");
      this.objCannotUseBeltActionText = this.FindChildAndDeactivateIt("Root/ContentText/CannotUseBeltActionText");
      this.objItemInfoFrame = this.FindChildAndDeactivateIt("Root/ItemInfoFrame");
      this.objItemInfoFrameBottomBar = this.FindChildAndDeactivateIt("Root/ItemInfoFrameBottomBar");
      this.objWarningFrame = this.FindChildAndDeactivateIt("Root/WarningFrame");
      this.objWarningFrameNoButton = this.FindChildAndDeactivateIt("Root/WarningFrameNoButton");
      this.obj3DModelButton = this.FindChildAndDeactivateIt("Root/3DModelButton");
      this.obj3DModelRoot = this.FindChildAndDeactivateIt("Root/3DModelRoot");
      // Icon sprite inside the item frame; Initialize sets its sprite name from the item.
      this.itemIconSprite = this.transform.FindChild("Root/ItemInfoFrame/IconRoot/Icon").GetComponent<UISprite>();
      // The inventory and 3D model buttons get their click listeners here, routed to the
      // forwarding methods further down.
      UIEventListener eventListener = UIEventListener.Get(this.objInventoryButton);
      eventListener.onClick = new UIEventListener.VoidDelegate(this.OnInventoryButtonClicked);
      eventListener = UIEventListener.Get(this.obj3DModelButton);
      eventListener.onClick = new UIEventListener.VoidDelegate(this.On3DModelButtonClicked);
      // Both arrows react to press-and-hold using one timeout read from settings, which is 0 when
      // the key is absent.
      float holdTimeout = LWApplication.GetInstance().Settings.GetFloat("Book/Popup/PressHoldTimeout", 0.0f);
      GameObject rightArrow = this.objMultipleSelector.transform.FindChild("RightArrowButton").gameObject;
      HoldPressListener holdPressListener = HoldPressListener.Get(rightArrow);
      holdPressListener.holdTimeout = holdTimeout;
      holdPressListener.onPressHold = new Action<GameObject>(this.OnRightArrowClicked);
      GameObject leftArrow = this.objMultipleSelector.transform.FindChild("LeftArrowButton").gameObject;
      holdPressListener = HoldPressListener.Get(leftArrow);
      holdPressListener.holdTimeout = holdTimeout;
      holdPressListener.onPressHold = new Action<GameObject>(this.OnLeftArrowClicked);
      // Each state receives this popup as owner, through which it reaches the cached objects, the
      // shared fields and the hooks.
      this.INIT = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.Init(this);
      this.INTRO = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.Intro(this);
      this.CONTENT_TRANSITION = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.ContentTransition(this);
      this.ITEMINFO_LOOT_STATS = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.ItemInfoLootStats(this);
      this.ITEMINFO_INVENTORY_STATS = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.ItemInfoInventoryStats(this);
      this.DISCARD = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.DiscardSingle(this);
      this.CONFIRM_DISCARD_ALL = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.ConfirmDiscardAll(this);
      this.DISCARD_MULTIPLE = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.DiscardMultiple(this);
      this.TAKE_MULTIPLE = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.TakeMultiple(this);
      this.INVENTORY_FULL = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.InventoryFull(this);
      this.CANNOT_USE_BELT_ACTION = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.CannotUseBeltAction(this);
      this.STATS_CHANGE_FEEDBACK = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.StatsChangeFeedback(this);
      this.EXIT = (ItemInfoPopup.ItemInfoPopupState) new ItemInfoPopup.Exit(this);
      // Both buttons are shown on the inventory page unless the caller turns them off.
      this.ShowDiscardButton = true;
      this.ShowHandleButton = true;
      this.InitialTransition(this.INIT);
   }

   /// <summary>
   /// Must be called once after Awake to start the popup: it stores the item and page type, locks
   /// device rotation and registers the back handler, and setting hasBeenInitialized lets Init move
   /// on to Intro. Exit undoes the rotation lock and the back handler, and since Init waits for
   /// this call, Exit can only run after it.
   /// </summary>
   public void Initialize(LWItem item, ItemInfoPopup.InfoType infoType)
   {
      this.lwItem = item;
      this.hasBeenInitialized = true;
      this.infoType = infoType;
      DeviceOrientationManager.Instance.LockRotation();
      // The icon is only set for a non-null item; the pages themselves read lwItem without a
      // check.
      if (this.lwItem != null)
      {
         this.itemIconSprite.spriteName = this.lwItem.IconName;
         this.itemIconSprite.MakePixelPerfect();
         this.itemIconSprite.MarkAsChanged();
      }
      // Creates an Exit animation player on the whole popup and calls SkipAnimation on it, ahead
      // of the Intro animation that plays on the background.
      ContentAnimationPlayer animPlayer = new ContentAnimationPlayer(this.gameObject, "Exit", (Action) null, 0.0f, 1f);
      animPlayer.SkipAnimation();
      // The registered handler calls BackButtonHandler, which only forwards while the back button
      // object is active.
      this.backHandler = AndroidBackManager.PushHandler((Action) (() => this.BackButtonHandler()), this.BackButtonPriority());
   }

   /// <summary>
   /// True for weapons and outfits when an item is set, except scabbards: a sword gives true, a
   /// scabbard tagged Weapon gives false, and a null item gives false.
   /// </summary>
   private bool WillShow3DModelButton()
   {
      return this.lwItem != null && !this.lwItem.HasTag(ItemTag.Scabbard) && (this.lwItem.HasTag(ItemTag.Weapon) || this.lwItem.HasTag(ItemTag.Outfit));
   }

   /// <summary>
   /// Starts a page change. Objects visible on the source but not the destination go to
   /// exitObjects, those visible on the destination but not the source go to introObjects, and
   /// shared ones stay on screen without animating. From ItemInfoLootStats to DiscardSingle, for
   /// example, the back button, title, frame, bottom bar and sell value are shared, Use, Discard
   /// and the details panel exit, and Confirm and the single-discard text come in.
   /// </summary>
   public void TransitionBetweenMainStates(ItemInfoPopup.ItemInfoPopupState source, ItemInfoPopup.ItemInfoPopupState destination)
   {
      // Both lists are null once ContentTransition has consumed them, so a non-empty leftover
      // means an earlier transition did not complete; it is only logged and then overwritten
      // below.
      if (this.exitObjects != null && this.exitObjects.Count > 0 || this.introObjects != null && this.introObjects.Count > 0)
         Log.LogWarning("Some intro/exit object where not showed/hidden correctly!", new object[0]);
      // A null source counts as showing nothing, so every destination object would be introduced.
      List<GameObject> sourceObjects = source == null ? new List<GameObject>() : source.GetVisibleObjects();
      // GetVisibleObjects runs on the destination here, before its InitializeBeforeIntro, so the
      // list can depend only on state already set, such as lwItem and the Show flags.
      List<GameObject> destinationObjects = destination.GetVisibleObjects();
      this.exitObjects = new List<GameObject>();
      this.introObjects = new List<GameObject>();
      foreach (GameObject sourceObject in sourceObjects)
      {
         if (!destinationObjects.Contains(sourceObject))
            this.exitObjects.Add(sourceObject);
      }
      foreach (GameObject destinationObject in destinationObjects)
      {
         if (!sourceObjects.Contains(destinationObject))
            this.introObjects.Add(destinationObject);
      }
      // The single ContentTransition instance is reconfigured for each change: prevState receives
      // FinalizeAfterExit and nextState is entered when the animations end.
      ItemInfoPopup.ContentTransition contentTransition = this.CONTENT_TRANSITION as ItemInfoPopup.ContentTransition;
      contentTransition.prevState = source;
      contentTransition.nextState = destination;
      // This method always ends by throwing, so no statement after a call to it in the caller
      // runs; in TakeMultiple, for example, a zero-count confirm leaves before OnHandleItem is
      // called.
      throw new LWChangeStateException((LWActorState) this.CONTENT_TRANSITION);
   }

   /// <summary>
   /// Items with no secondary stats show their text description instead; a story item has no
   /// secondary stats, so it gets the description.
   /// </summary>
   public static bool ItemHasDescription(LWItem item)
   {
      return !ItemInfoPopup.ItemHasSecondaryStats(item);
   }

   /// <summary>
   /// Decides whether FillItemDetails puts the first stat string in the separate MainStat slot; the
   /// Sword of the Sun is excluded even when its other tags would match.
   /// </summary>
   public static bool ItemHasMainStat(LWItem item)
   {
      if (item.HasTag(ItemTag.SwordOfTheSun))
         return false;
      return item.HasTag(ItemTag.MainWeapon) || item.HasTag(ItemTag.SecondaryWeapon) || (item.HasTag(ItemTag.CrossBow) || item.HasTag(ItemTag.Ammo)) || (item.HasTag(ItemTag.Outfit) || item.HasTag(ItemTag.Shield));
   }

   /// <summary>
   /// Story items are checked first and never get stats, whatever other tags they carry. Weapons
   /// other than the Sword of the Sun, outfits, containers, ammo, rings, necklaces, elixirs,
   /// crafting items and beltable gadgets get stats.
   /// </summary>
   public static bool ItemHasSecondaryStats(LWItem item)
   {
      if (item.HasTag(ItemTag.StoryItem))
         return false;
      return item is LWWeapon && !item.HasTag(ItemTag.SwordOfTheSun) || item is LWOutfit || (item is LWItemContainer || item.HasTag(ItemTag.Ammo)) || (item.HasTag(ItemTag.Ring) || item.HasTag(ItemTag.Necklace) || (item.HasTag(ItemTag.Elixir) || item.HasTag(ItemTag.Crafting))) || item.HasTag(ItemTag.BeltableGadget);
   }

   /// <summary>
   /// Controls the upgrade diamonds; containers count only when tagged Backpack.
   /// </summary>
   public static bool ItemIsUpgradable(LWItem item)
   {
      return item is LWWeapon && !item.HasTag(ItemTag.SwordOfTheSun) || item is LWOutfit || item is LWItemContainer && item.HasTag(ItemTag.Backpack);
   }

   /// <summary>
   /// A negative price marks an item as unsellable, and backpacks and outfits are never sellable; a
   /// price of 0 still counts as sellable.
   /// </summary>
   public static bool ItemIsSellable(LWItem item)
   {
      return item.Price >= 0 && !item.HasTag(ItemTag.Backpack) && !item.HasTag(ItemTag.Outfit);
   }

   /// <summary>
   /// Checks run in this order and the first matching tag wins, so an item tagged both StoryItem
   /// and Sword shows the story category. Poisoned and explosive arrows share the Arrow name and
   /// backpacks share the Bag name; anything unmatched falls back to its MainTag.
   /// </summary>
   public static string GetItemCategory(LWItem item)
   {
      if (item.HasTag(ItemTag.StoryItem))
         return LWItemsStrings.instance.CategoryName(ItemTag.StoryItem);
      if (item.HasTag(ItemTag.SwordOfTheSun))
         return LWItemsStrings.instance.CategoryName(ItemTag.SwordOfTheSun);
      if (item.HasTag(ItemTag.Sword))
         return LWItemsStrings.instance.CategoryName(ItemTag.Sword);
      if (item.HasTag(ItemTag.Mace))
         return LWItemsStrings.instance.CategoryName(ItemTag.Mace);
      if (item.HasTag(ItemTag.Axe))
         return LWItemsStrings.instance.CategoryName(ItemTag.Axe);
      if (item.HasTag(ItemTag.Scabbard))
         return LWItemsStrings.instance.CategoryName(ItemTag.Scabbard);
      if (item.HasTag(ItemTag.CrossBow))
         return LWItemsStrings.instance.CategoryName(ItemTag.CrossBow);
      if (item.HasTag(ItemTag.Knife))
         return LWItemsStrings.instance.CategoryName(ItemTag.Knife);
      if (item.HasTag(ItemTag.Arrow))
         return LWItemsStrings.instance.CategoryName(ItemTag.Arrow);
      if (item.HasTag(ItemTag.PoisonedArrow))
         return LWItemsStrings.instance.CategoryName(ItemTag.Arrow);
      if (item.HasTag(ItemTag.ExplosiveArrow))
         return LWItemsStrings.instance.CategoryName(ItemTag.Arrow);
      if (item.HasTag(ItemTag.Outfit))
         return LWItemsStrings.instance.CategoryName(ItemTag.Outfit);
      if (item.HasTag(ItemTag.Shield))
         return LWItemsStrings.instance.CategoryName(ItemTag.Shield);
      if (item.HasTag(ItemTag.Potion))
         return LWItemsStrings.instance.CategoryName(ItemTag.Potion);
      if (item.HasTag(ItemTag.Bag))
         return LWItemsStrings.instance.CategoryName(ItemTag.Bag);
      if (item.HasTag(ItemTag.Backpack))
         return LWItemsStrings.instance.CategoryName(ItemTag.Bag);
      return LWItemsStrings.instance.CategoryName(item.MainTag);
   }

   /// <summary>
   /// Weapons count only with a positive MaxDurability and when they are not the Sword of the Sun;
   /// every outfit counts.
   /// </summary>
   public static bool ItemHasDurability(LWItem item)
   {
      return item is LWWeapon && (double) (item as LWWeapon).MaxDurability > 0.0 && !item.HasTag(ItemTag.SwordOfTheSun) || item is LWOutfit;
   }

   /// <summary>
   /// Potions, beltable gadgets and elixirs get a cooldown line when they have no durability line.
   /// </summary>
   public static bool ItemHasCooldown(LWItem item)
   {
      return item.HasTag(ItemTag.Potion) || item.HasTag(ItemTag.BeltableGadget) || item.HasTag(ItemTag.Elixir);
   }

   /// <summary>
   /// Formats a multiplier as a signed percentage with a trailing space: 1.25 gives "+25% ", 0.8
   /// gives "-20% ", and exactly 1.0 takes the second branch and gives "-0% ".
   /// </summary>
   private static string GetPercentageString(float value)
   {
      if ((double) value > 1.0)
         return string.Format("+{0:D}% ", (object) Mathf.RoundToInt((float) (((double) value - 1.0) * 100.0)));
      return string.Format("-{0:D}% ", (object) Mathf.RoundToInt((float) ((1.0 - (double) value) * 100.0)));
   }

   /// <summary>
   /// Floors the value: 2.7 gives "+2 ", 0 gives "0 ", and -1.5 floors to -2, giving "-2 " with no
   /// added sign.
   /// </summary>
   private static string GetRefillPointsString(float value)
   {
      if ((double) value > 0.0)
         return string.Format("+{0:D} ", (object) Mathf.FloorToInt(value));
      return string.Format("{0:D} ", (object) Mathf.FloorToInt(value));
   }

   /// <summary>
   /// Turns one modifier into a display line. Flat stats round the value, so 2.6 strength gives
   /// "+3" followed by the localized name; critic probability is scaled by 100, so 0.05 gives
   /// "+5%". Regeneration attributes give fixed text without the value, and any other attribute
   /// gives an empty string.
   /// </summary>
   public static string GetPlayerStatString(LWValueModifier m)
   {
      switch (m.targetAttribute)
      {
         case LWTargetAttribute.STRENGTH:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_STRENGTH", "Strength"));
         case LWTargetAttribute.DEXTERITY:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_DEXTERITY", "Dexterity"));
         case LWTargetAttribute.INTELLIGENCE:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_INTELLIGENCE", "Intelligence"));
         case LWTargetAttribute.HEALTH_MAX:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_HEALTH", "Health"));
         case LWTargetAttribute.ENDURANCE_MAX:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_ENDURANCE", "Endurance"));
         case LWTargetAttribute.KAI_MAX:
            return string.Format("+{0:D} {1}", (object) Mathf.RoundToInt(m.value), (object) GUILocalization.Instance.Localize("STAT_KAI", "Kai"));
         case LWTargetAttribute.CRITIC_PROBABILITY:
            return string.Format("+{0:D}% {1}", (object) Mathf.RoundToInt(m.value * 100f), (object) GUILocalization.Instance.Localize("STAT_CRITIC", "Critic"));
         case LWTargetAttribute.HEALTH_REFILL_POINTS_PER_SECOND:
            return GUILocalization.Instance.Localize("STAT_HEALTH_REFILL_POINTS_INCREASE", "Increases the regeneration of Health Points");
         case LWTargetAttribute.ENDURANCE_REFILL_POINTS_PER_SECOND:
            // Values above 1.0 pick the increase text; 1.0 and below pick the decrease text.
            if ((double) m.value > 1.0)
               return GUILocalization.Instance.Localize("STAT_ENDURANCE_REFILL_POINTS_INCREASE", "Increases the regeneration of Endurance");
            return GUILocalization.Instance.Localize("STAT_ENDURANCE_REFILL_POINTS_DECREASE", "Decreases the regeneration of Endurance");
         case LWTargetAttribute.KAI_REFILL_POINTS_PER_SECOND:
            return GUILocalization.Instance.Localize("STAT_KAI_REFILL_POINTS_INCREASE", "Increases the regeneration of Kai Power");
         default:
            return string.Empty;
      }
   }

   /// <summary>
   /// Builds the stat lines for the details panel. The first branch that matches the item's type or
   /// tag adds its primary line first, which FillItemDetails relies on when ItemHasMainStat moves
   /// index 0 into MainStat; upgrade modifiers and fixed notes follow. Numbers are rounded to whole
   /// values.
   /// </summary>
   public static string[] GetItemStatStrings(LWItem item)
   {
      List<string> stringList = new List<string>();
      LWItemUpgrade currentItemUpgrade = item.GetCurrentItemUpgrade();
      PlayerState playerState = LWApplication.GetInstance().CurrentSave.PlayerState;
      if (item is LWWeapon && !item.HasTag(ItemTag.SwordOfTheSun))
      {
         LWWeapon lwWeapon = item as LWWeapon;
         // Shield armor adds the upgrade's armor modifier and scales by durability: armor 10,
         // upgrade 2 and factor 0.5 round 6 to "Armor 6". Without an upgrade set the bonus is 0.
         if (lwWeapon.HasTag(ItemTag.Shield))
         {
            float upgradeArmor = currentItemUpgrade.weaponUpgradeSet != null ? currentItemUpgrade.weaponUpgradeSet.GetModifier(LWTargetAttribute.WEAPON_ARMOR).value : 0.0f;
            int armor = Mathf.RoundToInt((lwWeapon.Armor + upgradeArmor) * lwWeapon.GetDurabilityFactor());
            stringList.Add(string.Format("{0} {1:D}", (object) GUILocalization.Instance.Localize("STAT_ARMOR", "Armor"), (object) armor));
         }
         else if (lwWeapon.HasTag(ItemTag.CrossBow))
         {
            // Crossbow firepower adds the upgrade damage but is not scaled by durability.
            float upgradeDamage = currentItemUpgrade.weaponUpgradeSet != null ? currentItemUpgrade.weaponUpgradeSet.GetModifier(LWTargetAttribute.WEAPON_DAMAGE).value : 0.0f;
            int firepower = Mathf.RoundToInt(lwWeapon.Damage + upgradeDamage);
            stringList.Add(string.Format("{0} {1:D}", (object) GUILocalization.Instance.Localize("STAT_FIREPOWER", "Firepower"), (object) firepower));
         }
         else if (!lwWeapon.HasTag(ItemTag.Scabbard))
         {
            // Melee weapons other than scabbards: min damage is (damage + upgrade) × durability
            // factor and max is min × the Combat/CriticBonus setting. Damage 10, upgrade 2, factor
            // 0.5 and bonus 1.5 give 6 and 9, shown as "Damage 6-9"; with the setting absent the
            // bonus is 0, so the max is 0.
            float upgradeDamage = currentItemUpgrade.weaponUpgradeSet != null ? currentItemUpgrade.weaponUpgradeSet.GetModifier(LWTargetAttribute.WEAPON_DAMAGE).value : 0.0f;
            int minDamage = Mathf.RoundToInt((lwWeapon.Damage + upgradeDamage) * lwWeapon.GetDurabilityFactor());
            int maxDamage = Mathf.RoundToInt((float) minDamage * LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus", 0.0f));
            stringList.Add(string.Format("{0} {1:D}-{2:D}", (object) GUILocalization.Instance.Localize("STAT_DAMAGE", "Damage"), (object) minDamage, (object) maxDamage));
         }
      }
      else if (item is LWOutfit)
      {
         LWOutfit lwOutfit = item as LWOutfit;
         int armor = Mathf.RoundToInt(lwOutfit.Armor * lwOutfit.GetDurabilityFactor());
         stringList.Add(string.Format("{0} {1:D}", (object) GUILocalization.Instance.Localize("STAT_ARMOR", "Armor"), (object) armor));
      }
      else if (item is LWItemContainer)
      {
         // Containers show their slot count and then their long description when it is not empty.
         int slots = (item as LWItemContainer).Slots;
         stringList.Add(string.Format("{0} {1:D}", (object) GUILocalization.Instance.Localize("STAT_SLOTS", "Item slots"), (object) slots));
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         if (!string.IsNullOrEmpty(itemDescription.longDesc))
            stringList.Add(itemDescription.longDesc);
      }
      else if (item is LWJewel)
      {
         // Jewels show their long description when one exists; only without it are their modifiers
         // listed, one line each.
         LWJewel lwJewel = item as LWJewel;
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         if (!string.IsNullOrEmpty(itemDescription.longDesc))
         {
            stringList.Add(itemDescription.longDesc);
         }
         else
         {
            foreach (LWValueModifier modifier in lwJewel.ModifierSet.modifiers)
               stringList.Add(ItemInfoPopup.GetPlayerStatString(modifier));
         }
      }
      else if (item is LWProjectileItem)
      {
         // Projectile damage uses the same critic bonus as melee but no upgrade and no durability
         // factor.
         int minDamage = Mathf.RoundToInt((item as LWProjectileItem).Damage);
         int maxDamage = Mathf.RoundToInt((float) minDamage * LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus", 0.0f));
         stringList.Add(string.Format("{0} {1:D}-{2:D}", (object) GUILocalization.Instance.Localize("STAT_DAMAGE", "Damage"), (object) minDamage, (object) maxDamage));
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         if (!string.IsNullOrEmpty(itemDescription.longDesc))
            stringList.Add(itemDescription.longDesc);
      }
      else if (item.HasTag(ItemTag.Elixir))
      {
         // Elixir text has its placeholders filled from the buff named by the belt action's
         // Debuff, while gadgets and crafting items fill theirs from the item itself.
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         string description = itemDescription.longDesc;
         LWBuff buff = playerState.GetBuff(item.BeltAction.Debuff);
         description = playerState.FormatStatsString(description, buff);
         stringList.Add(description);
         stringList.Add(GUILocalization.Instance.Localize("STAT_COMBATUSEONLY", "Can only be used in combat"));
      }
      else if (item.HasTag(ItemTag.Gadget))
      {
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         string description = itemDescription.longDesc;
         description = playerState.FormatStatsString(description, item);
         stringList.Add(description);
         stringList.Add(GUILocalization.Instance.Localize("STAT_COMBATUSEONLY", "Can only be used in combat"));
      }
      else if (item.HasTag(ItemTag.Crafting))
      {
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         string description = itemDescription.longDesc;
         description = playerState.FormatStatsString(description, item);
         stringList.Add(description);
         stringList.Add(GUILocalization.Instance.Localize("STAT_CRAFTINGUSE", "Used by merchants to upgrade weapons, armour and bags"));
      }
      // Player stat bonuses of the current upgrade are appended for every item type, after the
      // primary lines.
      if (currentItemUpgrade != null && currentItemUpgrade.playerUpgradeSet != null)
      {
         foreach (LWValueModifier modifier in currentItemUpgrade.playerUpgradeSet.modifiers)
            stringList.Add(ItemInfoPopup.GetPlayerStatString(modifier));
      }
      // Outfits also list the slot count of their belt prototype.
      if (item is LWOutfit)
         stringList.Add(string.Format("{0} {1:D}", (object) GUILocalization.Instance.Localize("STAT_BELT_SLOTS", "Belt slots"), (object) (item as LWOutfit).BeltPrototype.slots));
      if (item is LWWeapon && !item.HasTag(ItemTag.SwordOfTheSun))
      {
         LWWeapon lwWeapon = item as LWWeapon;
         // Only melee weapons, not shields, crossbows or scabbards, get the off-hand note.
         if (!lwWeapon.HasTag(ItemTag.Shield) && !lwWeapon.HasTag(ItemTag.CrossBow) && !lwWeapon.HasTag(ItemTag.Scabbard))
            stringList.Add(GUILocalization.Instance.Localize("STAT_DUAL_WIEALDING_INFO", "Can be equipped in the off-hand"));
      }
      if (item is LWWeapon && item.HasTag(ItemTag.Shield))
         stringList.Add(GUILocalization.Instance.Localize("STAT_SHIELD_BONUS_INFO", "Armor bonus applies only when parrying"));
      return stringList.ToArray();
   }

   /// <summary>
   /// Formats "Durability current/max" with both rounded, so 37.6 of 50 shows 38/50; other item
   /// types would show 0/0, and FillItemDetails only calls it when ItemHasDurability is true.
   /// </summary>
   public static string GetDurabilityString(LWItem item)
   {
      int durability = 0;
      int maxDurability = 0;
      if (item is LWWeapon)
      {
         durability = Mathf.RoundToInt((item as LWWeapon).Durability);
         maxDurability = Mathf.RoundToInt((item as LWWeapon).MaxDurability);
      }
      else if (item is LWOutfit)
      {
         durability = Mathf.RoundToInt((item as LWOutfit).Durability);
         maxDurability = Mathf.RoundToInt((item as LWOutfit).MaxDurability);
      }
      return string.Format("{0} {1:D}/{2:D}", (object) GUILocalization.Instance.Localize("STAT_DURABILITY", "Durability"), (object) durability, (object) maxDurability);
   }

   /// <summary>
   /// The localized template keeps its {CooldownDuration} placeholder, since the outer Format only
   /// passes it through as an argument; FormatStatsString then fills it for the item.
   /// </summary>
   public static string GetCooldownString(LWItem item)
   {
      PlayerState playerState = LWApplication.GetInstance().CurrentSave.PlayerState;
      string cooldownText = string.Format("{0}", (object) GUILocalization.Instance.Localize("STAT_COOLDOWN", "Cooldown {CooldownDuration} seconds"));
      return playerState.FormatStatsString(cooldownText, item);
   }

   /// <summary>
   /// Fills a details panel for an item. Every text slot is cleared first so a reused panel keeps
   /// no text from a previous item. Description items get one text block; the others get stat
   /// lines, with the first in MainStat when ItemHasMainStat is true and the rest joined by
   /// newlines beneath it.
   /// </summary>
   public static void FillItemDetails(GameObject itemDetailsRoot, LWItem item)
   {
      PlayerState playerState = LWApplication.GetInstance().CurrentSave.PlayerState;
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Type").gameObject, ItemInfoPopup.GetItemCategory(item));
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Description").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("DescriptionLower").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("DescriptionQuestItem").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("MainStat").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat0").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat1").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat2").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Durability").gameObject, string.Empty);
      if (ItemInfoPopup.ItemHasDescription(item))
      {
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         string description = itemDescription.longDesc;
         description = playerState.FormatStatsString(description, item);
         // Story items and the Sword of the Sun use the separate quest-item text slot.
         if (item.HasTag(ItemTag.StoryItem) || item.HasTag(ItemTag.SwordOfTheSun))
            UniTextBox.SetText(itemDetailsRoot.transform.FindChild("DescriptionQuestItem").gameObject, description);
         else
            UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Description").gameObject, description);
      }
      else
      {
         string[] itemStatStrings = ItemInfoPopup.GetItemStatStrings(item);
         int firstStat = 0;
         GameObject descriptionObject = itemDetailsRoot.transform.FindChild("Description").gameObject;
         // The main stat is red while GetDurabilityStep() is below 2 and otherwise takes its
         // style's material color; the remaining stats then move to DescriptionLower.
         if (ItemInfoPopup.ItemHasMainStat(item))
         {
            UniTextBox mainStatText = itemDetailsRoot.transform.FindChild("MainStat").GetComponent<UniTextBox>();
            if (item.GetDurabilityStep() < 2)
               mainStatText.TextColor = Color.red;
            else
               mainStatText.TextColor = mainStatText.style.GetDescription(null).SharedMaterial.color;
            // Index 0 is read without a length check, so a main-stat item has to produce at least
            // one stat string.
            UniTextBox.SetText(mainStatText.gameObject, itemStatStrings[0]);
            firstStat = 1;
            descriptionObject = itemDetailsRoot.transform.FindChild("DescriptionLower").gameObject;
         }
         string statsText = string.Empty;
         // Joins from firstStat with newlines and no leading newline: with a main stat and lines
         // A, B and C, the block shows B and C on two lines.
         for (int index = firstStat; index < itemStatStrings.Length; ++index)
         {
            string statString = itemStatStrings[index];
            statsText = !string.IsNullOrEmpty(statsText) ? string.Format("{0}\n{1}", (object) statsText, (object) statString) : statString;
         }
         UniTextBox.SetText(descriptionObject, statsText);
         // Places MainStat right above the description block using half-heights on both:
         // description y -20 with height 40 and a main stat height of 16 give y = -20 + 20 + 8 =
         // 8.
         if (ItemInfoPopup.ItemHasMainStat(item))
         {
            Transform mainStat = itemDetailsRoot.transform.FindChild("MainStat");
            UniTextBox mainStatText = mainStat.GetComponent<UniTextBox>();
            UniTextBox descriptionText = descriptionObject.GetComponent<UniTextBox>();
            Transform descriptionTransform = descriptionObject.transform;
            Vector3 localPosition = mainStat.localPosition;
            localPosition.y = descriptionTransform.localPosition.y + descriptionText.GetHeight() * 0.5f + mainStatText.GetHeight() * 0.5f;
            mainStat.localPosition = localPosition;
         }
      }
      // Durability takes precedence; the same slot shows the cooldown only for items without
      // durability.
      if (ItemInfoPopup.ItemHasDurability(item))
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Durability").gameObject, ItemInfoPopup.GetDurabilityString(item));
      else if (ItemInfoPopup.ItemHasCooldown(item))
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Durability").gameObject, ItemInfoPopup.GetCooldownString(item));
      Transform upgradeRoot = itemDetailsRoot.transform.FindChild("UpgradeRoot");
      // Lights one diamond per upgrade level, capped at three: level 2 shows u0 and u1, level 0
      // shows none, level 5 shows all three. All are hidden first so a reused panel drops diamonds
      // lit for a higher-level item.
      if (ItemInfoPopup.ItemIsUpgradable(item))
      {
         upgradeRoot.gameObject.SetActive(true);
         int level = item.Level;
         GameObject diamond0 = upgradeRoot.FindChild("u0/diamond").gameObject;
         GameObject diamond1 = upgradeRoot.FindChild("u1/diamond").gameObject;
         GameObject diamond2 = upgradeRoot.FindChild("u2/diamond").gameObject;
         diamond0.SetActive(false);
         diamond1.SetActive(false);
         diamond2.SetActive(false);
         if (level >= 1)
            diamond0.SetActive(true);
         if (level >= 2)
            diamond1.SetActive(true);
         if (level >= 3)
            diamond2.SetActive(true);
      }
      else
         upgradeRoot.gameObject.SetActive(false);
   }

   /// <summary>
   /// Fixed-slot variant of FillItemDetails: stats go into Stat0 to Stat2 instead of one text
   /// block, with no quest-item slot and no repositioning.
   /// </summary>
   public static void FillItemDetails_Old(GameObject itemDetailsRoot, LWItem item)
   {
      PlayerState playerState = LWApplication.GetInstance().CurrentSave.PlayerState;
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Type").gameObject, ItemInfoPopup.GetItemCategory(item));
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Description").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("DescriptionLower").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("MainStat").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat0").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat1").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat2").gameObject, string.Empty);
      UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Durability").gameObject, string.Empty);
      if (ItemInfoPopup.ItemHasDescription(item))
      {
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         string description = itemDescription.longDesc;
         description = playerState.FormatStatsString(description, item);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Description").gameObject, description);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("MainStat").gameObject, string.Empty);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat0").gameObject, string.Empty);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat1").gameObject, string.Empty);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat2").gameObject, string.Empty);
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Durability").gameObject, string.Empty);
         // With a description, a cooldown goes into Stat2 rather than the Durability slot.
         if (ItemInfoPopup.ItemHasCooldown(item))
            UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Stat2").gameObject, ItemInfoPopup.GetCooldownString(item));
      }
      else
      {
         UniTextBox.SetText(itemDetailsRoot.transform.FindChild("Description").gameObject, string.Empty);
         string[] itemStatStrings = ItemInfoPopup.GetItemStatStrings(item);
         // Only three slots exist, so more than three stat strings throw.
         if (itemStatStrings.Length > 3)
            throw new Exception("More than 3 stats found!");
         int firstStat = 0;
         UniTextBox mainStatText = itemDetailsRoot.transform.FindChild("MainStat").GetComponent<UniTextBox>();
         if (ItemInfoPopup.ItemHasMainStat(item))
         {
            UniTextBox stat0Text = itemDetailsRoot.transform.FindChild("Stat0").GetComponent<UniTextBox>();
            stat0Text.text = string.Empty;
            stat0Text.FormatText((string[]) null, false);
            mainStatText.text = itemStatStrings[0];
            mainStatText.FormatText((string[]) null, false);
            firstStat = 1;
         }
         else
         {
            mainStatText.text = string.Empty;
            mainStatText.FormatText((string[]) null, false);
         }
         // Each string keeps its own index as slot number: with a main stat, strings 1 and 2 go to
         // Stat1 and Stat2 and Stat0 stays empty; without one, strings 0 to 2 fill Stat0 to Stat2,
         // and slots past the end are emptied.
         for (int index = firstStat; index < 3; ++index)
         {
            UniTextBox statText = itemDetailsRoot.transform.FindChild(string.Format("Stat{0}", (object) index)).GetComponent<UniTextBox>();
            statText.text = index >= itemStatStrings.Length ? string.Empty : itemStatStrings[index];
            statText.FormatText((string[]) null, false);
         }
         UniTextBox durabilityText = itemDetailsRoot.transform.FindChild("Durability").GetComponent<UniTextBox>();
         durabilityText.text = !ItemInfoPopup.ItemHasDurability(item) ? string.Empty : ItemInfoPopup.GetDurabilityString(item);
         durabilityText.FormatText((string[]) null, false);
      }
      Transform upgradeRoot = itemDetailsRoot.transform.FindChild("UpgradeRoot");
      if (ItemInfoPopup.ItemIsUpgradable(item))
      {
         upgradeRoot.gameObject.SetActive(true);
         int level = item.Level;
         GameObject diamond0 = upgradeRoot.FindChild("u0/diamond").gameObject;
         GameObject diamond1 = upgradeRoot.FindChild("u1/diamond").gameObject;
         GameObject diamond2 = upgradeRoot.FindChild("u2/diamond").gameObject;
         diamond0.SetActive(false);
         diamond1.SetActive(false);
         diamond2.SetActive(false);
         if (level >= 1)
            diamond0.SetActive(true);
         if (level >= 2)
            diamond1.SetActive(true);
         if (level >= 3)
            diamond2.SetActive(true);
      }
      else
         upgradeRoot.gameObject.SetActive(false);
   }

   /// <summary>
   /// Single-string form of the details text: the same description-or-stats choice as
   /// FillItemDetails, but every stat line, the main one included, is joined with newlines.
   /// </summary>
   public static string GetItemCompactDescription(LWItem item)
   {
      string description = string.Empty;
      PlayerState playerState = LWApplication.GetInstance().CurrentSave.PlayerState;
      if (ItemInfoPopup.ItemHasDescription(item))
      {
         LWItemDescription itemDescription = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
         description = itemDescription.longDesc;
         description = playerState.FormatStatsString(description, item);
      }
      else
      {
         string[] itemStatStrings = ItemInfoPopup.GetItemStatStrings(item);
         description = string.Empty;
         for (int index = 0; index < itemStatStrings.Length; ++index)
         {
            string statString = itemStatStrings[index];
            description = !string.IsNullOrEmpty(description) ? string.Format("{0}\n{1}", (object) description, (object) statString) : statString;
         }
      }
      return description;
   }

   /// <summary>
   /// Button callbacks forward the click to the current state through OnEvent. ItemInfoPopupState's
   /// handlers do nothing by default, so a click only acts in states that override the matching
   /// handler, and clicks during Init, Intro, ContentTransition or Exit are ignored.
   /// </summary>
   private void OnInventoryButtonClicked(GameObject sender)
   {
      AudioManager.instance.PlaySound("sfx_paper_select");
      this.OnEvent(s => s.OnInventoryButtonClicked());
   }

   /// <summary>
   /// Forwards like the click version but without playing the select sound.
   /// </summary>
   private void OnInventoryButtonVirtualClicked()
   {
      this.OnEvent(s => s.OnInventoryButtonClicked());
   }

   private void On3DModelButtonClicked(GameObject sender)
   {
      this.OnEvent(s => s.On3DModelButtonClicked());
   }

   /// <summary>
   /// A shade click closes the popup from any main page through MainState.OnShadeClicked.
   /// </summary>
   private void Shade_Clicked()
   {
      this.OnEvent(s => s.OnShadeClicked());
   }

   private void Background_Clicked()
   {
   }

   private void BackButton_Clicked()
   {
      AudioManager.instance.PlaySound("sfx_paper_cancel");
      this.OnEvent(s => s.OnBackButtonClicked());
   }

   /// <summary>
   /// Forwards a back press without the cancel sound.
   /// </summary>
   private void BackButton_VirtualClicked()
   {
      this.OnEvent(s => s.OnBackButtonClicked());
   }

   private void UseButton_Clicked()
   {
      this.OnEvent(s => s.OnUseButtonClicked());
   }

   private void DiscardButton_Clicked()
   {
      this.OnEvent(s => s.OnDiscardButtonClicked());
   }

   private void ConfirmButton_Clicked()
   {
      this.OnEvent(s => s.OnConfirmButtonClicked());
   }

   /// <summary>
   /// Both arrows are driven by HoldPressListener.onPressHold as set up in Awake, and the select
   /// sound plays for each event.
   /// </summary>
   private void OnRightArrowClicked(GameObject sender)
   {
      AudioManager.instance.PlaySound("sfx_paper_select");
      this.OnEvent(s => s.OnRightArrowClicked());
   }

   private void OnLeftArrowClicked(GameObject sender)
   {
      AudioManager.instance.PlaySound("sfx_paper_select");
      this.OnEvent(s => s.OnLeftArrowClicked());
   }

   /// <summary>
   /// Android back presses act only while the back button object itself is active, so pages without
   /// a back button, such as StatsChangeFeedback, ignore them.
   /// </summary>
   private void BackButtonHandler()
   {
      if (!this.objBackButton.activeSelf)
         return;
      this.OnEvent(s => s.OnBackButtonClicked());
   }

   /// <summary>
   /// Priority passed to AndroidBackManager.PushHandler along with this popup's handler.
   /// </summary>
   private int BackButtonPriority()
   {
      return 50;
   }

   /// <summary>
   /// Base for every state: holds the owner and gives a do-nothing default for each event, plus the
   /// two hooks ContentTransition calls, FinalizeAfterExit on the page being left and
   /// InitializeBeforeIntro on the page being entered.
   /// </summary>
   public class ItemInfoPopupState : LWActorState
   {
      protected ItemInfoPopup owner;

      public ItemInfoPopupState(ItemInfoPopup owner)
      {
         this.owner = owner;
      }

      public virtual void OnShadeClicked()
      {
      }

      public virtual void OnBackButtonClicked()
      {
      }

      public virtual void OnUseButtonClicked()
      {
      }

      public virtual void OnDiscardButtonClicked()
      {
      }

      public virtual void OnInventoryButtonClicked()
      {
      }

      public virtual void OnConfirmButtonClicked()
      {
      }

      public virtual void On3DModelButtonClicked()
      {
      }

      public virtual void OnRightArrowClicked()
      {
      }

      public virtual void OnLeftArrowClicked()
      {
      }

      /// <summary>
      /// The default empty list means a state shows nothing of its own, so a transition from Intro
      /// introduces every object of the first page and a transition to Exit removes every object of
      /// the current page.
      /// </summary>
      public virtual List<GameObject> GetVisibleObjects()
      {
         List<GameObject> list = new List<GameObject>();
         return list;
      }

      public virtual void FinalizeAfterExit()
      {
      }

      public virtual void InitializeBeforeIntro()
      {
      }
   }

   /// <summary>
   /// First state. OnEnter tells BookstandFsm the popup is shown and clears the back target, then
   /// the state waits for Initialize.
   /// </summary>
   private class Init : ItemInfoPopup.ItemInfoPopupState
   {
      public Init(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override void OnEnter()
      {
         BookstandFsm.Instance.OnEvent(s =>
         {
            s.OnPopupShown();
         });
         this.owner.previousPopupPage = null;
      }

      public override void OnUpdate()
      {
         if (!this.owner.hasBeenInitialized)
            return;
         // Moves to Intro by throwing directly rather than through TransitionBetweenMainStates, as
         // no page objects are shown yet.
         throw new LWChangeStateException((LWActorState) this.owner.INTRO);
      }
   }

   /// <summary>
   /// Plays the background Intro animation, then opens the page chosen by infoType.
   /// </summary>
   private class Intro : ItemInfoPopup.ItemInfoPopupState
   {
      private ContentAnimationPlayer animPlayer;

      public Intro(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override void OnEnter()
      {
         AudioManager.instance.PlaySound("sfx_popup_in");
         this.animPlayer = new ContentAnimationPlayer(this.owner.objPopupBackgroundRoot, "Intro", (Action) null, 0.0f, 1f);
      }

      public override void OnUpdate()
      {
         if (!this.animPlayer.HasFinished())
            return;
         this.animPlayer = (ContentAnimationPlayer) null;
         // BuyItem, SellItem and BuybackItem have no case here, so the popup stays in Intro for
         // them.
         switch (this.owner.infoType)
         {
            case ItemInfoPopup.InfoType.InventoryIsFull:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.INVENTORY_FULL);
               this.owner.infoType = ItemInfoPopup.InfoType.OpenedFromLoot;
               break;
            case ItemInfoPopup.InfoType.OpenedFromLoot:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.ITEMINFO_LOOT_STATS);
               break;
            case ItemInfoPopup.InfoType.OpenedFromInventory:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.ITEMINFO_INVENTORY_STATS);
               break;
            case ItemInfoPopup.InfoType.TakeMultipleItems:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.TAKE_MULTIPLE);
               break;
            // A confirm-discard request picks the multi-count page whenever more than one item is
            // stacked; with a stack of 1 it opens DiscardSingle, and since previousPopupPage is
            // null, back then closes the popup.
            case ItemInfoPopup.InfoType.ConfirmDiscard:
               if ((int) this.owner.lwItem.StackCounter > 1)
               {
                  this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.DISCARD_MULTIPLE);
                  break;
               }
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.DISCARD);
               break;
            case ItemInfoPopup.InfoType.CannotUseBeltAction:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.CANNOT_USE_BELT_ACTION);
               break;
            case ItemInfoPopup.InfoType.ConfirmDiscardAll:
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.CONFIRM_DISCARD_ALL);
               break;
         }
      }
   }

   /// <summary>
   /// Base for visible pages: holds the page's object list, closes on a shade click and handles
   /// back. Subclasses either rebuild visibleObjects in GetVisibleObjects because their content
   /// depends on the item, or fill it once in their constructor.
   /// </summary>
   public class MainState : ItemInfoPopup.ItemInfoPopupState
   {
      protected List<GameObject> visibleObjects;

      public MainState(ItemInfoPopup owner)
         : base(owner)
      {
         this.visibleObjects = new List<GameObject>();
      }

      public override void OnShadeClicked()
      {
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }

      /// <summary>
      /// Back returns once to the stored page and clears it, otherwise closes. Inventory page then
      /// Discard stores the inventory page; back returns to it with the store cleared, and a second
      /// back closes the popup.
      /// </summary>
      public override void OnBackButtonClicked()
      {
         if (this.owner.previousPopupPage != null)
         {
            ItemInfoPopup.ItemInfoPopupState previousPopupPage = this.owner.previousPopupPage;
            this.owner.previousPopupPage = (ItemInfoPopup.ItemInfoPopupState) null;
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, previousPopupPage);
         }
         else
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }

      public override List<GameObject> GetVisibleObjects()
      {
         return this.visibleObjects;
      }

      /// <summary>
      /// Turns on every object of the page before its Intro animation, including ones already shown
      /// by the previous page, since Awake left them inactive.
      /// </summary>
      public override void InitializeBeforeIntro()
      {
         using (List<GameObject>.Enumerator enumerator = this.visibleObjects.GetEnumerator())
         {
            while (enumerator.MoveNext())
               enumerator.Current.SetActive(true);
         }
         base.InitializeBeforeIntro();
      }
   }

   /// <summary>
   /// Shared item-info page: title, frame, bottom bar, sell value or cannot-sell note, and back
   /// button.
   /// </summary>
   private class ItemInfo : ItemInfoPopup.MainState
   {
      protected static bool dontSavePreviousPage = false;

      public ItemInfo(ItemInfoPopup owner)
         : base(owner)
      {
      }

      /// <summary>
      /// Rebuilt on each call because sellability depends on the current item; subclasses call this
      /// first and append their own objects.
      /// </summary>
      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objBackButton);
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            this.visibleObjects.Add(this.owner.objSellValue);
         else
            this.visibleObjects.Add(this.owner.objCantSellRoot);
         this.visibleObjects.Add(this.owner.objTitleItemName);
         this.visibleObjects.Add(this.owner.objItemInfoFrameBottomBar);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         return this.visibleObjects;
      }

      /// <summary>
      /// After activating the page, shows the unit price, the item name and, only when the details
      /// panel is active on this page, the details. Subclasses that show a total price overwrite
      /// the price afterwards.
      /// </summary>
      public override void InitializeBeforeIntro()
      {
         base.InitializeBeforeIntro();
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
         {
            this.owner.objSellValue.GetComponentInChildren<UniTextBox>().text = this.owner.lwItem.Price.ToString();
            this.owner.objSellValue.GetComponentInChildren<UniTextBox>().FormatText((string[]) null, false);
            this.owner.objSellValue.transform.FindChild("GoldSymbol").gameObject.SetActive(true);
         }
         LWItemsStrings instance = LWItemsStrings.instance;
         LWItemDescription itemDescription = instance.ItemDescription(this.owner.lwItem.Prototype.id);
         UniTextBox.SetText(this.owner.objTitleItemName, itemDescription.shortDesc);
         if (!this.owner.objItemDetails.activeSelf)
            return;
         ItemInfoPopup.FillItemDetails(this.owner.objItemDetails, this.owner.lwItem);
      }

      /// <summary>
      /// A stack goes to DiscardMultiple only when the item can stack and more than one is held;
      /// otherwise DiscardSingle opens.
      /// </summary>
      public override void OnDiscardButtonClicked()
      {
         AudioManager.instance.PlaySound("sfx_paper_select");
         if ((int) this.owner.lwItem.MaxStack > 1 && (int) this.owner.lwItem.StackCounter > 1)
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.DISCARD_MULTIPLE);
         else
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.DISCARD);
      }

      /// <summary>
      /// Records this page as the back target when it is left, so pages opened from it can return
      /// here.
      /// </summary>
      public override void OnExit()
      {
         base.OnExit();
         if (!ItemInfoPopup.ItemInfo.dontSavePreviousPage)
            this.owner.previousPopupPage = (ItemInfoPopup.ItemInfoPopupState) this;
         ItemInfoPopup.ItemInfo.dontSavePreviousPage = false;
      }
   }

   /// <summary>
   /// Item page for loot: adds Use and Discard, and Use takes the item.
   /// </summary>
   private class ItemInfoLoot : ItemInfoPopup.ItemInfo
   {
      public ItemInfoLoot(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         this.visibleObjects.Add(this.owner.objUseButton);
         this.visibleObjects.Add(this.owner.objDiscardButton);
         return this.visibleObjects;
      }

      public override void OnUseButtonClicked()
      {
         AudioManager.instance.PlaySound("sfx_paper_select");
         // For a stack, GetMaxAddableStack decides: no room opens InventoryFull, any room opens
         // TakeMultiple to pick a count. A single item is handed over right away;
         // ConsumablesInhibited and any other unlisted result leave the popup on this page.
         if ((int) this.owner.lwItem.MaxStack > 1 && (int) this.owner.lwItem.StackCounter > 1)
         {
            if ((int) LWApplication.GetInstance().CurrentPlayerState.Equipment.GetMaxAddableStack(this.owner.lwItem, this.owner.lwItem.StackCounter, true) == 0)
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.INVENTORY_FULL);
            else
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.TAKE_MULTIPLE);
         }
         else
         {
            switch (this.owner.OnHandleItem(this.owner.lwItem, 1))
            {
               case ItemInfoPopup.HandleResult.Success:
                  this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
                  break;
               case ItemInfoPopup.HandleResult.InventoryFull:
                  this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.INVENTORY_FULL);
                  break;
               case ItemInfoPopup.HandleResult.CanOnlyTakeSome:
                  this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.TAKE_MULTIPLE);
                  break;
            }
         }
      }
   }

   private class ItemInfoLoot3DModel : ItemInfoPopup.ItemInfoLoot
   {
      public ItemInfoLoot3DModel(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         this.visibleObjects.Add(this.owner.obj3DModelRoot);
         return this.visibleObjects;
      }
   }

   /// <summary>
   /// Loot page with the details panel; Intro opens this one for OpenedFromLoot.
   /// </summary>
   private class ItemInfoLootStats : ItemInfoPopup.ItemInfoLoot
   {
      public ItemInfoLootStats(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         this.visibleObjects.Add(this.owner.objItemDetails);
         return this.visibleObjects;
      }
   }

   /// <summary>
   /// Inventory item page; Use and Discard appear according to ShowHandleButton and
   /// ShowDiscardButton.
   /// </summary>
   private class ItemInfoInventory : ItemInfoPopup.ItemInfo
   {
      public ItemInfoInventory(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         if (this.owner.ShowHandleButton)
            this.visibleObjects.Add(this.owner.objUseButton);
         if (this.owner.ShowDiscardButton)
            this.visibleObjects.Add(this.owner.objDiscardButton);
         return this.visibleObjects;
      }

      /// <summary>
      /// Captures the three stats before the item is handled so a change can be detected and
      /// animated. ConsumablesInhibited opens CannotUseBeltAction and any other non-success throws.
      /// On success the popup closes directly when the book GUI is visible or no stat moved;
      /// otherwise, for example health going from 40 to 55 with the book hidden,
      /// StatsChangeFeedback shows the bars.
      /// </summary>
      public override void OnUseButtonClicked()
      {
         PlayerState playerState = LWApplication.GetInstance().CurrentPlayerState;
         this.owner.prevHealthValue = playerState.Health.Value;
         this.owner.prevKaiPowerValue = playerState.KaiPower.Value;
         this.owner.prevEnduranceValue = playerState.Endurance.Value;
         ItemInfoPopup.HandleResult num = this.owner.OnHandleItem(this.owner.lwItem, 1);
         AudioManager.instance.PlaySound("sfx_paper_select");
         if (num == ItemInfoPopup.HandleResult.ConsumablesInhibited)
         {
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.CANNOT_USE_BELT_ACTION);
         }
         else
         {
            if (num != ItemInfoPopup.HandleResult.Success)
               throw new LWChangeStateException("Handle item failed!");
            bool flag = (double) playerState.Health.Value != (double) this.owner.prevHealthValue || (double) playerState.KaiPower.Value != (double) this.owner.prevKaiPowerValue || (double) playerState.Endurance.Value != (double) this.owner.prevEnduranceValue;
            if (BookGuiManager.Instance.IsVisible() || !flag)
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
            else
               this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.STATS_CHANGE_FEEDBACK);
         }
      }
   }

   private class ItemInfoInventory3DModel : ItemInfoPopup.ItemInfoInventory
   {
      public ItemInfoInventory3DModel(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         this.visibleObjects.Add(this.owner.obj3DModelRoot);
         return this.visibleObjects;
      }
   }

   /// <summary>
   /// Inventory page with the details panel; Intro opens this one for OpenedFromInventory.
   /// </summary>
   private class ItemInfoInventoryStats : ItemInfoPopup.ItemInfoInventory
   {
      public ItemInfoInventoryStats(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         base.GetVisibleObjects();
         this.visibleObjects.Add(this.owner.objItemDetails);
         return this.visibleObjects;
      }
   }

   /// <summary>
   /// Confirms discarding one item; the discard hook has to report Success or the state throws.
   /// </summary>
   private class DiscardSingle : ItemInfoPopup.MainState
   {
      public DiscardSingle(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objTitleItemName);
         this.visibleObjects.Add(this.owner.objBackButton);
         this.visibleObjects.Add(this.owner.objConfirmButton);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         this.visibleObjects.Add(this.owner.objItemInfoFrameBottomBar);
         this.visibleObjects.Add(this.owner.objConfirmDiscardSingleText);
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            this.visibleObjects.Add(this.owner.objSellValue);
         else
            this.visibleObjects.Add(this.owner.objCantSellRoot);
         return this.visibleObjects;
      }

      public override void OnConfirmButtonClicked()
      {
         AudioManager.instance.PlaySound("sfx_item_discard");
         if (this.owner.OnDiscardItem(this.owner.lwItem, 1) != ItemInfoPopup.DiscardResult.Success)
            throw new LWChangeStateException("Discard item failed!");
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }

      public override void InitializeBeforeIntro()
      {
         base.InitializeBeforeIntro();
         LWItemsStrings instance = LWItemsStrings.instance;
         LWItemDescription itemDescription = instance.ItemDescription(this.owner.lwItem.Prototype.id);
         UniTextBox.SetText(this.owner.objTitleItemName, itemDescription.shortDesc);
         if (!ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            return;
         this.owner.objSellValue.GetComponentInChildren<UniTextBox>().text = this.owner.lwItem.Price.ToString();
         this.owner.objSellValue.GetComponentInChildren<UniTextBox>().FormatText((string[]) null, false);
         this.owner.objSellValue.transform.FindChild("GoldSymbol").gameObject.SetActive(true);
      }
   }

   /// <summary>
   /// Warning page for discarding everything; its object list never changes, so it is filled once
   /// in the constructor from fields Awake has already looked up.
   /// </summary>
   private class ConfirmDiscardAll : ItemInfoPopup.MainState
   {
      public ConfirmDiscardAll(ItemInfoPopup owner)
         : base(owner)
      {
         this.visibleObjects.Add(owner.objBackButton);
         this.visibleObjects.Add(owner.objTitleWarning);
         this.visibleObjects.Add(owner.objWarningFrameNoButton);
         this.visibleObjects.Add(owner.objConfirmDiscardAllText);
         this.visibleObjects.Add(owner.objConfirmButton);
      }

      public override void OnConfirmButtonClicked()
      {
         AudioManager.instance.PlaySound("sfx_item_discard");
         this.owner.OnDiscardAllConfirmed();
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }
   }

   /// <summary>
   /// Lets the player pick how many of a stack to discard, from 1 up to the whole stack, and
   /// discards that many.
   /// </summary>
   private class DiscardMultiple : ItemInfoPopup.MainState
   {
      private int currentCount;
      private UniTextBox countText;
      private UniTextBox sellValueText;

      public DiscardMultiple(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objBackButton);
         this.visibleObjects.Add(this.owner.objConfirmButton);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         this.visibleObjects.Add(this.owner.objConfirmDiscardMultiText);
         this.visibleObjects.Add(this.owner.objMultipleSelector);
         this.visibleObjects.Add(this.owner.objTitleItemName);
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            this.visibleObjects.Add(this.owner.objSellValue);
         else
            this.visibleObjects.Add(this.owner.objCantSellRoot);
         return this.visibleObjects;
      }

      /// <summary>
      /// Shows "count / stack" and, for a sellable item, the total price: a price of 12 with 3
      /// chosen shows 36.
      /// </summary>
      private void UpdateStackText()
      {
         this.countText.text = this.currentCount.ToString() + " / " + ((object) this.owner.lwItem.StackCounter).ToString();
         this.countText.FormatText((string[]) null, false);
         if (!ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            return;
         this.sellValueText = this.owner.objSellValue.GetComponentInChildren<UniTextBox>();
         this.sellValueText.text = ((int) this.owner.lwItem.Price * this.currentCount).ToString();
         this.sellValueText.FormatText((string[]) null, false);
      }

      public override void InitializeBeforeIntro()
      {
         base.InitializeBeforeIntro();
         LWItemsStrings instance = LWItemsStrings.instance;
         LWItemDescription itemDescription = instance.ItemDescription(this.owner.lwItem.Prototype.id);
         UniTextBox.SetText(this.owner.objTitleItemName, itemDescription.shortDesc);
         // Starts at the whole stack; the count text is looked up each time the page is entered.
         this.currentCount = (int) this.owner.lwItem.StackCounter;
         this.countText = this.owner.objMultipleSelector.transform.FindChild("StackNumberText").GetComponent<UniTextBox>();
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            this.owner.objSellValue.transform.FindChild("GoldSymbol").gameObject.SetActive(true);
         this.UpdateStackText();
      }

      /// <summary>
      /// Passes the chosen count to the discard hook, then closes.
      /// </summary>
      public override void OnConfirmButtonClicked()
      {
         AudioManager.instance.PlaySound("sfx_item_discard");
         this.owner.OnDiscardItem(this.owner.lwItem, (int) this.currentCount);
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }

      public override void OnRightArrowClicked()
      {
         // Counts wrap around: with a stack of 5, right from 5 gives 1 and left from 1 gives 5.
         this.currentCount = this.currentCount >= (int) this.owner.lwItem.StackCounter ? 1 : this.currentCount + 1;
         this.UpdateStackText();
      }

      public override void OnLeftArrowClicked()
      {
         this.currentCount = this.currentCount <= 1 ? (int) this.owner.lwItem.StackCounter : this.currentCount - 1;
         this.UpdateStackText();
      }
   }

   /// <summary>
   /// Lets the player pick how many of a loot stack to take, capped by the room GetMaxAddableStack
   /// reports. It derives from ItemInfoLoot, so ItemInfo's fill and back-target logic apply, but it
   /// replaces the object list.
   /// </summary>
   private class TakeMultiple : ItemInfoPopup.ItemInfoLoot
   {
      private int currentCount;
      private int maxCount;
      private UniTextBox countText;
      private UniTextBox sellValueText;

      public TakeMultiple(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objBackButton);
         this.visibleObjects.Add(this.owner.objConfirmButton);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         this.visibleObjects.Add(this.owner.objItemDetails);
         this.visibleObjects.Add(this.owner.objMultipleSelector);
         this.visibleObjects.Add(this.owner.objTitleItemName);
         if (ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            this.visibleObjects.Add(this.owner.objSellValue);
         else
            this.visibleObjects.Add(this.owner.objCantSellRoot);
         return this.visibleObjects;
      }

      private void UpdateStackText()
      {
         this.countText.text = this.currentCount.ToString() + " / " + ((object) this.owner.lwItem.StackCounter).ToString();
         this.countText.FormatText((string[]) null, false);
         if (!ItemInfoPopup.ItemIsSellable(this.owner.lwItem))
            return;
         this.sellValueText = this.owner.objSellValue.GetComponentInChildren<UniTextBox>();
         this.sellValueText.text = ((int) this.owner.lwItem.Price * this.currentCount).ToString();
         this.sellValueText.FormatText((string[]) null, false);
      }

      /// <summary>
      /// Room, starting count and count text are set first; UpdateStackText runs after the base
      /// fill so the total price replaces the unit price ItemInfo writes. With 10 stacked and room
      /// for 4, the page opens at "4 / 10".
      /// </summary>
      public override void InitializeBeforeIntro()
      {
         this.maxCount = (int) LWApplication.GetInstance().CurrentPlayerState.Equipment.GetMaxAddableStack(this.owner.lwItem, this.owner.lwItem.StackCounter, true);
         this.currentCount = this.maxCount;
         this.countText = this.owner.objMultipleSelector.transform.FindChild("StackNumberText").GetComponent<UniTextBox>();
         base.InitializeBeforeIntro();
         this.UpdateStackText();
      }

      /// <summary>
      /// A count of 0, which happens when GetMaxAddableStack reported no room, closes the popup
      /// without calling the hook because the transition throws. Any other count has to be taken in
      /// full or the state throws.
      /// </summary>
      public override void OnConfirmButtonClicked()
      {
         if (this.currentCount == 0)
            this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
         if (this.owner.OnHandleItem(this.owner.lwItem, this.currentCount) != ItemInfoPopup.HandleResult.Success)
            throw new Exception("Handle item operation should have succeded!");
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }

      public override void OnRightArrowClicked()
      {
         // The bound is the smaller of stack and room: with 10 stacked and room for 4, right from
         // 4 wraps to 1 and left from 1 gives 4.
         this.currentCount = this.currentCount >= Mathf.Min((int) this.owner.lwItem.StackCounter, this.maxCount) ? 1 : this.currentCount + 1;
         this.UpdateStackText();
      }

      public override void OnLeftArrowClicked()
      {
         this.currentCount = this.currentCount <= 1 ? Mathf.Min((int) this.owner.lwItem.StackCounter, this.maxCount) : this.currentCount - 1;
         this.UpdateStackText();
      }

      /// <summary>
      /// Clears the back target that ItemInfo.OnExit has just stored, so no later page returns to
      /// this count picker.
      /// </summary>
      public override void OnExit()
      {
         base.OnExit();
         this.owner.previousPopupPage = (ItemInfoPopup.ItemInfoPopupState) null;
      }
   }

   /// <summary>
   /// Warning shown when nothing more fits; its Inventory button closes the popup and then opens
   /// the inventory.
   /// </summary>
   private class InventoryFull : ItemInfoPopup.MainState
   {
      public InventoryFull(ItemInfoPopup owner)
         : base(owner)
      {
         this.visibleObjects.Add(owner.objBackButton);
         this.visibleObjects.Add(owner.objInventoryButton);
         this.visibleObjects.Add(owner.objTitleWarning);
         this.visibleObjects.Add(owner.objWarningFrame);
         this.visibleObjects.Add(owner.objFullInventoryText);
      }

      public override void OnInventoryButtonClicked()
      {
         // The inventory is opened by Exit after the popup has finished closing, not right away.
         this.owner.OnExitAction = (Action) (() =>
         {
            Scroll.Instance.ShowContent(ScrollPageType.Inventory, (string) null, null);
            BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));
         });
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }
   }

   /// <summary>
   /// Tells the player a belt item cannot be used now; reached from Intro or from the inventory
   /// page's Use.
   /// </summary>
   private class CannotUseBeltAction : ItemInfoPopup.MainState
   {
      public CannotUseBeltAction(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objBackButton);
         this.visibleObjects.Add(this.owner.objTitleItemName);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         this.visibleObjects.Add(this.owner.objItemInfoFrameBottomBar);
         this.visibleObjects.Add(this.owner.objCannotUseBeltActionText);
         return this.visibleObjects;
      }

      public override void InitializeBeforeIntro()
      {
         base.InitializeBeforeIntro();
         LWItemsStrings instance = LWItemsStrings.instance;
         LWItemDescription itemDescription = instance.ItemDescription(this.owner.lwItem.Prototype.id);
         UniTextBox.SetText(this.owner.objTitleItemName, itemDescription.shortDesc);
         UniTextBox component = this.owner.objCannotUseBeltActionText.GetComponent<UniTextBox>();
         if (LWApplication.GetInstance().CurrentSave.ConsumablesInhibited)
            component.text = GUILocalization.Instance.Localize("POPUP_CANNOT_USE_BELT_ACTION", "You can’t use this item now!");
         else if (Book.Instance.IsBeltActionUseful(this.owner.lwItem))
            component.text = GUILocalization.Instance.Localize("POPUP_CANNOT_USE_BELT_ACTION", "You can’t use this item now!");
         else
            component.text = GUILocalization.Instance.Localize("POPUP_CANNOT_USE_BELT_ACTION", "You can’t use this item now!");
         component.FormatText((string[]) null, false);
      }
   }

   /// <summary>
   /// Animates the endurance, Kai and health bars from their values before the item was used, then
   /// closes.
   /// </summary>
   private class StatsChangeFeedback : ItemInfoPopup.MainState
   {
      private PopupSliderStat[] barRoots;
      private int updateStatsCounter;

      public StatsChangeFeedback(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override List<GameObject> GetVisibleObjects()
      {
         this.visibleObjects.Clear();
         this.visibleObjects.Add(this.owner.objTitleItemName);
         this.visibleObjects.Add(this.owner.objItemInfoFrame);
         this.visibleObjects.Add(this.owner.objItemInfoFrameBottomBar);
         this.visibleObjects.Add(this.owner.objBarsRoot);
         return this.visibleObjects;
      }

      public override void InitializeBeforeIntro()
      {
         base.InitializeBeforeIntro();
         LWItemsStrings instance = LWItemsStrings.instance;
         LWItemDescription itemDescription = instance.ItemDescription(this.owner.lwItem.Prototype.id);
         UniTextBox.SetText(this.owner.objTitleItemName, itemDescription.shortDesc);
         // Bar names and start values line up by index: endurance, Kai, vitality. Start values are
         // rounded up, so 47.2 starts at 48.
         string[] strArray = new string[3]{ "EnduranceRoot", "KaiPowerRoot", "VitalityRoot" };
         int[] numArray = new int[3]{ Mathf.CeilToInt(this.owner.prevEnduranceValue), Mathf.CeilToInt(this.owner.prevKaiPowerValue), Mathf.CeilToInt(this.owner.prevHealthValue) };
         this.barRoots = new PopupSliderStat[strArray.Length];
         for (int index = 0; index < strArray.Length; ++index)
         {
            this.barRoots[index] = this.owner.objBarsRoot.transform.FindChild(strArray[index]).GetComponent<PopupSliderStat>();
            this.barRoots[index].Init(numArray[index]);
         }
         this.updateStatsCounter = 0;
      }

      public override void OnEnter()
      {
         // Input bypass stays on for the whole animation and is turned off in OnUpdate; this page
         // has no back button.
         PageInputBypass.Instance.Enable();
         if (this.owner.lwItem.HasTag(ItemTag.Potion))
            AudioManager.instance.PlaySound("sfx_bottle_drink");
         else if (this.owner.lwItem.HasTag(ItemTag.Food))
            AudioManager.instance.PlaySound("sfx_eat_food");
         // Each bar's coroutine is hosted by GUILocalization.Instance and increments
         // updateStatsCounter when it completes. OnEnter relies on barRoots from
         // InitializeBeforeIntro, which ContentTransition calls before entering this state.
         for (int index = 0; index < this.barRoots.Length; ++index)
         {
            GUILocalization.Instance.StartCoroutine(this.barRoots[index].ChangedSliderCoroutine((Action) (() => ++this.updateStatsCounter)));
         }
      }

      /// <summary>
      /// Closes once all three coroutines have reported.
      /// </summary>
      public override void OnUpdate()
      {
         if (this.updateStatsCounter != this.barRoots.Length)
            return;
         PageInputBypass.Instance.Disable();
         this.owner.TransitionBetweenMainStates((ItemInfoPopup.ItemInfoPopupState) this, this.owner.EXIT);
      }
   }

   /// <summary>
   /// Plays a page change in two steps, exit then intro, keeping PageInputBypass enabled from
   /// OnEnter to OnExit, and enters nextState when both finish. It handles no clicks, so input
   /// during the animations is dropped.
   /// </summary>
   public class ContentTransition : ItemInfoPopup.ItemInfoPopupState
   {
      private ContentAnimationPlayer animPlayer;
      public ItemInfoPopup.ItemInfoPopupState prevState;
      public ItemInfoPopup.ItemInfoPopupState nextState;

      public ContentTransition(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override void OnEnter()
      {
         PageInputBypass.Instance.Enable();
         // After TransitionBetweenMainStates, exitObjects is a list, possibly empty, so this
         // branch runs; the exiting objects are kept in objectsToDisable to be turned off once the
         // animation ends.
         if (this.owner.exitObjects != null)
         {
            this.animPlayer = new ContentAnimationPlayer((IEnumerable<GameObject>) this.owner.exitObjects, "Exit", (Action) null, 0.0f, 1f);
            this.owner.objectsToDisable = this.owner.exitObjects;
            this.owner.exitObjects = (List<GameObject>) null;
         }
         else if (this.owner.introObjects != null)
         {
            if (this.prevState != null)
               throw new Exception("Illegal state!");
            this.nextState.InitializeBeforeIntro();
            this.animPlayer = new ContentAnimationPlayer((IEnumerable<GameObject>) this.owner.introObjects, "Intro", (Action) null, 0.0f, 1f);
            this.owner.introObjects = (List<GameObject>) null;
         }
         else
            this.animPlayer = (ContentAnimationPlayer) null;
      }

      /// <summary>
      /// Step one ends by disabling the exited objects and finalizing the old page, then starts the
      /// new page's Intro after its InitializeBeforeIntro; step two finds every hand-off field null
      /// and enters nextState.
      /// </summary>
      public override void OnUpdate()
      {
         if (this.animPlayer == null)
            throw new Exception("Illegal state!");
         if (!this.animPlayer.HasFinished())
            return;
         if (this.owner.objectsToDisable != null)
         {
            using (List<GameObject>.Enumerator enumerator = this.owner.objectsToDisable.GetEnumerator())
            {
               while (enumerator.MoveNext())
                  enumerator.Current.SetActive(false);
            }
            this.owner.objectsToDisable = (List<GameObject>) null;
         }
         if (this.prevState != null)
         {
            this.prevState.FinalizeAfterExit();
            this.prevState = (ItemInfoPopup.ItemInfoPopupState) null;
         }
         if (this.owner.introObjects != null)
         {
            this.nextState.InitializeBeforeIntro();
            this.animPlayer = new ContentAnimationPlayer((IEnumerable<GameObject>) this.owner.introObjects, "Intro", (Action) null, 0.0f, 1f);
            this.owner.introObjects = (List<GameObject>) null;
         }
         else
         {
            this.animPlayer = (ContentAnimationPlayer) null;
            throw new LWChangeStateException((LWActorState) this.nextState);
         }
      }

      public override void OnExit()
      {
         PageInputBypass.Instance.Disable();
      }
   }

   /// <summary>
   /// Final state: plays the background Exit animation, then undoes what Init and Initialize set up
   /// and destroys the popup's GameObject.
   /// </summary>
   private class Exit : ItemInfoPopup.ItemInfoPopupState
   {
      private ContentAnimationPlayer animPlayer;

      public Exit(ItemInfoPopup owner)
         : base(owner)
      {
      }

      public override void OnEnter()
      {
         AudioManager.instance.PlaySound("sfx_popup_out");
         this.animPlayer = new ContentAnimationPlayer(this.owner.objPopupBackgroundRoot, "Exit", (Action) null, 0.0f, 1f);
      }

      public override void OnUpdate()
      {
         if (!this.animPlayer.HasFinished())
            return;
         this.animPlayer = (ContentAnimationPlayer) null;
         // BookstandFsm is told the popup is hidden and rotation is unlocked before the callbacks;
         // OnExitAction runs once and is cleared, and the back handler is popped before Destroy.
         BookstandFsm.Instance.OnEvent(s => s.OnPopupHidden());
         DeviceOrientationManager.Instance.UnlockRotation();
         if (this.owner.OnItemInfoClosed != null)
            this.owner.OnItemInfoClosed();
         if (this.owner.OnExitAction != null)
         {
            this.owner.OnExitAction();
            this.owner.OnExitAction = (Action) null;
         }
         this.owner.backHandler.Pop();
         UnityEngine.Object.Destroy((UnityEngine.Object) this.owner.gameObject);
      }
   }

   /// <summary>
   /// Hook signature: the item and how many to take or use, returning a HandleResult.
   /// </summary>
   public delegate ItemInfoPopup.HandleResult HandleItemDelegate(LWItem itemToDiscard, int count);

   /// <summary>
   /// Outcome of OnHandleItem: Success closes or moves on, InventoryFull and CanOnlyTakeSome pick a
   /// loot page, and ConsumablesInhibited opens CannotUseBeltAction from the inventory page.
   /// </summary>
   public enum HandleResult
   {
      Success,
      InventoryFull,
      CanOnlyTakeSome,
      ConsumablesInhibited,
   }

   public delegate ItemInfoPopup.DiscardResult DiscardItemDelegate(LWItem itemToDiscard, int count);

   /// <summary>
   /// Only Success is defined; DiscardSingle throws on anything else.
   /// </summary>
   public enum DiscardResult
   {
      Success,
   }

   /// <summary>
   /// Page Intro opens: loot or inventory info, InventoryIsFull, TakeMultipleItems, ConfirmDiscard
   /// (single or multiple by stack size), ConfirmDiscardAll and CannotUseBeltAction.
   /// </summary>
   public enum InfoType
   {
      OpenedFromLoot,
      OpenedFromInventory,
      InventoryIsFull,
      TakeMultipleItems,
      ConfirmDiscard,
      ConfirmDiscardAll,
      BuyItem,
      SellItem,
      BuybackItem,
      CannotUseBeltAction,
   }
}
