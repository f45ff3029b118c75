/*
 * Inventory page for a merchant, run as the premium shop when opened from the main menu or as an
 * in-game shop for a merchant in the current save. InitializePage picks the merchant artwork and
 * shows the matching fixed content and first tab, and FinalizePage clears the tab data it loaded.
 * Slot and click events are forwarded to the deposit tab. A checkpoint save requested through
 * SaveCheckpointOnExit happens when the page is finalized or when the application is paused,
 * whichever comes first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MerchantPage : BaseInventoryPage
{
    /// <summary>
    /// Artwork for one merchant, looked up by name, with "DefaultIngameShop" as the fallback entry.
    /// </summary>
    [Serializable]
    public class MerchantAppearanceData
    {
        public string name;
        public UIAtlas illustrationAtlas;
        public string illustrationSpriteName;
        public UIAtlas gearIconAtlas;
        public string gearIconSpriteName;
    }

    /// <summary>
    /// Expected input of InitializePage; fromMainMenu selects the premium shop.
    /// </summary>
    public class InputData
    {
        public string merchantName;
        public bool fromMainMenu;
    }

    public UISprite gearIconSprite;
    public UISprite illustrationSprite;
    public List<MerchantAppearanceData> merchantsAppearanceData;
    public MerchantFixedContent fixedContentRoot;
    public MerchantTabContent tabContentRoot;

    /// <summary>
    /// Set by SaveCheckpointOnExit and cleared after FinalizePage or a pause, so a requested save
    /// runs once.
    /// </summary>
    private bool saveCheckpoint;
    private InputData inputData;
    private Action<object> outputDelegate;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.Merchant;
    }

    public override void InitializePage(object inputData, Action<object> outputDelegate)
    {
        this.outputDelegate = outputDelegate;
        // The input must be an InputData, since merchantName is read from it right away.
        this.inputData = inputData as InputData;

        saveCheckpoint = false;
        MerchantAppearanceData data = merchantsAppearanceData.Find(d => d.name == this.inputData.merchantName);
        // Falls back to the default appearance, so that entry must exist in
        // merchantsAppearanceData.
        if (data == null) {
            data = merchantsAppearanceData.Find(d => d.name == "DefaultIngameShop");
        }

        gearIconSprite.atlas = data.gearIconAtlas;
        gearIconSprite.spriteName = data.gearIconSpriteName;
        gearIconSprite.MakePixelPerfect();

        illustrationSprite.atlas = data.illustrationAtlas;
        illustrationSprite.spriteName = data.illustrationSpriteName;
        illustrationSprite.MakePixelPerfect();

        MerchantIngameShop shop = fixedContentRoot.ingameShopRoot.GetComponent<MerchantIngameShop>();

        // Premium: the tab appears without animation. In-game: all in-game tabs load the merchant,
        // the buy tab appears without animation with its button preselected, and a timed event
        // starts that FinalizePage ends.
        if (this.inputData.fromMainMenu)
        {
            tabContentRoot.InitPremiumMerchantData();
            fixedContentRoot.SetDisplayedContent(fixedContentRoot.premiumShopRoot);
            StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.premiumShop, true));
        }
        else
        {
            Merchant currentMerchant = LWApplication.GetInstance().CurrentSave.GetMerchant(this.inputData.merchantName);
            tabContentRoot.InitIngameMerchantData(currentMerchant);
            fixedContentRoot.SetDisplayedContent(fixedContentRoot.ingameShopRoot);
            StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.ingameBuy, true));
            shop.buyButton.GetComponent<OptionButton>().ForceSelected(true);

            Flurry.BeginTimedEvent("PAGE_MERCHANT", new string[] { "node", Book.Instance.GetCurrentNodeLongId(), "merchant", currentMerchant.name });
        }
    }

    /// <summary>
    /// Clears whichever tab data InitializePage loaded; the save runs as a coroutine on
    /// Book.Instance, so it does not depend on this page's object staying active.
    /// </summary>
    public override void FinalizePage()
    {
        if (inputData.fromMainMenu)
        {
            tabContentRoot.ClearPremiumMerchantData();
        }
        else
        {
            Flurry.EndTimedEvent("PAGE_MERCHANT", new string[] { });
            tabContentRoot.ClearIngameMerchantData();
            if (saveCheckpoint)
            {
                Book.Instance.StartCoroutine(SaveCheckpointNextFrame());
            }
        }

        saveCheckpoint = false;
    }

    public override bool CanBeRestored()
    {
        return false;
    }

    /// <summary>
    /// Reports null to the caller before restoring the previous scroll content.
    /// </summary>
    public override void FocusLost()
    {
        if (outputDelegate != null)
        {
            outputDelegate(null);
        }

        Scroll.Instance.RestorePreviousContent();
    }

    public override void PlayExitAnimation(OnAnimationEnded onEnded)
    {
        tabContentRoot.OnExitAnimation();
        base.PlayExitAnimation(onEnded);
    }

    /// <summary>
    /// Reports success without touching the item; this page never handles or discards slots.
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

    /// <summary>
    /// Selection, drag, drop and query calls all go to the deposit tab.
    /// </summary>
    public override void SlotSelected(InventorySlot slot)
    {
        tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().SlotSelected(slot);
    }

    public override void SlotDraggedStart(InventorySlot slot)
    {
        tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().SlotDraggedStart(slot);
    }

    public override void SlotDraggedEnd(InventorySlot slot)
    {
        tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().SlotDraggedEnd(slot);
    }

    public override void PerformDrop(InventorySlot source, GameObject destObj)
    {
        tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().PerformDrop(source, destObj);
    }

    public override bool IsSelected(InventorySlot slot)
    {
        return tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().IsSelected(slot);
    }

    public override bool IsCurrentBag(ItemContainerSlot slot)
    {
        return tabContentRoot.ingameDeposit.GetComponent<IngameDepositTab>().IsCurrentBag(slot);
    }

    public void SaveCheckpointOnExit()
    {
        saveCheckpoint = true;
    }

    protected override void WillPlayExitAnimation()
    {
        tabContentRoot.WillPlayExitAnimation();
    }

    protected void Awake()
    {
        base.Awake();

        MerchantIngameShop shop = fixedContentRoot.ingameShopRoot.GetComponent<MerchantIngameShop>();

        // Each tab button switches the tab content with its animation.
        UIEventListener listener_1 = UIEventListener.Get(shop.buyButton);
        listener_1.onClick = OnBuyButtonClicked;

        UIEventListener listener_2 = UIEventListener.Get(shop.depositButton);
        listener_2.onClick = OnDepositButtonClicked;

        UIEventListener listener_3 = UIEventListener.Get(shop.sellButton);
        listener_3.onClick = OnSellButtonClicked;

        UIEventListener listener_4 = UIEventListener.Get(shop.upgradeButton);
        listener_4.onClick = OnUpgradeButtonClicked;
    }

    protected void Start()
    {
        base.Start();

        itemInfoPopupPrefab = BookResourceManager.GetPopupPrefab(PopupType.ItemInfoPopup);
    }

    /// <summary>
    /// On pause a requested save happens at once, and clearing the flag keeps FinalizePage from
    /// saving again.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (saveCheckpoint)
            {
                LWApplication.GetInstance().CurrentGame.SaveCheckpoint();
            }

            saveCheckpoint = false;
        }
    }

    /// <summary>
    /// Page clicks reach the deposit tab through DispatchClick.
    /// </summary>
    private void OnClick()
    {
        tabContentRoot.DispatchClick();
    }

    private void OnBuyButtonClicked(GameObject sender)
    {
        StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.ingameBuy));
    }

    private void OnDepositButtonClicked(GameObject sender)
    {
        StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.ingameDeposit));
    }

    private void OnSellButtonClicked(GameObject sender)
    {
        StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.ingameSell));
    }

    private void OnUpgradeButtonClicked(GameObject sender)
    {
        StartCoroutine(tabContentRoot.SetDisplayedContent(tabContentRoot.ingameUpgrade));
    }

    /// <summary>
    /// Lets one frame pass with the busy icon on before the save runs.
    /// </summary>
    private IEnumerator SaveCheckpointNextFrame()
    {
        BookGuiManager.Instance.SetBusyIcon(true);
        yield return null;
        LWApplication.GetInstance().CurrentGame.SaveCheckpoint();
        BookGuiManager.Instance.SetBusyIcon(false);
    }
}
