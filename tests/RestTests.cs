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
        GameObject corner = Play.Find("FlipForwardCenter");
        for (int tap = 0; tap < 2; ++tap)
        {
            Assert.True(UICamera.Press(corner, true));
            Engine.Run(0.05f);
            UICamera.Press(corner, false);
            Engine.Run(0.1f);
        }
        for (int frame = 0; frame < 60 && !pages.enabled; ++frame)
            Engine.Run(0.02f);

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
            Debug.isDebugBuild = true;
            Play.Boot();
            Play.Click("CheatsButton", 2f);
            Play.ClickText("T1 (Arena)", 0f);
            Assert.True(CombatTests.RunUntil(() => Engine.LoadedLevel == "LW_Rockstarn_Arena" && CombatTests.PlayersTurn(), 30f));
            QualityManager.useQualityDebugger = true;
            GameObject grass = Play.Find("Grass");
            Assert.NotNull(grass);

            Play.Click("BeltButton1", 0.1f);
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
