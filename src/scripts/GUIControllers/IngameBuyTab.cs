/*
 * Fills a merchant's buy list with one list element per on-sale item and runs the rest and
 * purchase flows started from it. InitMerchantData stores the merchant that the rest and purchase
 * handlers later read, so it must run before those handlers fire; ClearMerchantData empties the
 * list and drops that reference. Resting runs as two coroutines chained through popup callbacks:
 * the first fades a shade in, refills health, kai power and endurance, and shows a second rest
 * popup, and that popup's exit callback starts the fade-out. A click on an item stores its element
 * and item so the buy popup's purchase callback can act on them.
 */
using UnityEngine;
using System.Collections;

public class IngameBuyTab : MonoBehaviour 
{
    public GameObject  restButton;
    public UniTextBox  restPriceLabel;
    public GameObject  itemsListRoot;
    public GameObject  restShadePrefab;

	private Merchant     currentMerchant;

	/// <summary>
	/// Set by OnItemClicked and read by OnItemPurchased, so they always describe the item whose buy
	/// popup was opened last.
	/// </summary>
	private ShopItemBuy  transactionItem;
	private Transform	 transactionItemTr;
    /// <summary>
    /// Created in RestCoroutineIn and faded out and destroyed in RestCoroutineOut, so it exists
    /// only between those two coroutines.
    /// </summary>
    private GameObject restShadeRoot;

    public void InitMerchantData(Merchant m)
    {
        currentMerchant = m;

        restPriceLabel.text = m.RestPrice.ToString("D");
        restPriceLabel.FormatText();

        ShopItemList listScrollContent = itemsListRoot.GetComponent<ShopItemList>();
        listScrollContent.Init();

        GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementTrade);
        bool isFirstItem = true;

