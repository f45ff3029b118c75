using UnityEngine;

/// <summary>
/// A book GUI button that can show a warning image and make its icon blink (bookmark, journal, character sheet, equipment status).
/// </summary>
public class BookGuiButtonWarning : BookGuiButton
{
    public GameObject warningImage;
    public float iconBlinkingSpeed = 1f;

    private bool iconBlinking;

    public void EnableWarningImage(bool flag)
    {
        warningImage.SetActive(flag);
    }

    public void SetForegroundSprite(string sprite)
    {
        foregroundImage.spriteName = sprite;
        foregroundImage.MakePixelPerfect();
    }

    public void EnableIconBlinking(bool flag)
    {
        iconBlinking = flag;
        if (!iconBlinking)
        {
            foregroundImage.alpha = 1f;
        }
    }

    private void Update()
    {
        if (iconBlinking)
        {
            foregroundImage.alpha = Mathf.PingPong(Time.realtimeSinceStartup * iconBlinkingSpeed, 1f);
        }
    }
}
