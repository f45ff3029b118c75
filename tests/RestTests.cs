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
    }
}
