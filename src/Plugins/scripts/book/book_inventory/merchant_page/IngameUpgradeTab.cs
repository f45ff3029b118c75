/*
 * Lists the player's equipped and inventory items that can be upgraded or need repair, and opens
 * the matching popup on a click. InitMerchantData must come first: it stores the merchant and the
 * ShopItemList that FillList and ClearList use, and OnEnable rebuilds only once a merchant is set.
 * listedItems maps each list element to its item and is emptied together with the list. After a
 * popup reports a change, the list is rebuilt and the parent MerchantPage is told to save a
 * checkpoint on exit.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The merchant's upgrade tab: lists the player's items that can be upgraded or need repairs,
/// and opens the upgrade or repair popup when one is clicked.
/// </summary>
public class IngameUpgradeTab : MonoBehaviour {

	public GameObject itemsListRoot;

	private ShopItemList shopItemsList;
	private Merchant currentMerchant;
	/// <summary>
	/// Keys are element roots, and OnItemClicked looks up the clicked button's parent, so the
	/// action button must sit directly under its element.
	/// </summary>
	private Dictionary<Transform, LWItem> listedItems = new Dictionary<Transform, LWItem>();

	public void InitMerchantData(Merchant m) {
		currentMerchant = m;
		shopItemsList = itemsListRoot.GetComponent<ShopItemList>();
		shopItemsList.Init();
		FillList();
	}

	public void ClearMerchantData() {
		ClearList();
		currentMerchant = null;
	}

	private void OnEnable() {
		if (currentMerchant != null) {
			// Items may have been bought, sold, upgraded or damaged since the list was made
			ClearList();
			FillList();
		}
	}

	private void FillList() {
		GameObject listElementPrefab = BookResourceManager.GetItemListElementPrefab(ItemListTypeEnum.IngameShopListElementUpgrade);
		LWEquipment eq = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		bool isFirstItem = true;

		List<LWItem> items = new List<LWItem>();
		items.Add(eq.Outfit);
		items.Add(eq.MainWeapon);
		items.Add(eq.SecondaryWeapon);
		items.Add(eq.RangedWeapon);
		items.AddRange(eq.BrowseInventoryItems(false, false));

		foreach (LWItem item in items) {
			// Empty equipment slots give null.
			if (item == null || (!item.IsUpgradable && !item.NeedsRepair)) {
				continue;
			}

			GameObject newListElement = Instantiate(listElementPrefab) as GameObject;
			newListElement.name = item.Name;
			ItemListElement cmp = newListElement.GetComponent<ItemListElement>();
			cmp.SetElementIcon(item.IconAtlasBlot, item.IconAtlasPressed, item.IconName);
			cmp.SetElementName(LWItemsStrings.instance.ItemDescription(item.Prototype.id).shortDesc);
			cmp.SetDurability(item.GetDurabilityStep());
			// The decoration goes to the first element actually listed: if the outfit is skipped,
			// the main weapon gets it.
			cmp.ShowFirstElementDecoration(isFirstItem);
			isFirstItem = false;
			UIEventListener.Get(cmp.actionButton.gameObject).onClick = OnItemClicked;

			listedItems.Add(newListElement.transform, item);
			shopItemsList.Add(newListElement.transform);
		}
	}

	private void ClearList() {
		Transform[] tChildren = shopItemsList.RemoveAll();
		foreach (Transform tChild in tChildren) {
			// Destroy takes effect at frame end, so deactivating hides the element at once.
			tChild.gameObject.SetActive(false);
			Destroy(tChild.gameObject);
		}
		listedItems.Clear();
	}

	private void OnItemClicked(GameObject sender) {
		LWItem item = listedItems[sender.transform.parent];
		// Repair takes precedence over upgrade when an item needs it.
		if (item.NeedsRepair) {
			BookstandFsm.Instance.ShowRepairItemPopup(currentMerchant, item, OnItemChanged, null);
		} else {
			BookstandFsm.Instance.ShowUpgradeItemPopup(currentMerchant, item, item.GetNextItemUpgrade(), OnItemChanged, null);
		}
	}

	private void OnItemChanged() {
		ClearList();
		FillList();
		ExtensionMethods.GetComponentInAncestors<MerchantPage>(gameObject).SaveCheckpointOnExit();
	}
}
