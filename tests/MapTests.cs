using System.Linq;
using StorySchema;
using UnityEngine;
using Xunit;

public class MapTests
{
    const string MapName = "Rockstarn";

    static LWApplication App
    {
        get { return LWApplication.GetInstance(); }
    }

    // Starts a new game and reads its story to the map of the road, by the forest (where the old key lies) or by the
    // river (whose picklocks are taken and whose locked gate is skipped, as the combat with the Giaks is, as a
    // development build may).
    static void ReadToTheMap(bool forest, string dataPath = null)
    {
        StoryTests.StartStory(dataPath);
        Registry settings = App.Settings;
        Debug.isDebugBuild = true;
        settings.SetBool("Book/Debug/SkipCombat", true);
        settings.SetBool("Book/Debug/SkipMinigame", true);
        try
        {
            StoryTests.Branch(forest ? Icon.GoLeft : Icon.GoRight);
            if (!forest)
                StoryTests.TakeLoot();
            StoryTests.Branch(Icon.ActReckless);
        }
        finally
        {
            Debug.isDebugBuild = false;
            settings.SetBool("Book/Debug/SkipCombat", false);
            settings.SetBool("Book/Debug/SkipMinigame", false);
        }
    }

    // Reads the story to the map of the road and opens it with the book page's map button.
    static void OpenTheMap(bool forest, string dataPath = null)
    {
        ReadToTheMap(forest, dataPath);
        StoryTests.Press("OpenMap");
        Engine.Run(8f);
    }

    static MapLocation Location(string name)
    {
        return Object.FindObjectsOfType<MapLocation>().Single(l => l.name == name);
    }

    // Taps a location of the map twice: the first tap shows it, the second chooses it.
    static void Choose(string location, float seconds = 6f)
    {
        GameObject icon = Location(location).transform.Find("iconroot").gameObject;
        Assert.True(UICamera.Click(icon));
        Engine.Run(1f);
        Assert.True(UICamera.Click(icon));
        Engine.Run(seconds);
    }

    [Fact]
    public void ChoosingADestinationTravelsThereAndGoesOnWithTheStoryFromItsNodeAndTheSavedGameRemembersIt()
    {
        string data = System.IO.Directory.CreateTempSubdirectory().FullName;
        OpenTheMap(true, data);
        Assert.Equal("Watchtower", App.CurrentSave.CurrentLocationId);
        Assert.True(Location("Village").hasActiveDestination);
        Assert.True(Location("Ruins").hasActiveDestination);

        Choose("Village");
        Assert.Equal("Village", App.CurrentSave.CurrentLocationId);
        Assert.Equal("Do you want to write your story from here?", Popup("ConfirmPopupMap").objMessageLabel.text);
        Play.Click("YesButton", 5f);

        Assert.Equal("chapter_end", Book.Instance.StoryReadingState.CurrentNodeId);
        Assert.False(Location("Village").hasActiveDestination);
        Assert.False(App.CurrentGame.IsLocationVisited(MapName, "Ruins"));

        Play.Boot(data);
        Play.Click("WriteYourStoryButton", 2f);
        Play.Click("Slot1", 0.1f);
        Play.Click("Slot1", 10f);
        Assert.Equal("chapter_end", App.CurrentGame.GetMapChoiceDestination(App.CurrentStory.storyId, "road"));
        Assert.Equal("Village", App.CurrentSave.CurrentLocationId);
        Assert.True(App.CurrentGame.IsLocationVisited(MapName, "Village"));
    }

