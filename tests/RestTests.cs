using UnityEngine;
using Xunit;

public class RestTests
{
    // A tap on the pages while a story page comes in reaches the page through the input bypass's collider, and the
    // page shows at once.
    [Fact]
    public void ATapOnThePagesSkipsTheIntroOfAStoryPage()
    {
        StoryTests.StartStory();
        Collider pages = Play.Find("PagesCollider").GetComponent<Collider>();
        StoryTests.TapTheCorner();
        // Waits up to 60 frames of 0.02 s, 1.2 s in all, for the intro to enable the pages'
        // collider.
        for (int frame = 0; frame < 60 && !pages.enabled; ++frame)
            Engine.Run(0.02f);

        // After the tap, both the bypass and the collider are off, which means the page has
        // finished its intro.
        Play.Click("PagesCollider", 0.1f);
        Assert.False(PageInputBypass.Instance.IsEnabled());
        Assert.False(pages.enabled);
        Assert.Empty(Engine.Exceptions);
    }

    // With the cheats page's quality debugger on, a belt button of the combat sets the quality level through the arena's
    // quality manager, and the arena's decorations allowed only at higher levels go.
    [Fact]
    public void TheQualityDebuggerLowersTheArenasQuality()
    {
        try
        {
            // the temple's session, whose Lone Wolf carries gadgets on his belt
            CombatTests.StartCombatFromCheats("T1 (Arena)");
            // The finally block turns this off and puts back the quality level, the pause and the
            // release flag, so later tests run as usual.
            QualityManager.useQualityDebugger = true;
            GameObject grass = Play.Find("Grass");
            Assert.NotNull(grass);

            Play.Click("BeltButton1", 0.1f);
            // Level 0 is the lowest, and at it the grass is switched off.
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            Assert.False(grass.activeSelf);
            Assert.Empty(Engine.Exceptions);
        }
        finally
        {
            QualityManager.useQualityDebugger = false;
            QualitySettings.SetQualityLevel(2);
            TimeManager.Instance.SetPause(false);
            Debug.isDebugBuild = false;
        }
    }
}
