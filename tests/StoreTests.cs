/*
 * Checks what the bookshelf offers with nothing owned and with the season pass owned. It covers
 * the main menu's act crystals, the mini bookshelf and shop popups, a failed or refused purchase,
 * and the Sommersack bag the pass grants. Ownership is switched on before Boot, so the game reads
 * it as it starts, and switched off in finally, so it cannot carry over into other tests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StoreTests
{
    const string Pass234 = "com.melvifen.lonewolf.inapp.004";

    static GameObject CrystalState(BookshelfProduct.SKU act, string state)
    {
        // Single fails unless exactly one crystal belongs to the act; the child named by state is
        // one of its shown states, such as Playable or Purchasable.
        MainMenuCrystalButton crystal = Object.FindObjectsOfType<MainMenuCrystalButton>().Single(c => c.actSku == act);
        return crystal.transform.Find(state).gameObject;
    }

    // The buy button of the listed product of that title.
    static GameObject BuyButton(string title)
    {
        // Matched by title label; Single fails when no product, or more than one, has that title.
        BookshelfButton product = Object.FindObjectsOfType<BookshelfButton>().Single(b => b.title.text == title);
        return product.button.gameObject;
    }

    static string PopupTitle(string popup)
    {
        return Play.Find(popup).GetComponent<PopupController>().objTitleLabel.text;
    }

    static BookshelfProduct Product(BookshelfProduct.SKU sku)
    {
        return BookshelfManager.Instance.GetProduct(sku);
    }

    [Fact]
    public void WithNothingOwnedAct1IsPlayableAndBuyingAct2FailsAndLeavesItLocked()
    {
        Play.Boot();
        Engine.Run(3f);

        BookshelfProduct act1 = BookshelfManager.Instance.GetProductForStory("Act1Chapter1");
        Assert.Equal(BookshelfProduct.SKU.Act1, act1.sku);
        // Act 1 is licensed and available in the app without any purchase, and its crystal shows
        // Playable.
        Assert.True(act1.userHasLicenseToPlay && act1.isAvailableInApp);
        Assert.True(CrystalState(BookshelfProduct.SKU.Act1, "Playable").activeSelf);
        Assert.False(BookshelfManager.Instance.GetProductForStory("Act2Chapter1").userHasLicenseToPlay);
        Assert.True(CrystalState(BookshelfProduct.SKU.Act2, "Purchasable").activeSelf);

        Play.Click("Purchasable");
        MiniBookshelfPopupController popup = Object.FindObjectOfType<MiniBookshelfPopupController>();
        // The mini bookshelf for Act 2 lists the pass first, then Act 2 alone.
        Assert.Equal(new[] { "Season Pass: Acts 2, 3 and 4", "Act 2" }, popup.buttonsRoot.GetComponentsInChildren<BookshelfButton>().Select(b => b.title.text));
        Assert.True(UICamera.Click(BuyButton("Act 2")));
        Engine.Run(2f);

        // The purchase fails: an error shows, Act 2 stays unlicensed and its crystal stays
        // purchasable.
        Assert.Contains("could not be completed", popup.errorLabel.text);
        Assert.False(Product(BookshelfProduct.SKU.Act2).userHasLicenseToPlay);
        Assert.True(CrystalState(BookshelfProduct.SKU.Act2, "Purchasable").activeSelf);
        Play.Click("NoButton");
        Assert.Null(Play.Find("MiniBookshelfPopup(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ThePremiumShopListsTheProductsRefusesALockedActAndAFailedPurchaseIsReported()
    {
        Play.Boot();
        Play.Click("ShopButton", 3f);

        var titles = Object.FindObjectsOfType<BookshelfButton>().Select(b => b.title.text).ToList();
        // All five products in the order expected: both passes, then Acts 2 to 4.
        Assert.Equal(new[] { "Season Pass: Acts 2, 3 and 4", "Season Pass: Acts 3 and 4", "Act 2", "Act 3", "Act 4" }, titles);

        Assert.True(UICamera.Click(BuyButton("Act 3")));
        Engine.Run(1f);
        // Act 3 is refused with an Act Locked popup.
        Assert.Equal("Act Locked", PopupTitle("InfoPopup(Clone)"));
        Play.Click("BackButton");

        Assert.True(UICamera.Click(BuyButton("Season Pass: Acts 2, 3 and 4")));
        Engine.Run(1f);
        // The pass purchase needs a Yes; it then fails, and neither the pass nor Act 2 is owned.
        Play.Click("YesButton", 2f);
        Assert.Equal("Purchase Failed", PopupTitle("InfoPopup(Clone)"));
        Assert.False(Product(BookshelfProduct.SKU.Pass234).skuPurchased);
        Assert.False(Product(BookshelfProduct.SKU.Act2).userHasLicenseToPlay);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void OwningTheSeasonPassMakesActs2To4Playable()
    {
        GoogleIAB.SetOwnedForTest(Pass234);
        try
        {
            Play.Boot();
            Engine.Run(3f);

            foreach (var act in new[] { BookshelfProduct.SKU.Act2, BookshelfProduct.SKU.Act3, BookshelfProduct.SKU.Act4 })
            {
                Assert.True(Product(act).userHasLicenseToPlay);
                Assert.True(CrystalState(act, "Playable").activeSelf);
            }
            BookshelfProduct act2 = BookshelfManager.Instance.GetProductForStory("Act2Chapter1");
            Assert.True(act2.userHasLicenseToPlay && act2.isAvailableInApp);
        }
        finally
        {
            GoogleIAB.SetOwnedForTest(Pass234, false);
        }
    }

    static int Sommersacks()
    {
        LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        // Counts the bags in both bag slots plus the inventory items that carry the Sommersack
        // tag, skipping empty slots.
        return new[] { equipment.GetBag(0), equipment.GetBag(1) }.Concat(equipment.BrowseInventoryItems(true, true)).Count(i => i != null && i.HasTag(ItemTag.Sommersack));
    }

    static int SommersackPopups()
    {
        // Counts by instance name, so several open copies would all be counted.
        return Object.FindObjectsOfType<PopupController>().Count(p => p.name == "SommersackPopup(Clone)");
    }

    // The owner of the Season Pass sees the Sommersack's popup once and finds the bag in his equipment, once, in a new
    // game and in the same game loaded again.
    [Fact]
    public void TheSeasonPassGivesTheSommersackOnceAndShowsItsPopupOnce()
    {
        string data = System.IO.Directory.CreateTempSubdirectory().FullName;
        GoogleIAB.SetOwnedForTest(Pass234);
        try
        {
            CharacterCreationTests.NewGame(data);
            // Starting a new game with the pass shows the popup once, before character creation.
            Assert.Equal(1, SommersackPopups());
            Assert.Equal("Sommersack", PopupTitle("SommersackPopup(Clone)"));
            Play.Back("SommersackPopup(Clone)");
            CharacterCreationTests.ChooseEverything();
            Play.Click("YesButton", 30f);
            Assert.Equal(1, Sommersacks());
            Assert.Equal("Sommersack", LWItemsStrings.instance.ItemDescription("Items/Bags/Sommersack").shortDesc);

            Play.Boot(data);
            Play.Click("WriteYourStoryButton", 2f);
            Play.Click("Slot1", 0.1f);
            Play.Click("Slot1", 10f);
            // Loading the same game again adds no second bag and shows no popup.
            Assert.Equal(1, Sommersacks());
            Assert.Equal(0, SommersackPopups());
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            GoogleIAB.SetOwnedForTest(Pass234, false);
        }
    }
}
