// Stand-in for Prime31's Etcetera plug-in (EtceteraAndroid): the rate-me prompt is never shown.
public static class EtceteraAndroid
{
    public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore = false)
    {
    }
}
