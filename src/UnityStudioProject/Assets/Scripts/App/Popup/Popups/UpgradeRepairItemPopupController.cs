/*
 * Confirmation popup that asks whether to repair or upgrade an item at a merchant. SetItem fills
 * the title, message, icon and button sprite. SetMerchant must also be called before the button is
 * pressed, because the action coroutines log currentMerchant.name. The button handler checks gold,
 * plus crafting materials for upgrades, and then starts DoRepair or DoUpgrade, which charge, apply
 * the change and dismiss with Yes. On a shortfall it starts NotEnoughMoney, which swaps the
 * message, disables the button and leaves the popup open.
 */
using UnityEngine;

public class UpgradeRepairItemPopupController : PopupController 
{
	public enum ActionType
	{
		Upgrade,
		Repair
	}
	
	public UISprite itemIconSprite;
	public GameObject upgradeRepairButton;
	public string upgradeSpriteName;
	public string repairSpriteName;

	private ActionType 	actionType;
	private Merchant	currentMerchant;
	private LWItem		item;
	private LWItemUpgrade	upgradeData;
	/// <summary>
	/// Set true by SetItem and cleared whenever an attempt fails for lack of gold or materials.
	/// </summary>
	private bool		allowPurchaseOnVirtualClick;
	
	public void SetMerchant(Merchant m)
	{
		currentMerchant = m;
	}
	
	/// <summary>
	/// u is needed for Upgrade, since UpgradeItem and DoUpgrade iterate its craftItems; Repair
	/// ignores it.
	/// </summary>
	public void SetItem(LWItem i, ActionType t, LWItemUpgrade u = null)
	{
		upgradeData = u;
		actionType = t;
		
		item = i;
		
		LWItemDescription desc = LWItemsStrings.instance.ItemDescription(item.Prototype.id);
		
		SetTitle(desc.shortDesc, false);
		
		string message = string.Empty;
		
		switch (actionType)
		{
		case ActionType.Repair:
			{
				// Items that are neither weapons nor outfits show 0/0.
				int durability = 0;
				int maxDurability = 0;
				
				if (item is LWWeapon)
				{
					// Rounded because the {0:D} format accepts only integers; for example, a
					// durability of 47.6 shows as 48.
					durability = Mathf.RoundToInt((item as LWWeapon).Durability);
					maxDurability = Mathf.RoundToInt((item as LWWeapon).MaxDurability);
					
				}
				else if (item is LWOutfit)
				{
					durability = Mathf.RoundToInt((item as LWOutfit).Durability);
					maxDurability = Mathf.RoundToInt((item as LWOutfit).MaxDurability);	
				}
				
				string durabilityMessage = string.Format(GUILocalization.Instance.Localize("SHOP_UPGRADE_DURABILITY", "Durability: {0:D}/{1:D}."), durability, maxDurability);
				
				string repairMessage = string.Format(GUILocalization.Instance.Localize("REPAIR_POPUP_MSG", "Do you really want to repair this item for {0:D} Gold Crowns?"), item.RepairPrice);
		
				message = string.Format("{0}\n{1}", durabilityMessage, repairMessage);
				
				break;
			}
		case ActionType.Upgrade:
			{
				message = string.Format(GUILocalization.Instance.Localize("UPGRADE_POPUP_MSG", "Do you really want to upgrade this item for {0:D} Gold Crowns?"), item.UpgradePrice);
				break;
			}
		}
		
		SetMessage(message);
		
		itemIconSprite.atlas = item.Prototype.IconAtlasBlot;
		itemIconSprite.spriteName = item.Prototype.iconName;
		// Resizes the sprite to the icon's native pixel size after the sprite is swapped.
		itemIconSprite.MakePixelPerfect();
		
		string buttonFgSprite = string.Empty;
		
		switch (actionType)
		{
		case ActionType.Repair:
			{
				buttonFgSprite = repairSpriteName;
				break;
			}
		case ActionType.Upgrade:
			{
				buttonFgSprite = upgradeSpriteName;
				break;
			}
		}
		
		upgradeRepairButton.GetComponent<BookPageButton>().SetForegroundSprite(buttonFgSprite);

		allowPurchaseOnVirtualClick = true;
	}
	
	void Awake()
	{
		base.Awake();

		// Real clicks always play the feedback sound on failure.
		UIEventListener.Get(upgradeRepairButton).onClick = delegate(GameObject g)
			{
				OnUpgradeRepairButtonClicked(true);
			};
	}
	
