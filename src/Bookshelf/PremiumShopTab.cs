/*
 * Drives the premium shop tab. While enabled it registers as the bookshelf manager's delegate,
 * asks for product data once the scroll's content transition ends, and reacts to the manager's
 * callbacks. A UIConfigurationSwitcher moves between three views: a loading message, the product
 * list and an error panel. Each view has enter and exit animations that call their completion
 * callback when done. Product, purchase and restore callbacks rebuild the button list or switch
 * back to the list view, and failures are reported in popups.
 */
using UnityEngine;
using System;

public class PremiumShopTab : MonoBehaviour, BookshelfManagerDelegate
{
	public GameObject messageRoot;
	public GameObject loadingRoot;
	public GameObject itemsList;
	public GameObject errorRoot;
	public GameObject buttonPrefab;
	public GameObject restorePurchasesRoot;
	public UniTextBox errorLabel;
	public float separationWithButton;
	public float separationWithoutButton;

	private ShopItemList productList;
	private UIConfigurationSwitcher uiSwitcher;
	private int connectionUI, listUI, errorUI;
	private bool isDelegateSet;
	
	public void InitMerchantData()
	{
	}
	
	public void ClearMerchantData()
	{
	}
	
	/// <summary>
	/// Detaches from the bookshelf manager before exiting, and clears isDelegateSet so OnDisable
	/// does not reset the delegate a second time. It then stops pending view switches and skips any
	/// child animation still playing.
	/// </summary>
	public void WillPlayExitAnimation()
	{
		BookshelfManager.Instance.ResetDelegate(this);
		isDelegateSet = false;
		uiSwitcher.StopAllTransitions();
		
		// clear transitioning state of animations
		var anims = gameObject.GetComponentsInChildren<ContentAnimation>();
		for (int i=0; i<anims.Length; ++i) {
			var anim = anims[i];
			if (anim.IsPlaying()) {
				anim.SkipCurrentAnimation();
			}
		}
	}

	void Awake()
	{
		productList = itemsList.GetComponent<ShopItemList>();
		productList.Init();
		
		restorePurchasesRoot.SetActive(false);
		// Index [0] requires at least one BookGuiButton under the root; the true argument finds it
		// even though the root was just deactivated.
		var restoreButton = restorePurchasesRoot.GetComponentsInChildren<BookGuiButton>(true)[0];
		var restoreButtonListener = UIEventListener.Get(restoreButton.gameObject);
		restoreButtonListener.onClick = OnRestorePurchasesClicked;
		
		// Each AddConfiguration returns an id later passed to SwitchToConfiguration. The enter and
		// exit actions receive a callback c that they call once their animation completes.
		uiSwitcher = new UIConfigurationSwitcher();
		connectionUI = uiSwitcher.AddConfiguration(
			enter: (Action c) =>
			{
				restoreButton.Disable();
				
				messageRoot.SetActive(true);
				loadingRoot.GetComponent<ContentAnimation>().PlayAnimation("Rotate");
				new ContentAnimationPlayer(messageRoot, "Intro", c, speed:2f);
			},
			exit: (Action c) =>
			{
				loadingRoot.GetComponent<ContentAnimation>().StopCurrentAnimation();
				// The root is deactivated only after the exit animation ends, and only then does c
				// let the switcher continue.
				new ContentAnimationPlayer(messageRoot, "Exit", () =>
					{
						messageRoot.SetActive(false);
						c();
					},
					speed:2f);
			});
		listUI = uiSwitcher.AddConfiguration(
			enter: (Action c) =>
			{
				itemsList.SetActive(true);
				new ContentAnimationPlayer(itemsList, "Intro", () => {
						// Restore is enabled only once the list is fully shown; the loading and
						// error views disable it on entry.
						restoreButton.Enable();
						c();
					},
					speed:2f);
			},
			exit: (Action c) =>
			{
				new ContentAnimationPlayer(itemsList, "Exit", () =>
					{
						itemsList.SetActive(false);
						c();
					},
					speed:2f);
			});
		errorUI = uiSwitcher.AddConfiguration(
			enter: (Action c) =>
			{
				restoreButton.Disable();

				errorRoot.SetActive(true);
				new ContentAnimationPlayer(errorRoot, "Intro", c, speed:2f);
			},
			exit: (Action c) =>
			{
				new ContentAnimationPlayer(errorRoot, "Exit", () =>
					{
						errorRoot.SetActive(false);
						c();
					},
					speed:2f);
			});
	}
	
	void OnEnable()
	{
		// Registration comes first so no manager callback is missed, while the product request
		// waits for the scroll transition to end.
		BookshelfManager.Instance.SetDelegate(this);
		isDelegateSet = true;
		
		Scroll.Instance.CallWhenContentTransitionEnded(() =>
			{
				// The loading view appears only if the tab is still active when the transition
				// ends and RequestProductsData returns true.
				if (gameObject.activeSelf && BookshelfManager.Instance.RequestProductsData()) {
					uiSwitcher.SwitchToConfiguration(connectionUI);
				}
			});
		
		Flurry.BeginTimedEvent("BOOKSHELF_FULL_PAGE");
	}
	