        foreach (ShopItemBuy shopItem in m.OnSaleItems())
        {
            GameObject newListElement = Instantiate(listElementPrefab) as GameObject;
            newListElement.name = shopItem.Id;

            ShopItemListElement listElement = newListElement.GetComponent<ShopItemListElement>();
            listElement.SetShopItem(shopItem);
            // Only the first element gets the decoration, because isFirstItem is cleared after the
            // first pass.
            listElement.ShowFirstElementDecoration(isFirstItem);
            isFirstItem = false;

            // OnItemClicked finds the element through the button's parent, so the action button
            // must be a direct child of the element's object.
            UIEventListener.Get(listElement.actionButton.gameObject).onClick = OnItemClicked;

            listScrollContent.Add(newListElement.transform);
        }
    }

    public void ClearMerchantData()
    {
        ShopItemList listScrollContent = itemsListRoot.GetComponent<ShopItemList>();

        Transform[] removedItems = listScrollContent.RemoveAll();

        foreach (Transform item in removedItems)
        {
            // Destroy takes effect at the end of the frame, so the element is deactivated first to
            // hide it at once.
            item.gameObject.SetActive(false);

            GameObject.Destroy(item.gameObject);
        }

        currentMerchant = null;
    }

    private void Awake()
    {
        UIEventListener restListener = UIEventListener.Get(restButton);

        restListener.onClick = OnRestButtonClicked;
    }

    private void OnRestButtonClicked(GameObject sender)
    {
        // Shows an info popup instead of the rest popup when resting would change nothing.
        if (!Book.Instance.IsRestUseful())
            BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup, GUILocalization.Instance.Localize("TEXT_REST", "Rest"), GUILocalization.Instance.Localize("RESTMERCHANT_NOT_NEEDED", "You feel totally rested already."), null, null, null, default(Vector3));
        else
            BookstandFsm.Instance.ShowRestPopup(currentMerchant, OnPopupRestButtonClicked, true);
    }

    private void OnPopupRestButtonClicked()
    {
		StartCoroutine(RestCoroutineIn());
    }

	private IEnumerator RestCoroutineIn()
	{
        Flurry.LogEvent("MERCHANT_REST", new [] { "node", 
                                                  Book.Instance.GetCurrentNodeLongId(),
                                                  "merchant", currentMerchant.name });

        AudioManager.instance.StopMusic();

        Registry settings = LWApplication.GetInstance().Settings;
        float fadeTime = settings.GetFloat("Book/Rest/FadeTime", 0f);
        float blackTime = settings.GetFloat("Book/Rest/BlackTime", 0f);

        // Input is bypassed during the fade-in and the black wait, and re-enabled before the
        // second rest popup appears.
        PageInputBypass.Instance.Enable();

        restShadeRoot = Object.Instantiate(restShadePrefab) as GameObject;

        // Passes the reciprocal of the configured fade time, so a fade time of 0.5 passes 2.
        ContentAnimationPlayer player = new ContentAnimationPlayer(restShadeRoot, "FadeIn", null, 0.0f, 1.0f / fadeTime);

        while (!player.HasFinished())
            yield return null;

        PlayerState ps = LWApplication.GetInstance().CurrentPlayerState;
        ps.Health.Refresh(true);
        ps.KaiPower.Refresh(true);
        ps.Endurance.Refresh(true);

        AudioManager.instance.PlaySound("sfx_vendor_rest");

        // The screen stays covered by the shade for blackTime seconds after the stats refill.
        yield return new WaitForSeconds(blackTime);

        PageInputBypass.Instance.Disable();

        BookstandFsm.Instance.ShowRestPopup(null, OnRestExit, false);
	}

    private void OnRestExit()
    {
		StartCoroutine(RestCoroutineOut());
    }

	private IEnumerator RestCoroutineOut()
	{
        AudioManager.instance.PlayBookMusic(AudioManager.BookMusic.Story);
        
        PageInputBypass.Instance.Enable();

        Registry settings = LWApplication.GetInstance().Settings;
        float fadeTime = settings.GetFloat("Book/Rest/FadeTime", 0f);

        ContentAnimationPlayer player = new ContentAnimationPlayer(restShadeRoot, "FadeOut", null, 0.0f, 1.0f / fadeTime);

        while (!player.HasFinished())
            yield return null;
        
        Destroy(restShadeRoot);

        PageInputBypass.Instance.Disable();

        // Resting is saved through the MerchantPage above this object once the shade is gone.
        gameObject.GetComponentInAncestors<MerchantPage>().SaveCheckpointOnExit();
	}

    private void OnItemClicked(GameObject sender)
    {
		// The clicked object is the action button, so its parent is the list element that holds
		// the item.
		transactionItemTr = sender.transform.parent;
		transactionItem = transactionItemTr.GetComponent<ShopItemListElement>().GetShopItem() as ShopItemBuy;

        BookstandFsm.Instance.ShowBuyItemPopup(transactionItem, OnItemPurchased, OnInventoryButtonClicked);
	}

    private void OnItemPurchased()
    {
        Flurry.LogEvent("MERCHANT_PURCHASE", new [] { "node", 
                                                      Book.Instance.GetCurrentNodeLongId(),
                                                      "merchant", currentMerchant.name,
                                                      "item", transactionItem.Item.Name });

        // Unique items leave both the on-screen list and the merchant's sale list; other items
        // stay for sale.
        if (transactionItem.IsUnique)
        {
            ShopItemList listScrollContent = itemsListRoot.GetComponent<ShopItemList>();
            
            listScrollContent.Remove(transactionItemTr);
            
            transactionItemTr.gameObject.SetActive(false);
            
            GameObject.Destroy(transactionItemTr.gameObject);

            currentMerchant.RemoveOnSaleItem(transactionItem);

            // The removed element may have been the first one, so the new first element gets the
            // decoration.
            if (listScrollContent.Count > 0)
                listScrollContent.GetElementAt(0).GetComponent<ShopItemListElement>().ShowFirstElementDecoration(true);

            listScrollContent.FixRootPosition();
        }


        LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        LWItem item = transactionItem.Item;


        // Buying arrows while a crossbow is equipped, or knives while a scabbard is equipped,
        // triggers an ammo level fix on the ranged weapon.
        if ((item.HasTag(ItemTag.Arrow) && equipment.RangedWeapon.HasTag(ItemTag.CrossBow))
            ||
            (item.HasTag(ItemTag.Knife) && equipment.RangedWeapon.HasTag(ItemTag.Scabbard)))
        {
            equipment.FixRangedWeaponAmmoLevel(false);
        }

        gameObject.GetComponentInAncestors<MerchantPage>().SaveCheckpointOnExit();
	}

	private void OnInventoryButtonClicked()
    {
        Scroll.Instance.ShowContent(ScrollPageType.Inventory);
	}
}
