/*
 * Popup that charges the merchant's rest price. SetBeforeRest stores the merchant and shows the
 * price. A click on the purchase button deducts gold and dismisses with Yes. If gold is short, an
 * animated sequence replaces the price and button with a no-money message instead. SetAfterRest
 * hides the purchase controls and shows the post-rest text.
 */
using UnityEngine;
using System.Collections;

public class RestPopupController : PopupController
{
	public GameObject purchaseButton;
	public GameObject priceRoot;
	public UniTextBox priceLabel;

	private Merchant currentMerchant;
	private int price;
	private bool allowPurchaseOnVirtualClick;

	void Awake()
	{
		base.Awake();
		UIEventListener.Get(purchaseButton).onClick = (go) => OnPurchaseButtonClicked(true);
	}
	
	public void SetBeforeRest(Merchant m)
	{
		allowPurchaseOnVirtualClick = true;

		currentMerchant = m;
		price = currentMerchant.RestPrice;
		// "D" prints the integer with no separators, so a price of 1500 shows as 1500.
		priceLabel.text = price.ToString("D");
		priceLabel.FormatText();
	}

	public void SetAfterRest()
	{
		allowPurchaseOnVirtualClick = false;

		purchaseButton.SetActive(false);
		priceRoot.SetActive(false);
		SetMessage(GUILocalization.Instance.Localize("REST_OVER", "You open your eyes, feeling reinvigorated and ready to get back to your quest. Time is of the essence and you can't waste any!"));
	}

	void OnPurchaseButtonClicked(bool playSound)
	{
		var equip = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		// Equal gold is enough: with 20 gold and a price of 20 the rest is bought, leaving 0.
		if (equip.Gold < price)
		{
			// not enough money
			allowPurchaseOnVirtualClick = false;
			if (playSound) {
				AudioManager.instance.PlaySound("sfx_paper_select");
			}
			StartCoroutine(NotEnoughMoney());
		}
		else
		{
			if (playSound) {
				AudioManager.instance.PlaySound("sfx_item_money");
			}
			equip.Gold -= price;
			Dismiss(PopupController.StandardButton.Yes);
		}
	}

	IEnumerator NotEnoughMoney()
	{
		// Input is blocked for the whole swap and released only after the new message's intro
		// finishes.
		PageInputBypass.Instance.Enable();
		var player = new ContentAnimationPlayer(
			new GameObject[] {
				purchaseButton,
				objMessageLabel.gameObject,
				priceRoot,
			},
			"Exit");
		while (!player.HasFinished()) yield return null;

		purchaseButton.SetActive(false);
		priceRoot.SetActive(false);
		SetMessage(GUILocalization.Instance.Localize("REST_NO_MONEY", "You don't have enough money to sleep here..."));

		player = new ContentAnimationPlayer(objMessageLabel.gameObject, "Intro");
		while (!player.HasFinished()) yield return null;
		PageInputBypass.Instance.Disable();
	}
}
