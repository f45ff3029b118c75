/*
 * Tests the merchant page by driving its UI the way a player would, then checking gold, item
 * counts, popup texts and the saved game. Every test first calls OpenMerchant, which creates a
 * character and shows the merchant named by the constant on the bookstand's scroll, as the map's
 * vendor does. The Element and ClickElement helpers locate one visible list row by shop item kind
 * and prototype, and Count and ChestCount sum stack sizes in the bag or the merchant chest. The
 * gold figures assume the new character starts with 20 Gold Crowns, and most tests end by
 * asserting that the engine logged no exceptions.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MerchantTests
{
    const string Merchant = "Act1Merchant";

    static LWEquipment Equipment
    {
        get { return LWApplication.GetInstance().CurrentPlayerState.Equipment; }
    }

    // Starts a new game and reads its story, then opens the merchant as a vendor of the map does.
    static void OpenMerchant(string dataPath = null)
    {
        CharacterCreationTests.NewGame(dataPath);
        CharacterCreationTests.ChooseEverything();
        Play.Click("YesButton", 30f);
        // Switches the bookstand's focus to the scroll before ShowContent places the merchant page
        // on it; the null last argument passes no callback.
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.Scroll));
        Scroll.Instance.ShowContent(ScrollPageType.Merchant, new MerchantPage.InputData { merchantName = Merchant }, null);
        Engine.Run(2f);
    }

    // The shown list element of the tab for the item of that prototype, of the given kind of shop item.
    static GameObject Element<T>(string prototype) where T : ShopItem
    {
        // Single throws when no row, or more than one, matches, so a missing item fails the test
        // here. The activeInHierarchy filter ignores rows of hidden tabs. The type filter tells
        // apart the buy, sell and buy-back rows of the same prototype.
        ShopItemListElement element = Object.FindObjectsOfType<ShopItemListElement>()
            .Single(e => e.gameObject.activeInHierarchy && e.GetShopItem() is T && e.GetShopItem().Item.Prototype.id == prototype);
        return element.actionButton.gameObject;
    }

    static void ClickElement<T>(string prototype) where T : ShopItem
    {
        Assert.True(UICamera.Click(Element<T>(prototype)));
        Engine.Run(1f);
    }

    // Clicks the item's element in the forge tab, which opens its repair or upgrade popup.
    static void ClickForgeElement(LWItem item)
    {
        // Forge rows are found by the item's display name, not its prototype id, and the popup
        // opens from the row's ActionButton child.
        Assert.True(UICamera.Click(Play.Find(item.Name).transform.Find("ActionButton").gameObject));
        Engine.Run(1f);
    }

    // Buys two Laumspur potions, then sells one of them in the sell tab.
    static void BuyTwoPotionsAndSellOne()
    {
        ClickElement<ShopItemBuy>("Items/Potions/Laumspur");
        // One press of the increase button raises the quantity from 1 to 2 before the purchase.
        Play.Click("IncreaseButton");
        Play.Click("PurchaseButton", 2f);
        Play.Click("SellTab", 2f);
        ClickElement<ShopItemSell>("Items/Potions/Laumspur");
        Play.Click("SellButton", 2f);
    }

    static string Message(string popup)
    {
        return Play.Find(popup).GetComponent<PopupController>().objMessageLabel.text;
    }

    static int Count(string prototype)
    {
        // Sums StackCounter rather than counting entries, so a stack of three potions counts as 3.
        return Equipment.BrowseInventoryItems(true, false).Where(i => i.Prototype.id == prototype).Sum(i => i.StackCounter);
    }

    static int ChestCount(string prototype)
    {
        return Equipment.MerchantInfiniteChest.Contents.Where(i => i.Prototype.id == prototype).Sum(i => i.StackCounter);
    }

    [Fact]
    public void BuyingTakesTheGoldOfTheQuantityChosenAndAddsTheItems()
    {
        OpenMerchant();
        // New characters start with 20 gold; the rest of this test's arithmetic starts from that.
        Assert.Equal(20, Equipment.Gold);

        ClickElement<ShopItemBuy>("Items/Potions/Laumspur");
        Play.Click("IncreaseButton");
        // Two potions at 4 gold each show a total of "8", and buying them takes the gold from 20
        // to 12.
        Assert.Equal("8", Play.Find("PriceRoot").GetComponentInChildren<UniTextBox>().text);
        Play.Click("PurchaseButton", 2f);

        Assert.Equal(12, Equipment.Gold);
        Assert.Equal(2, Count("Items/Potions/Laumspur"));
        Assert.Null(Play.Find("BuyItemPopup(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BuyingFailsWithoutGoldAndWithoutRoomTheGoodsGoToTheChest()
    {
        OpenMerchant();
        ClickElement<ShopItemBuy>("Items/Weapons/Axe");
        Play.Click("PurchaseButton", 2f);
        Assert.Equal("You don't have enough money to purchase this item.", Message("BuyItemPopup(Clone)"));
        Assert.Equal(20, Equipment.Gold);
        Assert.Equal(0, Count("Items/Weapons/Axe"));
        Play.Back("BuyItemPopup(Clone)");
        Assert.Null(Play.Find("BuyItemPopup(Clone)"));

        LWItemPrototype weapon = Equipment.MainWeapon.Prototype;
        // The empty loop keeps adding copies of the main weapon until AddItem returns false, which
        // leaves the inventory with no free room for the next purchase.
        while (Equipment.AddItem(weapon.Instantiate()))
        {
        }
        ClickElement<ShopItemBuy>("Items/Crafting/Iron");
        Play.Click("PurchaseButton", 2f);
        Assert.Equal("You don't have enough room left in your inventory.", Message("BuyItemPopup(Clone)"));
        // Without room the purchase still goes through: the 2 gold for the iron is taken (20 to
        // 18), and the item goes to the merchant chest rather than the bag.
        Assert.Equal(18, Equipment.Gold);
        Assert.Equal(0, Count("Items/Crafting/Iron"));
        Assert.Equal(1, ChestCount("Items/Crafting/Iron"));
        Play.Back("BuyItemPopup(Clone)");
        Assert.Null(Play.Find("BuyItemPopup(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AUniqueItemLeavesTheStockAndSellingAndBuyingItBackRoundTripTheItemAndGold()
    {
        OpenMerchant();
        Equipment.Gold = 100;
        ClickElement<ShopItemBuy>("Items/Weapons/Axe");
        Play.Click("PurchaseButton", 2f);
        // The axe costs 30 gold, so 100 drops to 70. The item is marked unique, so it leaves the
        // merchant's stock.
        Assert.Equal(70, Equipment.Gold);
        Merchant merchant = LWApplication.GetInstance().CurrentSave.GetMerchant(Merchant);
        Assert.DoesNotContain(merchant.OnSaleItems(), i => i.Item.Prototype.id == "Items/Weapons/Axe");

        Play.Click("SellTab", 2f);
        ClickElement<ShopItemSell>("Items/Weapons/Axe");
        Play.Click("SellButton", 2f);
        // Selling returns half the price: 15 gold, bringing 70 back to 85. The sold axe then shows
        // up as one buy-back entry.
        Assert.Equal(85, Equipment.Gold);
        Assert.Equal(0, Count("Items/Weapons/Axe"));
        Assert.Single(merchant.OnBuyBackItems());

        ClickElement<ShopItemBuyBack>("Items/Weapons/Axe");
        Play.Click("PurchaseButton", 2f);
        // Buying back costs the same 15 gold it sold for, so the gold and the axe are back to
        // where they were after the first purchase.
        Assert.Equal(70, Equipment.Gold);
        Assert.Equal(1, Count("Items/Weapons/Axe"));
        Assert.Empty(merchant.OnBuyBackItems());
        // Used only as an assertion: Element throws unless the axe shows again in the sell tab.
        Element<ShopItemSell>("Items/Weapons/Axe");
        Assert.Empty(Engine.Exceptions);
    }

    // The crafting materials of the Giaks' loot and the belt's gadgets show their icons in the chest tab's bag and in the
    // inventory that a buy popup opens.
    [Fact]
    public void TheCraftingMaterialsAndGadgetsShowTheirIconsInTheChestTabAndTheInventory()
    {
        OpenMerchant();
        string[] items = { "Crafting/Leather", "Crafting/Mineral", "Crafting/Wood", "Gadgets/Dust", "Gadgets/Petard" };
        foreach (string item in items)
            Assert.True(Equipment.AddItem(Play.Item("Items/" + item)));
        // Each expected sprite name is the last segment of the item path, so "Crafting/Leather"
        // expects the sprite "Leather".
        string[] icons = items.Select(i => i.Split('/')[1]).ToArray();
        // The fifth item is expected in Slot10, not Slot04.
        string[] slots = { "Slot00", "Slot01", "Slot02", "Slot03", "Slot10" };

        Play.Click("DepositTab", 2f);
        Assert.Equal(icons, slots.Select(s => Play.Find("IngameDeposit").transform.Find("InventoryRoot/BagContentRoot/" + s + "/Icon").GetComponent<UISprite>().spriteName));
        Play.Click("BuyTab", 2f);
        ClickElement<ShopItemBuy>("Items/Crafting/Iron");
        // The test expects the No button of the iron's buy popup to open the inventory page, whose
        // bag is then checked against the same icons.
        Play.Click("NoButton", 3f);
        CharacterCreationTests.DismissHints();
        Assert.Equal(icons, slots.Select(s => Play.Find("InventoryPage").transform.Find("ContentRoot/InventoryRoot/BagContentRoot/" + s + "/Icon").GetComponent<UISprite>().spriteName));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCrossbowsPopupShowsItsNameAndFirepowerAndClosesOnBack()
    {
        OpenMerchant();
        ClickElement<ShopItemBuy>("Items/Weapons/Crossbow");
        Assert.Equal("Crossbow", Play.Find("BuyItemPopup(Clone)").transform.Find("Contents/Title").GetComponent<UniTextBox>().text);
        Assert.Equal("Firepower 10", Play.Find("MainStat").GetComponent<UniTextBox>().text);
        Play.Back("BuyItemPopup(Clone)");
        Assert.Null(Play.Find("BuyItemPopup(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SellingPartOfAStackLowersTheQuantityTheSellTabShows()
    {
        OpenMerchant();
        BuyTwoPotionsAndSellOne();

        Assert.Equal(1, Count("Items/Potions/Laumspur"));
        // Element returns the row's action button; its parent holds the ShopItemListElement whose
        // quantity label should drop from 2 to 1.
        Assert.Equal("1", Element<ShopItemSell>("Items/Potions/Laumspur").transform.parent.GetComponent<ShopItemListElement>().quantityLabel.text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADepositMovesAnItemFromTheBagToTheChest()
    {
        OpenMerchant();
        ClickElement<ShopItemBuy>("Items/Potions/Laumspur");
        Play.Click("PurchaseButton", 2f);

        Play.Click("DepositTab", 2f);
        GameObject slot = Play.Find("Slot00");
        Assert.Equal("Items/Potions/Laumspur", slot.GetComponent<BagContentSlot>().GetContent().Prototype.id);
        // Dragging the first bag slot onto the chest should empty that slot, not just lower its
        // count.
        Play.Drag("Slot00", "Chest");

        Assert.Equal(0, Count("Items/Potions/Laumspur"));
        Assert.Equal(1, ChestCount("Items/Potions/Laumspur"));
        Assert.Null(slot.GetComponent<BagContentSlot>().GetContent());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ARepairRestoresTheDurabilityForItsPriceAndFailsWithoutGold()
    {
        OpenMerchant();
        LWWeapon weapon = Equipment.MainWeapon;
        weapon.Durability = 40f;
        Play.Click("UpgradeTab", 2f);
        ClickForgeElement(weapon);
        // At 40 of 100 durability the repair costs 15, so the 20 starting gold falls to 5 and
        // durability returns to 100.
        Assert.Equal("Durability: 40/100.\nDo you really want to repair this item for 15 Gold Crowns?", Message("UpgradeRepairItemPopup(Clone)"));
        Play.Click("UpgradeRepairButton", 2f);
        Assert.Equal(5, Equipment.Gold);
        Assert.Equal(100f, weapon.Durability);

        // At zero durability the repair costs more than the 5 gold left, so it is refused and both
        // gold and durability stay unchanged.
        weapon.Durability = 0f;
        // Switches to the buy tab and back before clicking the weapon's forge row again.
        Play.Click("BuyTab", 2f);
        Play.Click("UpgradeTab", 2f);
        ClickForgeElement(weapon);
        Play.Click("UpgradeRepairButton", 2f);
        Assert.Equal("You don't have enough Gold Crowns to repair this item.", Message("UpgradeRepairItemPopup(Clone)"));
        Assert.Equal(5, Equipment.Gold);
        Assert.Equal(0f, weapon.Durability);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnUpgradeTakesGoldAndCraftingItemsAndFailsWithoutThem()
    {
        OpenMerchant();
        LWWeapon weapon = Equipment.MainWeapon;
        Equipment.Gold = 40;
        Play.Click("UpgradeTab", 2f);
        ClickForgeElement(weapon);
        // With 40 gold but no iron, the upgrade is refused and the weapon stays at level 0.
        Play.Click("UpgradeRepairButton", 2f);
        Assert.Equal("You don't have enough crafting materials or Gold Crowns to upgrade this item.", Message("UpgradeRepairItemPopup(Clone)"));
        Assert.Equal(0, weapon.Level);
        Play.Back("UpgradeRepairItemPopup(Clone)");

        Equipment.AddItem(Play.Item("Items/Crafting/Iron", 3));
        ClickForgeElement(weapon);
        Play.Click("UpgradeRepairButton", 3f);
        // The upgrade to level 1 costs 30 gold (40 to 10) and 2 iron (3 to 1), and raises
        // DamageMod to 12.
        Assert.Equal(1, weapon.Level);
        Assert.Equal(10, Equipment.Gold);
        Assert.Equal(1, Count("Items/Crafting/Iron"));
        Assert.Equal(12f, weapon.DamageMod);
        // Once the weapon is upgraded, searching for an object by its name finds nothing.
        Assert.Null(Play.Find(weapon.Name));

        Equipment.AddItem(Play.Item("Items/Crafting/Iron", 2), true);
        Equipment.Gold = 40;
        ClickForgeElement(Equipment.Outfit);
        Play.Click("UpgradeRepairButton", 3f);
        // The outfit upgrade costs all 40 gold and 2 of the 3 iron, and swaps the outfit for a
        // different prototype rather than raising a level.
        Assert.Equal("Items/Outfits/KaiCloakLined", Equipment.Outfit.Prototype.id);
        Assert.Equal(0, Equipment.Gold);
        Assert.Equal(1, Count("Items/Crafting/Iron"));
        string achievements = LWApplication.GetInstance().UserPrefs.GetString("Achievements/Unlocked", string.Empty);
        Assert.Contains("com.melvifen.lonewolf.achievement.013", achievements);
        Assert.Contains("com.melvifen.lonewolf.achievement.015", achievements);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RestingRefillsTheStatsForItsPriceAndIsRefusedWhenRestedOrWithoutGold()
    {
        OpenMerchant();
        PlayerState player = LWApplication.GetInstance().CurrentPlayerState;
        // Refilling all three stats first makes the rest button report that there is nothing to
        // restore.
        player.Health.Refresh(true);
        player.Endurance.Refresh(true);
        player.KaiPower.Refresh(true);
        Play.Click("RestButton");
        Assert.Equal("You feel totally rested already.", Message("InfoPopup(Clone)"));
        Play.Back("InfoPopup(Clone)");

        player.Health.Value = player.Health.MaxValue / 2f;
        player.Endurance.Value = 0f;
        Play.Click("RestButton");
        Play.Click("PurchaseButton", 4f);
        // Resting costs 10 gold (20 to 10), and Amount of 1 shows that both health and endurance
        // are full again.
        Assert.Equal(10, Equipment.Gold);
        Assert.Equal(1f, player.Health.Amount);
        Assert.Equal(1f, player.Endurance.Amount);
        Assert.Equal("You open your eyes, feeling reinvigorated and ready to get back to your quest. Time is of the essence and you can't waste any!", Message("RestPopup(Clone)"));
        Play.Back("RestPopup(Clone)");
        Assert.Null(Play.Find("RestShade(Clone)"));

        // With 5 gold, less than the 10 a rest costs, the rest is refused and health stays at 1.
        player.Health.Value = 1f;
        Equipment.Gold = 5;
        Play.Click("RestButton");
        Play.Click("PurchaseButton", 2f);
        Assert.Equal("You don't have enough money to sleep here...", Message("RestPopup(Clone)"));
        Assert.Equal(5, Equipment.Gold);
        Assert.Equal(1f, player.Health.Value);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStockAndTheBuyBackListAreKeptInTheSaveWhenThePlayerLeaves()
    {
        string data = Directory.CreateTempSubdirectory().FullName;
        OpenMerchant(data);
        Equipment.Gold = 100;
        ClickElement<ShopItemBuy>("Items/Weapons/Axe");
        Play.Click("PurchaseButton", 2f);
        BuyTwoPotionsAndSellOne();

        // Clicking the first active page with a collider closes the merchant, which the test
        // expects to write the save to the temporary data folder.
        Page page = Object.FindObjectsOfType<Page>().First(p => p.gameObject.activeInHierarchy && p.GetComponent<Collider>() != null);
        Assert.True(UICamera.Click(page.gameObject));
        Engine.Run(3f);
        Assert.Null(Play.Find("MerchantPage"));

        Play.Boot(data);
        // Reads slot 0's file straight from disk after the reboot, so the assertions check what
        // was written, not what is in memory.
        SaveState save = LWApplication.DeserializeFromJSONFile<GameState>(LWApplication.GetInstance().GetSlotInfo(0).FullPathName, true).CurrentSave;
        Merchant merchant = save.GetMerchant(Merchant);
        // The stock keeps its order and no longer holds the unique axe bought earlier in this
        // test.
        Assert.Equal(new[] { "Items/Potions/Laumspur", "Items/Crafting/Iron", "Items/Weapons/Crossbow", "Items/Weapons/Arrows" }, merchant.OnSaleItems().Select(i => i.Item.Prototype.id));
        ShopItemBuyBack potions = merchant.OnBuyBackItems().Single();
        Assert.Equal("Items/Potions/Laumspur", potions.Item.Prototype.id);
        Assert.Equal(1, potions.BuyBackQuantity);
        // The stackable buy-back lookup must return the same object the list holds, with the sold
        // quantity of 1.
        Assert.Same(potions, merchant.GetStackableBuyBackItem("Items/Potions/Laumspur"));
        Assert.Equal(1, save.PlayerState.Equipment.BrowseInventoryItems(false, false).Count(i => i.Prototype.id == "Items/Weapons/Axe"));
        Assert.Empty(Engine.Exceptions);
    }
}
