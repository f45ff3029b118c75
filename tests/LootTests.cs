using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class LootTests
{
    const string LootNode = "cellar";

    static LWApplication App
    {
        get { return LWApplication.GetInstance(); }
    }

    static LWEquipment Equipment
    {
        get { return App.CurrentPlayerState.Equipment; }
    }

    // A new game read from the start to the story's loot, whose page is then opened.
    static void OpenStoryLoot()
    {
        StoryTests.StartStory();
        StoryTests.Branch(Icon.GoLeft);
        StoryTests.Branch(Icon.GoLeft);
        Assert.Equal(LootNode, Book.Instance.StoryReadingState.CurrentNodeId);
        StoryTests.Press("TakeLoot");
    }

    static string[] LootShown()
    {
        return Object.FindObjectsOfType<LootItem>().Select(i => i.transform.Find("Name").GetComponent<UniTextBox>().text).ToArray();
    }

    static bool Has(string itemId)
    {
        return Equipment.BrowseInventoryItems(true, false).Any(i => i.Prototype.id == itemId);
    }

    static bool Claimed
    {
        get { return App.CurrentGame.IsLootClaimed(App.CurrentStory.storyId, LootNode); }
    }

    // The loot was claimed: it is gone, the book goes on past it and its button can no longer be pressed.
    static void AssertClaimed()
    {
        Assert.True(Claimed);
        Assert.Null(App.CurrentSave.GetCurrentLootSet());
        Assert.Equal("road", Book.Instance.StoryReadingState.CurrentNodeId);
        Assert.Null(Play.Find("LootPage"));
        Assert.Null(Play.Find("TakeLoot"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TakingAllFromTheStorysLootAddsItsItemsAndGoldToTheEquipmentAndClaimsIt()
    {
        OpenStoryLoot();
        int gold = Equipment.Gold;
        Assert.Equal(new[] { "Mace" }, LootShown());
        Assert.Equal("10", Play.Find("GoldAmount").GetComponent<UniTextBox>().text);
        Assert.False(Has("Items/Weapons/Mace"));

        Play.Click("TakeAllButton", 3f);

        Assert.True(Has("Items/Weapons/Mace"));
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }

    [Fact]
    public void WithAFullBagTheItemStaysInTheLootAndTheGoldWithItUntilAllIsDiscarded()
    {
        OpenStoryLoot();
        LWItemPrototype axe = Resources.Load<LWItemPrototype>("Items/Weapons/Axe");
        while (Equipment.AddItem(axe.Instantiate()))
            ;
        int gold = Equipment.Gold;

        Play.Click("TakeAllButton", 2f);
        Assert.NotNull(Play.Find("FullInventoryText"));
        Play.Click("BackButton", 2f);
        Play.Click("LootItem(Clone)", 0.1f);
        Play.Click("LootItem(Clone)", 2f);
        Assert.NotNull(Play.Find("FullInventoryText"));
        Play.Click("BackButton", 2f);

        Assert.Equal(new[] { "Mace" }, LootShown());
        Assert.Equal(gold, Equipment.Gold);
        Assert.False(Has("Items/Weapons/Mace"));
        Assert.False(Claimed);

        Play.Click("DiscardAllButton", 2f);
        Assert.NotNull(Play.Find("ConfirmDiscardAllText"));
        Play.Click("ConfirmButton", 3f);

        Assert.False(Has("Items/Weapons/Mace"));
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }

    [Fact]
    public void AClickedItemShowsItsInfoAndIsTakenFromThePopupTheLastOneWithTheGold()
    {
        OpenStoryLoot();
        int gold = Equipment.Gold;

        Play.Click("LootItem(Clone)", 2f);
        Assert.Equal("Mace", Play.Find("ItemName").GetComponent<UniTextBox>().text);
        Assert.Equal("Durability 100/100", Play.Find("Durability").GetComponent<UniTextBox>().text);
        Play.Click("UseButton", 3f);

        Assert.True(Has("Items/Weapons/Mace"));
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }

    [Fact]
    public void ADoubleClickedItemIsTakenAtOnceTheLastOneWithTheGold()
    {
        OpenStoryLoot();
        int gold = Equipment.Gold;

        Play.Click("LootItem(Clone)", 0.1f);
        Play.Click("LootItem(Clone)", 3f);

        Assert.Null(Play.Find("ItemInfoPopup(Clone)"));
        Assert.True(Has("Items/Weapons/Mace"));
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }
}
