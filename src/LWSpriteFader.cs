/*
 * Fades a UISprite toward a target color in one of two ways. The two-argument FadeToColor runs the
 * fade from Update by enabling this component. The three-argument overload is a coroutine the
 * caller must start. Both activate the object, and a fade ending at zero alpha deactivates it.
 */
using System;
using System.Collections;
using UnityEngine;


public class LWSpriteFader : MonoBehaviour
{
    private UISprite uiSprite;
    private Color startColor;
    private Color endColor;
    private float amount;
    private float speed;

    void Awake()
    {
        uiSprite = gameObject.GetComponent<UISprite>();
        enabled = false;
        gameObject.SetActive(false);
    }

    void Update()
    {
        if (amount < 1)
        {
            // speed is 1/seconds, so a 0.5 s fade adds 2 per second and reaches 1 after half a
            // second; the else branch then runs on the next frame.
            amount = Mathf.Min(1, amount + Time.deltaTime * speed);
            uiSprite.color = Color.Lerp(startColor, endColor, amount);
        }
        else
        {
            if (uiSprite.color.a == 0)
                gameObject.SetActive(false);

            enabled = false;
        }
    }

    public void FadeToColor(Color color, float seconds)
    {
        startColor = uiSprite.color;
        endColor = color;
        amount = 0.0f;
        speed = 1.0f / seconds;

        enabled = true;
        gameObject.SetActive(true);
    }


    public IEnumerator FadeToColor(Color color, float duration, Action onEndDelegate)
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        float timer = 0.0f;
        Color startColor = uiSprite.color;

        while (timer < duration)
        {
            uiSprite.color = Color.Lerp(startColor, color, timer / duration);
            yield return null;

            timer += Time.deltaTime;
        }

        // The loop exits before timer/duration reaches 1, so the exact target is set here; a
        // duration of zero or less skips the loop entirely.
        uiSprite.color = color;

        if (color.a == 0.0f)
            gameObject.SetActive(false);

        if (onEndDelegate != null)
            onEndDelegate();
    }
}
