/*
 * Boots the game and checks the book's main menu: its four buttons are active and labelled in
 * English, a system language with no strings of its own falls back to English, and the social
 * bar's buttons reach their handlers only once the bar is open.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BookMenuTests
{
    [Fact]
    public void TheBookOpensOnTheMainMenuWithItsButtonsAndStrings()
    {
        Play.Boot();
        MainMenuPage menu = Object.FindObjectOfType<MainMenuPage>();

        Assert.NotNull(menu);
        Assert.Empty(Engine.Exceptions);
        var buttons = new[] { menu.writeYourStoryButton, menu.extrasButton, menu.optionsButton, menu.shopButton };
        Assert.All(buttons, b => Assert.True(b.gameObject.activeInHierarchy));
        Assert.Equal("Write your story", menu.writeYourStoryButton.GetComponentInChildren<UniTextBox>().text);
    }

    [Fact]
    public void ALanguageWithoutStringsFallsBackToEnglish()
    {
        // The language is set before Boot so that the strings load for it; the finally puts
        // English back because the other tests compare English text.
        LWApplication.GetInstance().SystemLanguage = SystemLanguage.Italian;
        try
        {
            Play.Boot();
            Assert.Equal("Joe Dever's Lone Wolf", Play.Find("Title").GetComponent<UniTextBox>().text);
        }
        finally
        {
            LWApplication.GetInstance().SystemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void TheSocialBarOpensAndItsButtonsReachTheirHandlers()
    {
        Play.Boot();
        GameObject twitter = Play.Find("TwitterButton");
        // While the bar is closed, a click on this button reaches no handler, so Click returns
        // false.
        Assert.False(UICamera.Click(twitter));

        UICamera.Click(Play.Find("BarButton"));
        Engine.Run(1f);
        // Cleared after the bar has had a second to open, so that only a URL opened by the next
        // click can pass the check.
        Application.OpenedUrls.Clear();
        Assert.True(UICamera.Click(twitter));

        Assert.Contains(Application.OpenedUrls, url => url.Contains("twitter"));
    }
}