    // From the village, the ruins are two paths away (the ambush on the way skipped, as a development build may): the route
    // goes through the watchtower, the ruins' story is offered on arrival, and Lone Wolf can move on from there.
    [Fact]
    public void ADestinationTwoPathsAwayIsOfferedOnArrival()
    {
        OpenTheMap(true);
        Choose("Village");
        Play.Click("BackButton", 2f);
        Debug.isDebugBuild = true;
        App.Settings.SetBool("Book/Debug/SkipCombat", true);
        try
        {
            Choose("Ruins", 15f);
        }
        finally
        {
            Debug.isDebugBuild = false;
            App.Settings.SetBool("Book/Debug/SkipCombat", false);
        }

        Assert.Equal("Ruins", App.CurrentSave.CurrentLocationId);
        Assert.Equal("Do you want to write your story from here?", Popup("ConfirmPopupMap").objMessageLabel.text);
        Play.Click("BackButton", 2f);
        Choose("Ruins");
        Assert.NotNull(Play.Find("ConfirmPopupMap(Clone)"));
    }

    [Fact]
    public void ALocationTheStoryDoesNotAllowIsNotOffered()
    {
        OpenTheMap(false);

        Assert.True(Location("Village").hasActiveDestination);
        Assert.False(Location("Ruins").hasActiveDestination);
        Assert.False(Location("Ruins").transform.Find("iconroot").gameObject.activeInHierarchy);
    }

    static PopupController Popup(string name)
    {
        return Play.Find(name + "(Clone)").GetComponent<PopupController>();
    }

    // Wounds Lone Wolf, then taps the place where he stands on the map, which shows its meditation button, and presses it.
    static PlayerState Meditate(int seed)
    {
        OpenTheMap(true);
        PlayerState player = App.CurrentPlayerState;
        player.Health.Value = player.Health.MaxValueMod / 2f;
        player.Endurance.Value = 0f;
        player.KaiPower.Value = 0f;
        Choose("Watchtower", 2f);
        Play.Click("meditationroot", 2f);
        Assert.StartsWith("This place is quiet", Popup("MeditatePopup").objMessageLabel.text);
        Random.seed = seed;
        Play.Click("YesButton", 3f);
        return player;
    }

    [Fact]
    public void MeditatingRefillsTheStatsOverTime()
    {
        PlayerState player = Meditate(1);
        float health = player.Health.Value;
        Assert.InRange(health, player.Health.MaxValueMod / 2f + 1f, player.Health.MaxValueMod - 1f);
        Assert.True(player.KaiPower.Value > 0f);

        Engine.Run(10f);

        Assert.Equal(player.Health.MaxValueMod, player.Health.Value);
        Assert.Equal(player.KaiPower.MaxValueMod, player.KaiPower.Value);
        Assert.Null(Play.Find("MeditatePopup(Clone)"));
        Assert.True(App.CurrentGame.AlreadyMeditated);
        Assert.Null(Play.Find("meditationroot"));
    }

    [Fact]
    public void AnAmbushCutsTheMeditationShortAndStartsACombatWhereLoneWolfRests()
    {
        PlayerState player = Meditate(19);

        Assert.True(CombatTests.RunUntil(() => Engine.LoadedLevel == "LW_Rockstarn_Arena", 30f), "no combat");
        Assert.True(player.Endurance.Value < player.Endurance.MaxValueMod);
        Assert.Equal(GameState.CombatSessionInitiative.MeditationAmbush, App.CurrentGame.CurrentCombatSessionInitiative);
        Assert.StartsWith("cmb_random_Rockstarn_", App.CurrentGame.CurrentCombatSessionName);
        Assert.Equal("Watchtower", App.CurrentSave.CurrentLocationAfterAmbush);
    }

    // The way to the ruins always meets an ambush: a combat, or a Shianti cube as often, as the game's random draws it.
    internal static void AmbushedOnTheWayToTheRuins(int seed)
    {
        OpenTheMap(true);
        Random.seed = seed;
        Choose("Ruins", 20f);
        Assert.Equal("Ruins", App.CurrentSave.CurrentLocationAfterAmbush);
    }

