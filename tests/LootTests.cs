using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class LootTests
{
    const string LootNode = "spoils";

    static LWApplication App
    {
        get { return LWApplication.GetInstance(); }
    }

    static LWEquipment Equipment
    {
        get { return App.CurrentPlayerState.Equipment; }
    }

    static Transform CurrentPage
    {
        get { return Book.Instance.DynamicPageManager.CurrentPage; }
    }

    static GameObject OnPage(string name)
    {
        Transform found = CurrentPage.GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == name);
        return found != null ? found.gameObject : null;
    }

    // Turns the pages with a double tap on their corner until the current one shows that button, then presses it.
    static void Press(string button)
    {
        for (int pages = 0; OnPage(button) == null; ++pages)
        {
            Assert.True(pages < 10, "no page shows " + button);
            for (int tap = 0; tap < 2; ++tap)
            {
                Assert.True(UICamera.Press(Play.Find("FlipForwardCenter"), true));
                Engine.Run(0.05f);
                UICamera.Press(Play.Find("FlipForwardCenter"), false);
                Engine.Run(0.1f);
            }
            Engine.Run(2f);
            CharacterCreationTests.DismissHints();
        }
        Assert.True(UICamera.Click(OnPage(button)));
        Engine.Run(2f);
        CharacterCreationTests.DismissHints();
    }

    static void Branch(Icon choice)
    {
        Press("Choose");
        CharacterCreationTests.Choose(choice);
        Engine.Run(2f);
    }

    // A new game in a development build (its first slot skips the character creation and combats are won at once),
    // read from the start to the story's loot, whose page is then opened.
    static void OpenStoryLoot()
    {
        Debug.isDebugBuild = true;
        try
        {
            Play.Boot();
            App.Settings.SetBool("Book/Debug/Slot1/SkipCharacterCreation", true);
            App.Settings.SetBool("Book/Debug/SkipCombat", true);
            Play.Click("WriteYourStoryButton", 2f);
            Play.Click("Slot1", 0.1f);
            Play.Click("Slot1", 1f);
            Play.Click("NormalButton", 0.1f);
            Play.Click("SaveButton", 8f);
            CharacterCreationTests.DismissHints();
            Branch(Icon.GoLeft);
            Branch(Icon.ActReckless);
        }
        finally
        {
            Debug.isDebugBuild = false;
        }
        Assert.Equal(LootNode, Book.Instance.StoryReadingState.CurrentNodeId);
        Press("TakeLoot");
        Engine.Exceptions.Clear();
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
