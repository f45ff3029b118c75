/*
 * Checks how loot is shown, taken, refused and claimed. This covers the story's fixed loot at the
 * cellar node, the loot that a won combat or a map ambush leaves, and the LootSet built from a
 * combat session. Story loot is reached by starting the story, branching left twice and pressing
 * its button. Once the last item and the gold are gone, AssertClaimed expects the loot set
 * cleared, the claim stored and the book at road. CombatLoot fixes Unity's random seed around the
 * LootSet constructor, so loot drawn for different difficulties comes from the same numbers and
 * can be compared.
 */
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
        // The two left branches must land on the cellar, where the loot's button is then pressed.
        Assert.Equal(LootNode, Book.Instance.StoryReadingState.CurrentNodeId);
        StoryTests.Press("TakeLoot");
    }

    static string[] LootShown()
    {
        // Returns the names shown by every LootItem on screen, in no set order.
        return Object.FindObjectsOfType<LootItem>().Select(i => i.transform.Find("Name").GetComponent<UniTextBox>().text).ToArray();
    }

    static bool Has(string itemId)
    {
        return Equipment.BrowseInventoryItems(true, false).Any(i => i.Prototype.id == itemId);
    }

    static bool Claimed
    {
        // Reads the claim stored in the game for this story's cellar node, not what the screen
        // shows.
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
        // The cellar loot holds one mace and 10 gold.
        Assert.Equal(new[] { "Mace" }, LootShown());
        Assert.Equal("10", Play.Find("GoldAmount").GetComponent<UniTextBox>().text);
        Assert.False(Has("Items/Weapons/Mace"));

        Play.Click("TakeAllButton", 3f);

        Assert.True(Has("Items/Weapons/Mace"));
        // Take all moves both the mace and the gold, so 25 gold would become 35.
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }

    [Fact]
    public void WithAFullBagTheItemStaysInTheLootAndTheGoldWithItUntilAllIsDiscarded()
    {
        OpenStoryLoot();
        LWItemPrototype axe = Resources.Load<LWItemPrototype>("Items/Weapons/Axe");
        // Axes are added until the bag refuses one, which leaves no slot for the mace.
        while (Equipment.AddItem(axe.Instantiate()))
            ;
        int gold = Equipment.Gold;

        // Take all and a double click on the item are both refused with the full-inventory text,
        // and nothing is taken, not even the gold.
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

        // Once confirmed, discard all drops the mace but still pays the gold and claims the loot.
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

        // The popup shows the mace at full durability. Its use button takes the mace, and as the
        // last item it brings the gold with it.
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

        // Two clicks a tenth of a second apart make a double click, which takes the item without
        // opening the popup.
        Play.Click("LootItem(Clone)", 0.1f);
        Play.Click("LootItem(Clone)", 3f);

        Assert.Null(Play.Find("ItemInfoPopup(Clone)"));
        Assert.True(Has("Items/Weapons/Mace"));
        Assert.Equal(gold + 10, Equipment.Gold);
        AssertClaimed();
    }

    // The river's two picklocks, taken one at a time from the item's popup, end on one stack, even with the bag full.
    [Fact]
    public void ATakenItemJoinsTheStackOfItsKindInTheBag()
    {
        StoryTests.StartStory();
        StoryTests.Branch(Icon.GoRight);
        StoryTests.Press("TakeLoot");
        // The first picklock is taken through the popup with the count selector lowered by one, so
        // one of the two picklocks stays in the loot.
        Play.Click("LootItem(Clone)", 2f);
        Play.Click("UseButton");
        Play.Click("LeftArrowButton", 0.5f);
        Play.Click("ConfirmButton", 2f);
        LWItemPrototype iron = Resources.Load<LWItemPrototype>("Items/Crafting/Iron");
        // The bag is then filled with iron, so the second picklock can only go onto the existing
        // stack.
        while (Equipment.AddItem(iron.Instantiate()))
            ;

        Play.Click("LootItem(Clone)", 2f);
        Play.Click("UseButton", 3f);

        // Assert.Single fails if the picklocks ended up in two bag entries, and the single entry
        // found must count 2.
        LWItem picklocks = Assert.Single(Equipment.BrowseInventoryItems(false, false), i => i.Prototype.id == "Items/Gadgets/Picklock");
        Assert.Equal(2, picklocks.StackCounter);
        Assert.Empty(Engine.Exceptions);
    }

    // Wins the combat under way (its tutorial closed) and waits for the book; the loot that the combat left.
    static LootSet WinTheCombat()
    {
        // Waits up to 30 seconds for the combat's hint popup to appear, then closes it before
        // fighting.
        Assert.True(CombatTests.RunUntil(() => Object.FindObjectOfType<HintsPopupController>() != null, 30f), "no combat");
        Play.Click("BackButton");
        CombatTests.WinTheCombat();
        CombatTests.BackToTheBook();
        // Read after the return to the book, this is the loot set the save holds as current.
        return App.CurrentSave.GetCurrentLootSet();
    }

    [Fact]
    public void AWonCombatsLootIsOfferedOnItsButtonAndOnceTakenTheStoryGoesOnAfterTheCombat()
    {
        StoryTests.StartStory();
        StoryTests.Branch(Icon.GoLeft);
        StoryTests.Branch(Icon.ActReckless);
        Assert.True(UICamera.Click(StoryTests.Reach("Fight")));
        LootSet loot = WinTheCombat();
        // Prototype, count and shown name are recorded before taking, so the later checks do not
        // depend on the loot set that taking clears.
        var dropped = loot.items.Select(i => new { i.Prototype, Count = (int)i.StackCounter, Name = LWItemsStrings.instance.ItemDescription(i.Prototype.id).shortDesc }).ToList();
        int money = loot.money, gold = Equipment.Gold;
        // The giak combat drops between 3 and 5 items and some gold.
        Assert.InRange(dropped.Count, 3, 5);
        Assert.True(money > 0);

        CombatButtonController button = Book.Instance.DynamicPageManager.CurrentPage.GetComponentInChildren<CombatButtonController>();
        // The combat button opens the loot. Names are compared sorted because LootShown has no set
        // order.
        StoryTests.Press("CombatButtonNGUI");
        Assert.Equal(dropped.Select(d => d.Name).OrderBy(n => n), LootShown().OrderBy(n => n));
        Assert.Equal(money.ToString(), Play.Find("GoldAmount").GetComponent<UniTextBox>().text);
        Play.Click("TakeAllButton", 3f);

        foreach (var item in dropped)
            Assert.Equal(item.Count, Equipment.GetItemCount(item.Prototype));
        Assert.Equal(gold + money, Equipment.Gold);
        // After taking, the giaks combat is marked as looted, its button is done, the loot set is
        // cleared and the story is at road.
        Assert.True(App.CurrentGame.IsCombatLooted(App.CurrentStory.storyId, "giaks"));
        Assert.True(button.IsDone);
        Assert.Null(App.CurrentSave.GetCurrentLootSet());
        Assert.Equal("road", StoryTests.CurrentNode);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheLootOfAnAmbushOnTheMapTakenLeavesTheMapToBeOpenedAgainWhereLoneWolfWasStopped()
    {
        // an ambush loot that an earlier game of this process left on its button keeps the map's destinations shut (a static)
        MapScrollPage.SetLootButtonActive(false);
        MapTests.AmbushedOnTheWayToTheRuins(1);
        LootSet loot = WinTheCombat();
        int money = loot.money, gold = Equipment.Gold;
        MapButtonController button = Book.Instance.DynamicPageManager.CurrentPage.GetComponentInChildren<MapButtonController>();

        StoryTests.Press("MapLoot");
        Assert.Equal(money.ToString(), Play.Find("GoldAmount").GetComponent<UniTextBox>().text);
        Play.Click("TakeAllButton", 3f);

        Assert.Equal(gold + money, Equipment.Gold);
        Assert.Null(App.CurrentSave.GetCurrentLootSet());
        // Taking the ambush loot clears the location where the ambush stopped Lone Wolf, and the
        // map button is neither looting nor decided.
        Assert.Null(App.CurrentSave.CurrentLocationAfterAmbush);
        Assert.False(button.IsLooting);
        Assert.False(button.IsDecided);
        Assert.NotNull(StoryTests.Reach("OpenMap"));
        Assert.Equal("road", StoryTests.CurrentNode);
        Assert.Empty(Engine.Exceptions);
    }

    // The loot that the Rockstarn combat session gives at that difficulty, set up as given, drawn from the same random numbers.
    static LootSet CombatLoot(GameState.DifficultyLevel difficulty, System.Action<LWCombatSession> setUp = null)
    {
        App.CurrentGame.CurrentDifficultyLevel = difficulty;
        // Object.Instantiate gives a copy of the session asset, so the changes made by setUp touch
        // only that copy.
        LWCombatSession session = (LWCombatSession)Object.Instantiate(Resources.Load("Combat/CombatSessions/Rockstarn_Giaks_A1", typeof(LWCombatSession)));
        if (setUp != null)
            setUp(session);
        // Seed 7 makes every call draw the same numbers. The seed is then reset from the tick
        // count, so later random draws are no longer fixed.
        Random.seed = 7;
        LootSet loot = new LootSet(session);
        Random.seed = System.Environment.TickCount;
        return loot;
    }

    static bool HasMace(LootSet loot)
    {
        return loot.items.Any(i => i.Prototype.id == "Items/Weapons/Mace");
    }

    [Fact]
    public void ACombatsLootIsDrawnFromItsEnemiesListsWithMoreGoldOnHardAndTheSessionsOwnItemButNoWeaponOnEasy()
    {
        Play.Boot();
        App.CreateNewGame(-1, false);
        EnemyLootList giakLoot = Resources.Load<EnemyLootList>("Combat/Enemies/GiakLoot");

        LootSet normal = CombatLoot(GameState.DifficultyLevel.Normal);
        Assert.InRange(normal.items.Count, 3, 5);
        Assert.All(normal.items, i => Assert.Contains(giakLoot.items, l => l.itemPrototype.id == i.Prototype.id));
        Assert.True(normal.money > 0);
        // With the same draws, hard mode pays 1.5 times the normal gold, rounded, so 20 gold on
        // normal gives 30.
        Assert.Equal(Mathf.RoundToInt(normal.money * 1.5f), CombatLoot(GameState.DifficultyLevel.Hard).money);

        // A session's own lootObject is added on normal but not on easy, unless dropLootOnEasyMode
        // is set.
        Assert.True(HasMace(CombatLoot(GameState.DifficultyLevel.Normal, s => s.lootObject = "Items/Weapons/Mace")));
        Assert.False(HasMace(CombatLoot(GameState.DifficultyLevel.Easy, s => s.lootObject = "Items/Weapons/Mace")));
        Assert.True(HasMace(CombatLoot(GameState.DifficultyLevel.Easy, s => { s.lootObject = "Items/Weapons/Mace"; s.dropLootOnEasyMode = true; })));

        // With dontDropLoot set, the loot set is empty and carries no gold.
        LootSet none = CombatLoot(GameState.DifficultyLevel.Normal, s => s.dontDropLoot = true);
        Assert.True(none.IsEmpty());
        Assert.Equal(0, none.money);
    }
}