	void OnDisable()
	{
		Flurry.EndTimedEvent("BOOKSHELF_FULL_PAGE");

		if (isDelegateSet) {
			BookshelfManager.Instance.ResetDelegate(this);
			isDelegateSet = false;
		}
	}

	private void ShowErrorMessage(string msg, params string[] args)
	{
		// msg is used as a composite format string filled from args. With no args, as in
		// BookshelfProductDataRequestCompleted, any brace placeholder in it makes string.Format
		// throw.
		errorLabel.text = string.Format(msg, args);
		errorLabel.FormatText();
		uiSwitcher.SwitchToConfiguration(errorUI);
	}
	
	#region Delegate
	
	public void BookshelfProductListUpdated(BookshelfManager bookshelfManager)
	{
		// destroy previous buttons
		var oldButtons = productList.RemoveAll();
		foreach (var button in oldButtons){
			Destroy(button.gameObject);
		}
		
		// add new buttons
		var bookshelfProducts = bookshelfManager.GetProducts();
		foreach (BookshelfProduct product in bookshelfProducts) {
			var button = BookshelfButton.CreateButton(buttonPrefab, product, PurchaseProduct);
			// Reserved space is the button height plus the gap for its kind: for example, height
			// 80 with a button and separationWithButton 10 reserves 90.
			productList.Add(button.transform, button.height + (button.hasButton ? separationWithButton : separationWithoutButton));
			button.gameObject.SetLayerRecursively(itemsList.layer);
		}
	}
	
	private void PurchaseProduct(BookshelfProduct product)
	{
		// Checks run in order: a missing prerequisite wins first, then a required app update, and
		// only otherwise a purchase confirmation.
		if (product.purchaseBlockedByPrerequisite) {
			BookstandFsm.Instance.ShowSimplePopup(
				PopupType.InfoPopup,
				GUILocalization.Instance.Localize("BOOKSHELF_ACT_LOCKED_TITLE", "Act Locked"),
				GUILocalization.Instance.Localize("BOOKSHELF_ACT_LOCKED_MESSAGE", "In order to buy this act, you need to buy all previous acts first.")
			);
		}
		else if (product.updateIsRequiredToPlay) {
			BookstandFsm.Instance.ShowUpgradeAppPopup(
				GUILocalization.Instance.Localize("BOOKSHELF_UPDATE_REQUIRED_TITLE", "Update Required"),
				GUILocalization.Instance.Localize("BOOKSHELF_UPDATE_REQUIRED_MESSAGE", "In order to buy this act, you need to update this App."),
				() => BookshelfManager.LaunchAppStore()
			);
		}
		else {
			BookstandFsm.Instance.ShowSimplePopup(
				PopupType.ConfirmPopup,
				GUILocalization.Instance.Localize("PREMIUM_SHOP_NAME", "Bookshelf"),
				product.description,
				() =>
				{
					// The loading view goes up before Purchase, and
					// BookshelfProductPurchaseCompleted later switches back to the list.
					uiSwitcher.SwitchToConfiguration(connectionUI);
					product.Purchase();
				}
			);
		}
	}

	public void BookshelfProductDataRequestCompleted(BookshelfManager bookshelfManager, string msg)
	{
		// Null means success; any non-null message, even an empty one, is shown as an error.
		if (msg != null) {
			ShowErrorMessage(msg);
		} else {
			uiSwitcher.SwitchToConfiguration(listUI);
		}
	}

	public void BookshelfProductPurchaseCompleted(BookshelfManager bookshelfManager, bool userCanceled, string msg)
	{
		// A cancelled purchase gets no popup even when a message is present, and in every case the
		// view returns to the list.
		if (msg != null && !userCanceled) {
			BookstandFsm.Instance.ShowSimplePopup(
				PopupType.InfoPopup,
				GUILocalization.Instance.Localize("BOOKSHELF_PURCHASE_ERROR_TITLE", "Purchase Failed"),
				string.Format(GUILocalization.Instance.Localize("BOOKSHELF_PURCHASE_ERROR_MESSAGE", "Your purchase could not be completed. Error message is '{0}'."), msg)
			);
		} 
		uiSwitcher.SwitchToConfiguration(listUI);
	}
	
	#endregion
	
	#region Restore Purchases
	
	private void OnRestorePurchasesClicked(GameObject sender)
	{
		// The loading view is shown while restoring, and BookshelfRestorePurchaseCompleted returns
		// to the list whether the restore succeeded or failed.
		uiSwitcher.SwitchToConfiguration(connectionUI);
		BookshelfManager.Instance.RestorePurchases();
	}
	
	public void BookshelfRestorePurchaseCompleted(BookshelfManager bookshelfManager, string msg)
	{
		if (msg != null) {
			BookstandFsm.Instance.ShowSimplePopup(
				PopupType.InfoPopup,
				GUILocalization.Instance.Localize("BOOKSHELF_RESTORE_ERROR_TITLE", "Error"),
				string.Format(GUILocalization.Instance.Localize("BOOKSHELF_RESTORE_ERROR_MESSAGE", "The Restore Purchases operation could not be completed. Error message is '{0}'."), msg)
			);
		}
		uiSwitcher.SwitchToConfiguration(listUI);
	}

	#endregion
}