	private void OnUpgradeRepairButtonClicked(bool playSound)
	{
		switch (actionType)
		{
		case ActionType.Repair:
			{
				RepairItem(playSound);
				break;
			}
		case ActionType.Upgrade:
			{
				UpgradeItem(playSound);
				break;
			}
		}
	}
	
	private void RepairItem(bool playSound)
	{
		LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
		
		// Equal gold is enough: with 50 gold and a price of 50, the repair goes ahead.
		if (equipment.Gold < item.RepairPrice)
		{
			allowPurchaseOnVirtualClick = false;
			if (playSound)
			{
				AudioManager.instance.PlaySound("sfx_paper_select");
			}
			StartCoroutine(NotEnoughMoney());
		}
		else
		{
            StartCoroutine(DoRepair());
		}
	}
	
	private void UpgradeItem(bool playSound)
	{
		LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;

		// The gold test comes first. After it, every craft item must be in stock in at least the
		// required count, and the loop stops at the first shortfall. For example, needing 3 of an
		// item while holding 2 fails.
		bool hasEnoughCrownsAndCraftingItems = (equipment.Gold >= item.UpgradePrice);

		if (hasEnoughCrownsAndCraftingItems)
		{
			foreach (ItemCount craftItem in upgradeData.craftItems)
			{
				if (craftItem.count > equipment.GetItemCount(craftItem.item))
				{
					hasEnoughCrownsAndCraftingItems = false;
					break;
				}
			}
		}
		
		if (!hasEnoughCrownsAndCraftingItems)
		{
			allowPurchaseOnVirtualClick = false;

			if (playSound)
			{
				AudioManager.instance.PlaySound("sfx_paper_select");
			}
			StartCoroutine(NotEnoughMoney());
		}
		else
		{
            StartCoroutine(DoUpgrade());
		}
	}

    System.Collections.IEnumerator DoRepair()
    {
        PlayerState    playerState = LWApplication.GetInstance().CurrentPlayerState;
        LWEquipment equipment = playerState.Equipment;

        // Logged before gold is taken, so the analytics event records the item as it was before
        // the change.
        Flurry.LogEvent("MERCHANT_REPAIR", new string[]
                                               {
                                                   "node", Book.Instance.GetCurrentNodeLongId(),
                                                   "merchant", currentMerchant.name,
		                                           "item", item.Name
                                               }
        );

        equipment.Gold -= item.RepairPrice;

        item.Repair();

        // Durability effects are rechecked only for items the player has equipped.
        if (equipment.IsEquipped(item))
        {
            equipment.CheckEquipmentDurabilityStep();
        }

        // The page input bypass is held while the forge sound plays for 0.2 s, and released before
        // the popup is dismissed.
        PageInputBypass.Instance.Enable();
        AudioManager.instance.PlaySound("sfx_vendor_forge_01");
        yield return new WaitForSeconds(0.2f);
        PageInputBypass.Instance.Disable();

        this.Dismiss(StandardButton.Yes);
    }

