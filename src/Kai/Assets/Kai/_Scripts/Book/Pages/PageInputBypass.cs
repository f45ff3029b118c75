/*
 * Routes page input to listeners through one static instance, and both clicks and key presses
 * raise OnClickEventHandler. Enable and Disable are reference-counted. Each Enable switches on the
 * child colliders, and they are switched off only when the count returns to zero. IsEnabled
 * reports whether the count is above zero.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class PageInputBypass : MonoBehaviour
{
    private static PageInputBypass instance = null;

    private KeyEventComponent keyEventComponent = null;

    /// <summary>
    /// Event handler.
    /// </summary>
    public event System.Action OnClickEventHandler;

    /// <summary>
    /// Counts Enable calls not yet matched by Disable, so two Enable calls need two Disable calls
    /// before the colliders go off.
    /// </summary>
    private int enableCount = 0;

    public static PageInputBypass Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        // A second instance throws here before instance is reassigned, so the first one stays
        // registered.
        if (instance != null)
        {
            throw new Exception(string.Format(
                "An object of type {0} already exists: {1}", 
                GetType().ToString(), instance.name));
        }

        instance = this;
        enableCount = 0;
    }

    void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// A key press is handled exactly like a click and raises the same event.
    /// </summary>
    void OnKeyPressed(KeyCode c)
    {
        OnClick();
    }

#pragma warning disable 168	
    /// <summary>
    /// Shortly after this is called, collider.enabled = false because
    /// the UIButtonMessage sets the collider to enabled after calling OnClick.
    /// </summary>
    private IEnumerator EnableInputManagerOnNextFrame()
    {
        yield return null;
        KeyBindingManager.Instance.SetEnabled(true);
    }
#pragma warning restore

    /// <summary>
    /// Raises the click event.
    /// </summary>
    public void OnClick()
    {
        if (OnClickEventHandler != null)
        {
            OnClickEventHandler();
        }
    }

    /// <summary>
    /// Disable the PageInputBypass.
    /// </summary>
    public void Disable()
    {
        // An unmatched Disable logs and returns without changing the count, which keeps it from
        // going negative.
        if (enableCount == 0)
        {
            Log.LogWarning("Page input bypass is not enabled!");
            return;
        }

        enableCount--;

        if (enableCount == 0)
        {
            foreach (var collider in GetComponentsInChildren<Collider>())
            {
                if (!collider.enabled)
                {
                    Log.LogWarning("Inconsistent status! Collider was already disabled.");
                }

                collider.enabled = false;
            }
        }
    }

    /// <summary>
    /// Enable the PageInputBypass.
    /// </summary>
    public void Enable()
    {
        enableCount++;

        // Every Enable, not only the first, switches on any child collider it finds disabled.
        foreach (var collider in GetComponentsInChildren<Collider>())
        {
            if (!collider.enabled)
            {
                collider.enabled = true;
            }
        }
    }

    public bool IsEnabled()
    {
        return enableCount > 0;
    }
}