    // Once the combat is won, the book reopens at the map node, Lone Wolf where he was stopped, the map button offering the loot.
    [Fact]
    public void AnAmbushOnTheWayIsACombatAfterWhichTheMapButtonOffersItsLoot()
    {
        AmbushedOnTheWayToTheRuins(1);
        Assert.Equal(GameState.CombatSessionInitiative.MapAmbush, App.CurrentGame.CurrentCombatSessionInitiative);
        Assert.StartsWith("cmb_random_Rockstarn_", App.CurrentGame.CurrentCombatSessionName);
        Assert.True(CombatTests.RunUntil(() => Object.FindObjectOfType<HintsPopupController>() != null, 30f), "no combat");
        Assert.Equal("LW_Rockstarn_Arena", Engine.LoadedLevel);
        Play.Click("BackButton");
        CombatTests.WinTheCombat();
        CombatTests.BackToTheBook();

        Assert.Equal("road", Book.Instance.StoryReadingState.CurrentNodeId);
        Assert.Equal("Ruins", App.CurrentSave.CurrentLocationId);
        Assert.True(Book.Instance.DynamicPageManager.CurrentPage.GetComponentInChildren<MapButtonController>().IsLooting);
        Assert.NotNull(StoryTests.Reach("MapLoot"));
    }

    [Fact]
    public void AfterAShiantiCubeMetOnTheWayTheMapGoesOnFromWhereItStoppedLoneWolf()
    {
        AmbushedOnTheWayToTheRuins(3);
        Assert.Equal("ShantiCubeTemple", Engine.LoadedLevel);
        Assert.Equal("ShantiCube_A1", App.CurrentGame.CurrentMinigameSession.descriptor);
        for (int i = 0; i < 60 && (ShantiCube.Instance == null || LoadingScreen.Instance().enabled); i++)
            Engine.Run(0.5f);
        Play.Click("GiveUpButton");
        Play.Click("YesButton");
        for (int i = 0; i < 60 && Engine.LoadedLevel != "BookMain"; i++)
            Engine.Run(0.5f);
        Engine.Run(5f);
        CharacterCreationTests.DismissHints();

        Assert.Equal("road", Book.Instance.StoryReadingState.CurrentNodeId);
        StoryTests.Press("OpenMap");
        Engine.Run(8f);
        Assert.True(Location("Ruins").hasActiveDestination);
        Choose("Ruins");
        Play.Click("YesButton", 5f);
        Assert.Equal("chapter_end", Book.Instance.StoryReadingState.CurrentNodeId);
        Assert.Equal("Ruins", App.CurrentSave.CurrentLocationId);
    }

    [Fact]
    public void TheMerchantOfALocationIsOfferedBesideTheStory()
    {
        ReadToTheMap(true);
        // The map of the book's bookmarks, before the page's map button: it shows the merchants the story has unlocked.
        Assert.True(UICamera.Click(GameObject.Find("BookmarkRoot/BookmarkRotation/ButtonRoot")));
        Engine.Run(1f);
        CharacterCreationTests.DismissHints();
        Assert.True(UICamera.Click(GameObject.Find("BookGui/Panels/Top/MapRoot/Rotation/Button")));
        Engine.Run(8f);
        CharacterCreationTests.DismissHints();
        Assert.True(Location("Village").hasActiveVendor);
        Assert.True(UICamera.Click(Book.Instance.DynamicPageManager.CurrentPage.gameObject));
        Engine.Run(2f);
        StoryTests.Press("OpenMap");
        Engine.Run(8f);

        Choose("Village");
        Assert.Equal("Do you want to write your story from here or talk to the merchant?", Popup("ConfirmPopupMapTwo").objMessageLabel.text);
        Play.Click("NoButton", 3f);

        Assert.NotNull(Play.Find("IngameBuy"));
        Assert.Equal("road", Book.Instance.StoryReadingState.CurrentNodeId);
    }

    [Fact]
    public void TheZoomButtonShowsTheWholeMapUntilATap()
    {
        OpenTheMap(true);
        Play.Click("ZoomButton", 2f);
        Assert.Equal("Rockstarn - The Watchtower", Object.FindObjectOfType<FullscreenMap>().label.text);

        Play.Click("InputBypass", 2f);
        Assert.Null(Play.Find("FullscreenMap"));
    }
}
