/*
 * Offers a static fullscreen movie call whose body is empty.
 */
using UnityEngine;

public class LoneWolfVideoPlayer
{
    public static void PlayFullscreenMovie(string assetPath, string subtitlesData, string skipText)
    {
    }
}
