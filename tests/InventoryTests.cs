/*
 * Exercises the inventory, journal, character sheet and loot popup of the book GUI by clicking and
 * dragging through its UI. Each test checks both what slots and texts show and what the player's
 * equipment and stats hold. StartReading opens a story page where the bookmark works, Give puts
 * items straight into the equipment, and OpenGui then opens a book page; most tests follow that
 * order because the bookmark exists only once reading has begun. Inspect and Popup work on the
 * item info popup, which is found by its clone name. Every test ends by asserting that the engine
 * recorded no exception.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class InventoryTests
{
    /// <summary>
    /// Read anew on each use from the application singleton, so it follows whichever player state
    /// is current after the latest boot.
    /// </summary>
    static PlayerState Player
    {
        get { return LWApplication.GetInstance().CurrentPlayerState; }
    }

    static LWEquipment Equipment
    {
        get { return Player.Equipment; }
    }

    /// <summary>
    /// Scene path of the bookmark page button that opens the inventory; OpenGui prefixes it with
    /// BookGui/.
    /// </summary>
    const string InventoryButton = "Panels/Bottom/InventoryRoot/Rotation/Button";

    // Starts the story and turns to its first page after the title, where the bookmark is enabled.
    static void StartReading()
    {
        StoryTests.StartStory();
        StoryTests.TurnPage();
        Engine.Run(3f);
    }

    // Puts items of that prototype in the bags, as a loot does.
    static LWItem Give(string prototype, int count = 1)
    {
        // Fails the test if the equipment refuses the item, for example when the bags are full.
        // The item is returned so the caller can change it, as is done with the axe's durability.
        LWItem given = Play.Item(prototype, count);
        Assert.True(Equipment.AddItem(given));
        return given;
    }

    // Opens the book GUI with the bookmark, then the page of its button at that path.
    internal static void OpenGui(string button)
    {
        // DismissHints runs after each click, so that a hint shown on a new page does not sit over
        // the next step.
        Click("BookmarkRoot/BookmarkRotation/ButtonRoot", 2f);
        CharacterCreationTests.DismissHints();
        Click("BookGui/" + button, 3f);
        CharacterCreationTests.DismissHints();
    }

    // Clicks the object at that path, then lets the game run.
    static void Click(string path, float seconds)
    {
        // UICamera.Click returns false when no camera takes the click, and the assert then names
        // the path.
        Assert.True(UICamera.Click(GameObject.Find(path)), "no camera takes the click on " + path);
        Engine.Run(seconds);
    }

    // Opens the item of that slot in the item info popup: the first click selects the slot, a click on the selected slot opens it.
    static void Inspect(string slot)
    {
        Play.Click(slot, 1f);
        // The second click is made only when the first did not open the popup, so a slot that was
        // already selected is not clicked twice.
        if (Play.Find("ItemInfoPopup(Clone)") == null)
            Play.Click(slot, 2f);
        Assert.NotNull(Play.Find("ItemInfoPopup(Clone)"));
    }

    // Clicks that button of the item info popup.
    static void Popup(string button, float seconds = 2f)
    {
        // Buttons are looked up under the popup's Root child, so a path such as
        // MultipleSelector/LeftArrowButton reaches nested buttons.
        Assert.True(UICamera.Click(Play.Find("ItemInfoPopup(Clone)").transform.Find("Root/" + button).gameObject));
        Engine.Run(seconds);
    }

    static string Item(string slot)
    {
        InventorySlot shown = Play.Find(slot).GetComponent<InventorySlot>();
        // Returns null for an empty slot, otherwise the prototype id of the slot's content.
        return shown.GetContent() != null ? shown.GetContent().Prototype.id : null;
    }

    static string Icon(string slot)
    {
        return Play.Find(slot).transform.Find("Icon").GetComponent<UISprite>().spriteName;
    }

    static string Text(string name)
    {
        return Play.Find(name).GetComponent<UniTextBox>().text;
    }

    [Fact]
    public void EquippingByDragOrFromThePopupSwapsWithTheBagAndAWornJewelChangesTheStats()
    {
        StartReading();
        ((LWWeapon)Give("Items/Weapons/Axe")).Durability = 40f;
        Give("Items/Jewels/Amulet");
        Give("Items/Weapons/Knives", 5);
        OpenGui(InventoryButton);
        // The five knives go to the Ammo slot, not the bag, which leaves the axe in Slot00 and the
        // amulet in Slot01.
        Assert.Equal("Knives", Icon("Ammo"));
        Assert.Equal("durability_damaged", Play.Find("Slot00").transform.Find("Durability/Icon").GetComponent<UISprite>().spriteName);
        string weapon = Equipment.MainWeapon.Prototype.id;
        // The starting weapon and stats are kept so they can be compared after each swap.
        float strength = Player.StrengthMod, health = Player.MaxHealthMod;

        // Dragging a bag item onto the worn slot swaps the two: the axe is worn and the old weapon
        // takes its bag slot.
        Play.Drag("Slot00", "MainWeapon");
        Assert.Equal("Items/Weapons/Axe", Equipment.MainWeapon.Prototype.id);
        Assert.Equal("Axe", Icon("MainWeapon"));
        Assert.Equal(weapon, Item("Slot00"));

        Inspect("MainWeapon");
        Assert.StartsWith("Damage 6-", Text("MainStat"));
        Popup("BackButton");
        Inspect("Slot00");
        // Use on a bag weapon equips it, which swaps the axe back into the bag.
        Popup("UseButton");
        Assert.Equal(weapon, Equipment.MainWeapon.Prototype.id);
        Assert.Equal("Items/Weapons/Axe", Item("Slot00"));

        Play.Drag("Slot01", "Necklace");
        Assert.Equal("Items/Jewels/Amulet", Equipment.Necklace.Prototype.id);
        // While worn, the amulet adds 2 strength and 400 max health. Moving it to Slot12 removes
        // the strength bonus again.
        Assert.Equal(strength + 2f, Player.StrengthMod);
        Assert.Equal(health + 400f, Player.MaxHealthMod);
        Play.Drag("Necklace", "Slot12");
        Assert.Null(Equipment.Necklace);
        Assert.Equal("Items/Jewels/Amulet", Item("Slot12"));
        Assert.Equal(strength, Player.StrengthMod);

        // an item goes only where it fits: the axe is no outfit, the amulet no belt's item
        Play.Drag("Slot00", "Armor");
        Play.Drag("Slot12", "Belt0");
        Assert.Equal("Items/Weapons/Axe", Item("Slot00"));
        Assert.Equal("Items/Jewels/Amulet", Item("Slot12"));
        Assert.Null(Equipment.Belt.GetSlotContent(0));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void APotionHealsOnlyAWoundedPlayerAndItsStackGoesDownOrOnTheBelt()
    {
        StartReading();
        Give("Items/Potions/Laumspur", 3);
        OpenGui(InventoryButton);

        Inspect("Slot00");
        Popup("UseButton");
        // At full health the potion is refused with a message, and the stack stays at 3.
        Assert.Equal("You can’t use this item now!", Text("CannotUseBeltActionText"));
        Assert.Equal(3, Equipment.Backpack.GetSlotContent(0).StackCounter);

        // back on the item's info, wounded as by a fight
        Popup("BackButton");
        // The expected health is 100 plus the refill points that the potion's belt action
        // declares; for example, 50 points would give 150.
        Player.Health.Value = 100f;
        float refill = Equipment.Backpack.GetSlotContent(0).BeltAction.LifeRefillPts;
        Popup("UseButton", 5f);
        // The use closes the popup, and the bag slot's label shows the 2 potions left.
        Assert.Null(Play.Find("ItemInfoPopup(Clone)"));
        Assert.Equal(100f + refill, Player.Health.Value);
        Assert.Equal("2", Play.Find("Slot00").transform.Find("StackCounter/Label").GetComponent<UILabel>().text);

        // Dragging the whole stack onto belt slot 1 empties Slot00 and keeps the count of 2.
        Play.Drag("Slot00", "Belt1");
        Assert.Null(Item("Slot00"));
        Assert.Equal(2, Equipment.Belt.GetSlotContent(1).StackCounter);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void DiscardingTakesOneOrTheCountChosenAndWhatIsAlwaysWornCannotBeDiscarded()
    {
        StartReading();
        Give("Items/Potions/Laumspur", 3);
        Give("Items/Weapons/Axe");
        OpenGui(InventoryButton);

        Inspect("Slot00");
        Popup("DiscardButton");
        // The discard selector starts at the full stack, 3 of 3. One left arrow click lowers it to
        // 2, so confirming discards two and leaves one.
        Assert.Equal("3 / 3", Text("StackNumberText"));
        Popup("MultipleSelector/LeftArrowButton", 0.5f);
        Assert.Equal("2 / 3", Text("StackNumberText"));
        Popup("ConfirmButton");
        Assert.Equal(1, Equipment.Backpack.GetSlotContent(0).StackCounter);

        Inspect("Slot01");
        Popup("DiscardButton");
        // A single item gets a plain confirmation text instead of the count selector.
        Assert.NotNull(Play.Find("ConfirmDiscardSingleText"));
        Popup("ConfirmButton");
        Assert.Null(Item("Slot01"));
        Assert.Equal(0, Equipment.GetItemCount(Resources.Load<LWItemPrototype>("Items/Weapons/Axe")));

        // The worn main weapon's popup offers neither a discard button nor a use button.
        Inspect("MainWeapon");
        Assert.Null(Play.Find("DiscardButton"));
        Assert.Null(Play.Find("UseButton"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheJournalShowsTheObjectiveTheStoryItemsAndTheCodexEntriesUnlocked()
    {
        StartReading();
        StoryTests.TurnPage();
        Engine.Run(3f);
        OpenGui("Panels/Top/JournalRoot/Rotation/Button");

        Assert.Equal("Return to the Kai monastery before the Giaks reach it.", Text("ObjectiveDescription"));
        Assert.Equal("KaiLetter", Play.Find("StoryItem00").transform.Find("ScaledRoot/Icon").GetComponent<UISprite>().spriteName);
        // The second story item slot is empty, so its collider is disabled and it cannot be
        // clicked.
        Assert.False(Play.Find("StoryItem01").collider.enabled);
        Play.Click("StoryItem00", 2f);
        Assert.Equal("Letter of the Kai", Text("ItemName"));
        // Story items have no discard button.
        Assert.Null(Play.Find("DiscardButton"));
        Popup("BackButton");

        Play.Click("CodexButton", 2f);
        CharacterCreationTests.DismissHints();
        Play.Click("CategoryNotablePeople", 2f);
        // FindObjectOfType returns one entry button, and the test expects that button to be Kai.
        Assert.Equal("Kai", Object.FindObjectOfType<CodexEntryButton>().Entry.title);
        Play.Click("CodexEntryButton(Clone)", 2f);
        Assert.Equal("Kai", Text("EntryTitle"));
        // The journal's back button is reached by its full path. Two clicks lead from the entry
        // page back to where CategoryMonstersAndCreatures can be clicked.
        Click("Scroll/Pages/JournalPage/ContentRoot/GearsRoot/SideButtonsParent/RotationRoot/BackButton", 2f);
        Click("Scroll/Pages/JournalPage/ContentRoot/GearsRoot/SideButtonsParent/RotationRoot/BackButton", 2f);
        Play.Click("CategoryMonstersAndCreatures", 2f);
        CodexEntryButton giaks = Object.FindObjectOfType<CodexEntryButton>();
        Assert.Null(giaks.Entry);
        Assert.True(giaks.lockedLabel.enabled);
        Assert.Empty(Engine.Exceptions);
    }

    static string Stat(CharacterSheetStatMonitor.StatType stat)
    {
        // Each stat's row object is named after its StatType value, for example Strength, and the
        // shown number is in its Value child.
        return Play.Find(stat.ToString()).transform.Find("Value").GetComponent<UniTextBox>().text;
    }

    [Fact]
    public void TheCharacterSheetShowsTheStatsOfTheEquipmentWornAndItsButtonsOpenTheirInfo()
    {
        StartReading();
        Give("Items/Jewels/Amulet");
        OpenGui("Panels/Top/CharacterRoot/Rotation/Button");
        // The sheet shows strength rounded up, so a modifier of 12.3 would show as 13.
        Assert.Equal(Mathf.CeilToInt(Player.StrengthMod).ToString(), Stat(CharacterSheetStatMonitor.StatType.Strength));
        // The values as shown are kept so they can be compared once the amulet is worn.
        string strength = Stat(CharacterSheetStatMonitor.StatType.Strength), health = Stat(CharacterSheetStatMonitor.StatType.Vitality);

        Play.Click("Main1", 2f);
        Assert.Equal("Quick attack", Text("Title"));
        Play.Back("ItemTechniqueInfoPopup(Clone)");
        Play.Click("MainWeaponBuff", 2f);
        Assert.Equal("Master every sword technique to unlock this bonus.", Play.Find("Heading").GetComponentInChildren<UniTextBox>().text);
        Play.Back("WeaponBuffInfoPopup(Clone)");
        Play.Click("MainWeapon", 2f);
        Assert.Equal("Sword", Text("ItemName"));
        Popup("BackButton");
        Play.Click("StatsInfoButton", 2f);
        Play.Click("NextButton", 1f);
        // NextButton moves the stats info to its second and last section, which is shown as 2/2.
        Assert.Equal("2/2", Play.Find("StatsInfoPopup(Clone)").GetComponent<StatsInfoPopupController>().objSectionsCtrlsLabel.text);
        Play.Back("StatsInfoPopup(Clone)");

        Play.Click("KaiButton", 2f);
        Play.Click("Kai1", 2f);
        Assert.Equal("Sixth Sense", Text("Title"));
        Play.Back("KaiTechniqueInfoPopup(Clone)");
        Play.Click("SwordButton", 2f);
        // Only the first of the three sword techniques starts unlocked.
        Assert.Equal(new[] { true, false, false }, new[] { "SwordOfTheSun1", "SwordOfTheSun2", "SwordOfTheSun3" }.Select(b => Play.Find(b).GetComponent<CharacterSheetTechniqueButton>().IsUnlocked()));

        // the amulet worn raises the stats the sheet shows
        OpenGui(InventoryButton);
        Play.Drag("Slot00", "Necklace");
        OpenGui("Panels/Top/CharacterRoot/Rotation/Button");
        // The shown values parse as integers. The amulet adds 2 strength and 400 vitality, so a
        // strength of 10 would become 12.
        Assert.Equal((int.Parse(strength) + 2).ToString(), Stat(CharacterSheetStatMonitor.StatType.Strength));
        Assert.Equal((int.Parse(health) + 400).ToString(), Stat(CharacterSheetStatMonitor.StatType.Vitality));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheModelOfLoneWolfWearsTheEquipment()
    {
        StartReading();
        Give("Items/Weapons/Axe");
        OpenGui(InventoryButton);
        Play.Click("LoneWolfModelButton", 2f);
        // The model view replaces the inventory page, so InventoryRoot is gone while the model is
        // shown.
        Assert.Null(Play.Find("InventoryRoot"));
        Assert.NotNull(Play.Find("Sword(Clone)"));
        Assert.NotNull(Play.Find("Dagger(Clone)"));
        Assert.NotNull(Play.Find("KaiCloak"));

        // Toggling the model off brings the slots back for the drag. Once the axe is worn, the
        // model carries an axe instead of the sword.
        Play.Click("LoneWolfModelButton", 2f);
        Play.Drag("Slot00", "MainWeapon");
        Play.Click("LoneWolfModelButton", 2f);
        Assert.NotNull(Play.Find("Axe(Clone)"));
        Assert.Null(Play.Find("Sword(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFullBagRefusesTheLootUntilTheInventoryOpenedFromThePopupMakesRoom()
    {
        StoryTests.StartStory();
        StoryTests.Branch(StorySchema.Icon.GoLeft);
        StoryTests.Branch(StorySchema.Icon.GoLeft);
        // Iron is added until AddItem returns false, so the bag has no room for the loot's mace.
        while (Equipment.AddItem(Resources.Load<LWItemPrototype>("Items/Crafting/Iron").Instantiate()))
        {
        }
        StoryTests.Press("TakeLoot");
        Play.Click("LootItem(Clone)", 2f);
        Popup("UseButton");
        Assert.NotNull(Play.Find("FullInventoryText"));
        Assert.Equal(0, Equipment.GetItemCount(Resources.Load<LWItemPrototype>("Items/Weapons/Mace")));

        // The popup's inventory button opens the inventory page, where the first bag item is
        // discarded to free a slot.
        Popup("InventoryButtonRoot", 3f);
        CharacterCreationTests.DismissHints();
        Assert.NotNull(Play.Find("InventoryPage"));
        Inspect("Slot00");
        Popup("DiscardButton");
        Popup("ConfirmButton");
        Assert.Null(Item("Slot00"));

        // The loot is opened again, and the mace now takes the freed Slot00. With the loot
        // emptied, the story moves on to road.
        StoryTests.Press("TakeLoot");
        Play.Click("LootItem(Clone)", 2f);
        Popup("UseButton", 3f);
        Assert.Equal("Items/Weapons/Mace", Equipment.Backpack.GetSlotContent(0).Prototype.id);
        Assert.Equal("road", StoryTests.CurrentNode);
        Assert.Empty(Engine.Exceptions);
    }
}
