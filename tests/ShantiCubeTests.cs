/*
 * Launches the cube trial from the cheats page and plays it with taps, drags and a twist. Dispose,
 * which xUnit calls after each test, turns off the development flag that LaunchFromCheats sets.
 */
using UnityEngine;
using Xunit;

public class ShantiCubeTests : System.IDisposable
{
    // Opens the cheats page of a development build and launches the Shianti cube trial.
    static StorySchema.MinigameSession Launch()
    {
        Play.LaunchFromCheats("A1 (Temple)");
        // The session is held before waiting, so a test can read isWon from it after the trial
        // returns to the book.
        StorySchema.MinigameSession session = LWApplication.GetInstance().CurrentGame.CurrentMinigameSession;
        // Polls in half-second steps, for up to 30 seconds, until the cube exists and the loading
        // screen is gone.
        for (int i = 0; i < 60 && (ShantiCube.Instance == null || LoadingScreen.Instance().enabled); i++)
            Engine.Run(0.5f);
        Assert.False(LoadingScreen.Instance().enabled);
        return session;
    }

    public void Dispose()
    {
        Debug.isDebugBuild = false;
    }

    // Taps the block where it shows on screen.
    static void Turn(string block)
    {
        // A zero-length swipe is a tap at the block's screen point.
        Play.Swipe(block, 0f, 0f, 0.1f);
        Engine.Run(0.2f);
    }

    // Drags the cube by the pixels given: 225 pixels turn it a quarter.
    static void Roll(float dx, float dy)
    {
        Play.Swipe("ShantiCube", dx, dy, 0.5f);
        Engine.Run(0.2f);
    }

    static bool IsOn(string block)
    {
        return Play.Find(block).GetComponent<BlockButton>().IsOn();
    }

    [Fact]
    public void TurningTheBlocksThatMatchTheWardsOpensTheCubeAndStoresAWin()
    {
        StorySchema.MinigameSession session = Launch();

        Turn("SunBlock");
        Roll(0f, -225f);    // the top face comes to the front
        Turn("StarBlock");
        // Sun and Star alone do not win; turning HandBlock as well does.
        Assert.True(IsOn("SunBlock") && IsOn("StarBlock"));
        Assert.False(session.isWon);
        Roll(225f, 0f);     // the left face comes to the front
        Turn("HandBlock");

        Assert.True(session.isWon);
        Play.ReturnToBook();
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWrongBlockKeepsTheCubeShutAndARestartPutsItBackAsItStarted()
    {
        Launch();
        GameObject cube = Play.Find("ShantiCube");
        // Null only when the reset button's collider is off, so no reset is offered before a move.
        Assert.Null(Play.Find("ResetButton").GetComponent<Collider>().enabled ? "available" : null);

        Turn("SunBlock");
        Roll(0f, 225f);     // the bottom face comes to the front
        Turn("EyeBlock");
        Assert.True(IsOn("EyeBlock"));
        Vector3 right = cube.transform.right;
        Play.Find("InputArea").GetComponent<RotationGestureRecognizer>().Twist(new Vector2(512f, 384f), 90f, 0.5f);
        // A 90 degree twist turns the cube's right axis by 90 degrees, give or take one.
        Assert.Equal(90f, Vector3.Angle(right, cube.transform.right), 1);

        Play.Click("ResetButton");
        // Reset turns the blocks off, restores the starting rotation and disables itself again.
        Assert.False(IsOn("SunBlock") || IsOn("EyeBlock"));
        Assert.Equal(Quaternion.identity, cube.transform.localRotation);
        Assert.False(Play.Find("ResetButton").GetComponent<Collider>().enabled);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void GivingUpAsksFirstThenStoresALoss()
    {
        StorySchema.MinigameSession session = Launch();

        Play.Click("GiveUpButton");
        // No keeps the trial running; only the second give-up, confirmed with Yes, ends it as a
        // loss.
        Play.Click("NoButton");
        Assert.NotNull(ShantiCube.Instance);
        Play.Click("GiveUpButton");
        Play.Click("YesButton");

        Play.ReturnToBook();
        Assert.False(session.isWon);
        Assert.Empty(Engine.Exceptions);
    }
}