    System.Collections.IEnumerator DoUpgrade()
    {
        PlayerState    playerState = LWApplication.GetInstance().CurrentPlayerState;
        LWEquipment equipment = playerState.Equipment;
        
        Flurry.LogEvent("MERCHANT_UPGRADE", new string[]
                                                {
                                                    "node", Book.Instance.GetCurrentNodeLongId(),
                                                    "merchant", currentMerchant.name,
		                                            "item", item.Name,
		                                            "levelBeforeUpgrade", item.Level.ToString()
                                                }
        );

        // Read before any change, because the outfit branch below removes the old item from
        // equipment.
        bool isItemEquipped = equipment.IsEquipped(item);

        equipment.Gold -= item.UpgradePrice;

        foreach (ItemCount craftItem in upgradeData.craftItems)
        {
            // Removes each required material in the quantity the upgrade data lists.
            equipment.RemoveItemsOfType(craftItem.item, craftItem.count);
        }
        
        if (item is LWWeapon)
        {
            LWWeapon weapon = item as LWWeapon;

            if (equipment.IsEquipped(weapon))
            {
                // The weapon's modifier set is keyed by its name. It is removed before the upgrade
                // and re-added from the new upgrade level, so an equipped weapon carries only its
                // new modifiers.
                playerState.ModifierManager.RemoveModifierSet(weapon.Name);
            }
            
            weapon.Upgrade();
            
            if (equipment.IsEquipped(weapon))
            {
                playerState.ModifierManager.AddModifierSet(weapon.Name, weapon.GetCurrentItemUpgrade().playerUpgradeSet);
            }

            // Runs only once the weapon can no longer be upgraded. The tags are tested in order
            // Axe, Mace, Sword, and the first match wins.
            if (!weapon.IsUpgradable)
            {
                // Do the normal universal achievement.
                Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.013");
                
                if (weapon.HasTag(ItemTag.Axe))
                {
                    Achievements.CompletelyUpgradedWeapon(ItemTag.Axe);
                }
                else if (weapon.HasTag(ItemTag.Mace))
                {
                    Achievements.CompletelyUpgradedWeapon(ItemTag.Mace);
                }
                else if (weapon.HasTag(ItemTag.Sword))
                {
                    Achievements.CompletelyUpgradedWeapon(ItemTag.Sword);
                }
            }
        }
        else if (item is LWOutfit)
        {
            LWOutfit outfit = item as LWOutfit;	

            // An equipped outfit is upgraded in place through equipment to Level + 1. An
            // unequipped one is replaced in the inventory by a fresh instance of the next
            // prototype, and the old object keeps a link to it through UpgradedOutfitInstance.
            if (outfit == equipment.Outfit)
            {
                equipment.UpgradeOutfit(outfit.Level + 1);
                
                if (!equipment.Outfit.IsUpgradable)
                {
                    Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.015");
                }
            }
            else
            {
                LWOutfit upgradedOutfit = outfit.NextOutfitPrototype.Instantiate() as LWOutfit;
                outfit.UpgradedOutfitInstance = upgradedOutfit;

                equipment.RemoveItem(outfit);
                equipment.AddItem(upgradedOutfit);
                
                if (!upgradedOutfit.IsUpgradable)
                {
                    Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.015");
                }
            }
        }
        else if (item is LWItemContainer && item.HasTag(ItemTag.Backpack))
        {
            LWItemContainer backpack = item as LWItemContainer;

            // Only the equipped backpack can be upgraded. Any other item type also throws, after
            // the gold and materials have already been taken.
            if (backpack == equipment.Backpack)
            {
                equipment.UpgradeBackpack(backpack.Level + 1);
            }
            else
            {
                throw new System.Exception("Unsupported upgrade operation: unequipped backpack");
            }
        }
        else
        {
            throw new System.Exception(string.Format("Cannot upgrade item {0}", item.Name));
        }

        if (isItemEquipped)
        {
            equipment.CheckEquipmentDurabilityStep();
        }

        // Stats are refreshed after modifiers and equipment have changed.
        playerState.Health.Refresh();
        playerState.Endurance.Refresh();
        playerState.KaiPower.Refresh();
        
        PageInputBypass.Instance.Enable();
        AudioManager.instance.PlaySound("sfx_vendor_forge_01");
        // The upgrade holds input for a full second and then plays a second forge sound.
        yield return new WaitForSeconds(1.0f);
        PageInputBypass.Instance.Disable();
        AudioManager.instance.PlaySound("sfx_vendor_forge_02");
        
        this.Dismiss(StandardButton.Yes);
    }
	
	/// <summary>
	/// Fades the message out, disables the action button, shows the failure text and fades it back
	/// in. Page input is bypassed throughout, and the popup stays open.
	/// </summary>
	System.Collections.IEnumerator NotEnoughMoney()
	{
		PageInputBypass.Instance.Enable();

		ContentAnimationPlayer player = new ContentAnimationPlayer(new GameObject[] { objMessageLabel.gameObject }, "Exit");
		
		while (!player.HasFinished())
		{
			yield return null;
		}
		
		// Disabled so the same failing action cannot be retried from this popup.
		upgradeRepairButton.GetComponent<BookPageButton>().SetEnabled(false);
		
		string message = string.Empty;
		
		switch (actionType)
		{
		case ActionType.Repair:
			{
				message = string.Format(GUILocalization.Instance.Localize("REPAIR_POPUP_FAIL", "You don't have enough Gold Crowns to repair this item."), item.RepairPrice);
				break;
			}
		case ActionType.Upgrade:
			{
				message = string.Format(GUILocalization.Instance.Localize("UPGRADE_POPUP_FAIL", "You don't have enough crafting materials or Gold Crowns to upgrade this item."), item.UpgradePrice);
				break;
			}
		}
		
		SetMessage(message);
		
		player = new ContentAnimationPlayer(objMessageLabel.gameObject, "Intro");
		
		while (!player.HasFinished())
		{
			yield return null;
		}
		
		PageInputBypass.Instance.Disable();
	}

	void SetArrowEnabled(GameObject arrowRoot, bool enabled)
	{
		arrowRoot.collider.enabled = enabled;
	}
}
