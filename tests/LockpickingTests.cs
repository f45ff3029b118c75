using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class LockpickingTests : System.IDisposable
{
    const float Radius = 200f;          // pixels from the keyhole to the middle of the picklock's handle
    static readonly Vector2 Center = new Vector2(512f, 384f);

    // Opens the cheats page of a development build and launches the lockpicking trial, with the picklocks given.
    static StorySchema.MinigameSession Launch(int picklocks)
    {
        Play.LaunchFromCheats("A1 (Interior)");
        GameState game = LWApplication.GetInstance().CurrentGame;
        if (picklocks > 0)
            game.CurrentSave.PlayerState.Equipment.Backpack.AddItem(Play.Item("Items/Gadgets/Picklock", picklocks));
        for (int i = 0; i < 80 && State() != "RUNNING"; i++)
            Engine.Run(0.5f);
        Assert.Equal("RUNNING", State());
        return game.CurrentMinigameSession;
    }

    public void Dispose()
    {
        Debug.isDebugBuild = false;
    }

    static LockpickingController Controller
    {
        get { return Object.FindObjectOfType<LockpickingController>(); }
    }

    static object Private(string field)
    {
        return typeof(LockpickingController).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller);
    }

    static string State()
    {
        return Controller != null ? Private("state").ToString() : null;
    }

    // Turns the picklock by its handle from one angle to another (degrees, 0 pointing down, counterclockwise), in steps.
    static void TurnPicklock(float from, float to)
    {
        for (float a = from; a != to; a = Mathf.MoveTowards(a, to, 20f))
        {
            float b = Mathf.MoveTowards(a, to, 20f);
            Vector2 delta = Direction(b) - Direction(a);
            Play.Swipe("Lockpick", delta.x, delta.y, 0.2f);
        }
        Engine.Run(0.5f);
    }

    static Vector2 Direction(float angle)
    {
        return new Vector2(Mathf.Sin(angle * Mathf.Deg2Rad), -Mathf.Cos(angle * Mathf.Deg2Rad)) * Radius;
    }

    // Turns the knife's handle, right of the keyhole, a hundred degrees clockwise over the time given.
    static void TurnKnife(float seconds)
    {
        Play.Swipe("Knife", -78f, -66f, seconds);
    }

    // The player moves the picklock round the keyhole and tries the knife at each place, until the lock gives.
    static void OpenTheLock(StorySchema.MinigameSession session)
    {
        for (float angle = 90f; angle < 315f && !session.isWon; angle += 20f)
        {
            TurnPicklock(angle, angle + 20f);
            TurnKnife(0.2f);
            Engine.Run(0.5f);
        }
    }

    // Presses the story's button of the locked gate and closes the tutorial that the game's first trial opens on.
    internal static void StartTheGatesTrial()
    {
        StoryTests.Press("PickLock");
        for (int i = 0; i < 80 && State() != "PAUSE"; i++)
            Engine.Run(0.5f);
        Play.Click("BackButton");
    }

    [Fact]
    public void TurningTheKnifeWithThePicklockInTheGreenZoneOpensTheLockAndStoresAWin()
    {
        StorySchema.MinigameSession session = Launch(0);
        OpenTheLock(session);

        Assert.True(session.isWon);
        Play.ReturnToBook();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ForcingTheKnifeInTheRedZoneBreaksThePicklockAndWithoutAnotherTheLockStaysShut()
    {
        StorySchema.MinigameSession session = Launch(1);
        LWEquipment equipment = LWApplication.GetInstance().CurrentPlayerState.Equipment;
        // The picklock starts at one end of its range; the far end lies in the red zone when the lock's solution is near.
        if ((float)Private("solutionValue") < 0.5f)
            TurnPicklock(90f, 315f);

        // Held past the keyhole's stop, the knife wears the picklock at the red zone's rate.
        TurnKnife(0.5f);
        Engine.Run(1f);
        Assert.Equal(1, equipment.GetItemCount(ItemTag.Picklock));
        Assert.InRange((float)Private("lockpickCurrentDurability"), 50f, Controller.lockpickDurability - 10f);

        TurnKnife(4f);
        Engine.Run(3f);
        Assert.Equal(0, equipment.GetItemCount(ItemTag.Picklock));
        Play.ReturnToBook();
        Assert.False(session.isWon);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void PauseResumesAndGivingUpAsksFirstThenLeavesTheLockShut()
    {
        StorySchema.MinigameSession session = Launch(0);

        Play.Click("PauseButton");
        Assert.Equal(0f, Time.timeScale);
        Play.Click("ResumeButton");
        Assert.Equal("RUNNING", State());
        Assert.Equal(1f, Time.timeScale);

        Play.Click("GiveUpButton");
        Assert.Equal(0f, Time.timeScale);
        Play.Click("NoButton");
        Assert.Equal("RUNNING", State());

        Play.Click("GiveUpButton");
        Play.Click("YesButton");
        Play.ReturnToBook();
        Assert.False(session.isWon);
        Assert.Empty(Engine.Exceptions);
    }

    // The story's locked gate, reached by the river road where the picklocks are taken, is picked with its button: the
    // trial, opened or given up, stores its result and the book goes on at the node it leads to (the courtyard, either
    // way), with the button showing the lock opened or left shut.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TheStorysLockedGateIsPickedWithThePicklocksFoundByTheRiverAndTheBookGoesOnPastIt(bool open)
    {
        StoryTests.StartStory();
        StoryTests.Branch(StorySchema.Icon.GoRight);
        StoryTests.TakeLoot();
        LWApplication app = LWApplication.GetInstance();
        Assert.Equal(2, app.CurrentPlayerState.Equipment.GetItemCount(ItemTag.Picklock));
        Assert.Equal("gate_locked", StoryTests.CurrentNode);

        StartTheGatesTrial();
        Assert.Equal("RUNNING", State());
        StorySchema.MinigameSession session = app.CurrentGame.CurrentMinigameSession;
        Assert.Equal("Lockpicking_A1", session.descriptor);
        if (open)
            OpenTheLock(session);
        else
        {
            Play.Click("GiveUpButton");
            Play.Click("YesButton");
        }
        Assert.Equal(open, session.isWon);

        MinigameButtonController button = null;
        for (int i = 0; i < 60 && (button == null || !button.IsPlayed); i++)
        {
            Engine.Run(0.5f);
            button = Object.FindObjectOfType<MinigameButtonController>();
        }
        Assert.Equal("BookMain", Application.loadedLevelName);
        Assert.Equal("courtyard", StoryTests.CurrentNode);
        PlayedMinigame played = app.CurrentGame.GetMinigameData("Act1Chapter1", "gate_locked");
        Assert.Equal(open, played.succeeded);
        Assert.Equal("courtyard", played.destination);
        Assert.Equal(open, button.IsWon);
        Assert.Same(open ? button.playedWonObject : button.playedFailedObject, button.GetActiveObject());
        Assert.True(button.GetActiveObject().activeInHierarchy);
        Assert.Equal(2, app.CurrentPlayerState.Equipment.GetItemCount(ItemTag.Picklock));
        Assert.NotNull(StoryTests.Reach("Choose"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithoutAPicklockTheStorysLockpickingButtonSaysSoAndTheTrialFails()
    {
        Play.Boot();
        LWApplication app = LWApplication.GetInstance();
        app.CreateNewGame(-1, false);
        var outcome = new StorySchema.OutcomeMinigame { session = new StorySchema.MinigameSession { type = StorySchema.MinigameType.Lockpicking, descriptor = "Lockpicking_A1", isWon = true } };
        app.CurrentStory = new StorySchema.Story { storyId = "Test", node = new[] { new StorySchema.Node { id = "Door", Item = outcome } } };
        GameObject button = (GameObject)Object.Instantiate(Resources.Load("Book/Prefabs/PageElements/LockpickingButton"));
        button.GetComponent<MinigameButtonController>().minigameOutcome = outcome;

        Play.Click("PickLock");

        Assert.Same(outcome.session, app.CurrentGame.CurrentMinigameSession);
        Assert.Equal("Door", outcome.session.nodeId);
        Assert.False(outcome.session.isWon);
        Assert.Equal("You don't have any picklocks to use", Play.Find("InfoPopup(Clone)").GetComponent<PopupController>().objMessageLabel.text);
        Assert.Equal("BookMain", Application.loadedLevelName);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheFirstTrialOfAGameOpensOnTheTutorialAndGoesOnWhenItCloses()
    {
        Play.Boot();
        LWApplication app = LWApplication.GetInstance();
        app.CreateNewGame(-1, false);
        app.FromCheatsPage = false;
        app.CurrentGame.CurrentMinigameSession = new StorySchema.MinigameSession { type = StorySchema.MinigameType.Lockpicking, descriptor = "Lockpicking_A1" };
        LoadingScreen.Instance().ShowLoadingForLandscape(() => Application.LoadLevelAsync(app.Settings.GetString("Book/BookToMinigameScene")));
        for (int i = 0; i < 80 && State() != "PAUSE"; i++)
            Engine.Run(0.5f);

        Assert.Equal("PAUSE", State());
        Assert.StartsWith("Drag the picklock", Play.Find("Page1").GetComponentInChildren<UniTextBox>().text);
        Assert.False(app.CurrentGame.CanShowTutorialLockpicking("Lockpicking"));
        Play.Click("BackButton");
        Assert.Equal("RUNNING", State());
        Assert.Null(Play.Find("LockpickingHintsPopup(Clone)"));
        Assert.Empty(Engine.Exceptions);
    }
}
