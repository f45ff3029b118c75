// Stand-in for PlayHaven (absent): content requests are recorded, nothing is shown.
using System.Collections.Generic;

public static class Playhaven
{
    /// <summary>The placements requested so far, in order.</summary>
    public static readonly List<string> ContentRequests = new List<string>();

    public static void sendContentRequest(string placement, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, string> parameters)
    {
        ContentRequests.Add(placement);
    }
}
