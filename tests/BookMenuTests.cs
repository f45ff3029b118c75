using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BookMenuTests
{
    // Starts the game as the host does: the first scene of the build, then a few frames.
    static void Boot()
    {
        Engine.Reset();
        Application.persistentDataPath = Directory.CreateTempSubdirectory().FullName;
        Engine.RegisterBuilders(typeof(BuildSettings).Assembly);
        Application.LoadLevel(BuildSettings.Scenes[0]);
        Engine.Run(2f);
    }

    static GameObject Find(string name)
    {
        return Object.FindObjectsOfType<Transform>().First(t => t.name == name).gameObject;
    }

    [Fact]
    public void TheBookOpensOnTheMainMenuWithItsButtonsAndStrings()
    {
        Boot();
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
        LWApplication.GetInstance().SystemLanguage = SystemLanguage.Italian;
        try
        {
            Boot();
            Assert.Equal("Joe Dever's Lone Wolf", Find("Title").GetComponent<UniTextBox>().text);
        }
        finally
        {
            LWApplication.GetInstance().SystemLanguage = SystemLanguage.English;
        }
    }

    [Fact]
    public void TheSocialBarOpensAndItsButtonsReachTheirHandlers()
    {
        Boot();
        GameObject twitter = Find("TwitterButton");
        Assert.False(UICamera.Click(twitter));

        UICamera.Click(Find("BarButton"));
        Engine.Run(1f);
        Application.OpenedUrls.Clear();
        Assert.True(UICamera.Click(twitter));

        Assert.Contains(Application.OpenedUrls, url => url.Contains("twitter"));
    }
}
