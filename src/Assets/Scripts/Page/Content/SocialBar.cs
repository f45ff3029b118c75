/*
 * Slides a social button bar along its local y axis between 0 (hidden) and openedOffset (shown),
 * using a state enum and coroutines timed with unscaled delta time. Clicks start OpenBar or
 * CloseBar only from the settled HIDDEN or SHOWN states, so clicks during an animation are
 * ignored. While the bar is shown, an input bypass collider is enabled so any press or click
 * closes it. Disable cancels a running open or close and slides the bar to -openedOffset, after
 * which clicks no longer move it. LateUpdate pins the whole object to the bottom of the GUI
 * camera's view every frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SocialBar : MonoBehaviour
{
    enum State
    {
        SHOWN,
        SHOWING,
        HIDDEN,
        HIDING,
        DISABLING,
        DISABLED
    }
    
    State state;
    
    public GameObject barButton;
    public GameObject inputBypass;
    public UISprite achievementButtonSprite;
    public Blinker buttonBlinker;
    
    public Transform movingRoot;
    public float openedOffset;
    public float animationTime;
    
    // Public Methods
    public void Disable()
    {
        if (state == State.DISABLING || state == State.DISABLED)
        {
            return;
        }
        
        if (state == State.HIDING)
        {
            // The string overload of StopCoroutine only stops coroutines started by name, which is
            // why OnBarButtonClicked starts OpenBar and CloseBar with strings.
            StopCoroutine("CloseBar");
        }
        else if (state == State.SHOWING)
        {
            StopCoroutine("OpenBar");
        }        
        
        state = State.DISABLING;
        StartCoroutine(DisableBar());
    }
    
    // Private Methods
    IEnumerator DisableBar()
    {
        buttonBlinker.Stop();
        inputBypass.GetComponent<Collider>().enabled = false;
        
        float timer = 0;
        // Starts from the current y rather than 0 or openedOffset because Disable can interrupt a
        // half-finished move. For example, if the bar is at openedOffset/2, it slides from there
        // to -openedOffset.
        float initialCurOffset = movingRoot.localPosition.y;
        
        while (timer < animationTime)
        {
            timer += TimeManager.Instance.GetUnscaledDeltaTime();
            float curOffset = Mathf.Lerp(initialCurOffset, -openedOffset, timer / animationTime);
            SetMovingRootPosition(curOffset);
            yield return null;            
        }
        
        // Snaps to the exact end value because the last timer step usually overshoots
        // animationTime. If animationTime is 0, the loop is skipped and only this snap happens.
        SetMovingRootPosition(-openedOffset);
        state = State.DISABLED;
        SetSocialButtonsEnabled(false);      
        SetSocialBarButtonFlipped(false);
    }
    
    void Awake()
    {
        // Sets up the same resting layout that CloseBar leaves: y at 0, bypass and button
        // colliders off, and the arrow unflipped.
        state = State.HIDDEN;
        inputBypass.GetComponent<Collider>().enabled = false;
        SetSocialButtonsEnabled(false); 
        SetSocialBarButtonFlipped(false);  
        Vector3 pos = movingRoot.localPosition;
        pos.y = 0;
        movingRoot.localPosition = pos;
        
        UIEventListener listener = UIEventListener.Get(barButton);
        listener.onClick = OnBarButtonClicked;
        
        listener = UIEventListener.Get(inputBypass);
        listener.onPress = OnInputBypassPressed;
        listener.onClick = OnInputBypassClicked;
        
    }
    
    void SetMovingRootPosition( float offset)
    {
        Vector3 pos = movingRoot.localPosition;
        pos.y = offset;
        movingRoot.localPosition = pos;
    }
    
    void SetSocialButtonsEnabled(bool enabledValue)
    {
        // Turns every collider under the buttons root on or off, so the buttons can only be hit
        // while the bar is fully shown.
        Transform root = transform.FindChild("SocialBar/SocialButtonsRoot");
        Collider[] allChildColliders = root.GetAllComponentsInChildren<Collider>();
        foreach (Collider c in allChildColliders)
        {
            c.enabled = enabledValue;
        }
    }

    //Mirrors the barButton icon arrow
    void SetSocialBarButtonFlipped(bool flipped)
    {
        Transform iconRoot = barButton.transform.FindChild("IconRoot");
        Vector3 scale = iconRoot.localScale;
        // A negative y scale mirrors the arrow vertically, while the 1.2 magnitude stays the same
        // in both states.
        scale.y = flipped ? 1.2f : -1.2f;
        iconRoot.localScale = scale;
    }
    
    void OnBarButtonClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_button_select");
        
        switch (state)
        {
        case State.HIDDEN:
            state = State.SHOWING;
            StartCoroutine("OpenBar");
            break;
            
        case State.SHOWN:
            state = State.HIDING;
            StartCoroutine("CloseBar");
            break;
        }
    }
    
    void OnInputBypassClicked(GameObject sender)
    {
        if (state == State.SHOWN)
        {
            OnBarButtonClicked(sender);
        }
    }
    
    void OnInputBypassPressed(GameObject sender, bool pressed)
    {
        if (pressed && state == State.SHOWN)
        {
            OnBarButtonClicked(sender);
            // Asks NGUI to raycast the input again, now that CloseBar has already turned off the
            // bypass collider before its first yield, so the same press can reach what lies
            // beneath.
            UICamera.reprocessInput = true;
        }
    }

    void UpdateAchievementButton() {

        // Called on each open and whenever the app regains focus, so a sign-in change made outside
        // the app shows on return.
        if (PlayGameServices.isSignedIn())
        {
            achievementButtonSprite.spriteName = "social_googleplay";
        }
        else
        {
            achievementButtonSprite.spriteName = "social_google+";
        }

        achievementButtonSprite.MarkAsChanged();

    }

    void OnApplicationFocus(bool focus) {
        if (focus) {
            UpdateAchievementButton();
        }
    }

    IEnumerator OpenBar()
    {
        UpdateAchievementButton();
        AudioManager.instance.PlaySound("sfx_gear_social_in");
        buttonBlinker.Stop();
        float timer = 0;
        
        while (timer < animationTime)
        {
            timer += TimeManager.Instance.GetUnscaledDeltaTime();
            float curOffset = Mathf.Lerp(0, openedOffset, timer / animationTime);
            SetMovingRootPosition(curOffset);
            yield return null;            
        }
        
        SetMovingRootPosition(openedOffset);           
        state = State.SHOWN;
        SetSocialButtonsEnabled(true);
        SetSocialBarButtonFlipped(true);
        // The bypass is turned on only after the bar is fully open, so a press during opening
        // cannot start a close.
        inputBypass.GetComponent<Collider>().enabled = true;
    }
    
    IEnumerator CloseBar()
    {
        AudioManager.instance.PlaySound("sfx_gear_social_out");
        inputBypass.GetComponent<Collider>().enabled = false;
        float timer = 0;
        while (timer < animationTime)
        {
            timer += TimeManager.Instance.GetUnscaledDeltaTime();
            float curOffset = Mathf.Lerp(openedOffset, 0, timer / animationTime);
            SetMovingRootPosition(curOffset);
            yield return null;            
        }
        
        SetMovingRootPosition(0);           
        state = State.HIDDEN;
        SetSocialButtonsEnabled(false); 
        SetSocialBarButtonFlipped(false);     
        // Only a completed close resumes the blinker. Disable stops it and nothing resumes it
        // afterwards.
        buttonBlinker.Resume();
    }
    
    void LateUpdate()
    {
        Vector3 pos = transform.position;
        // A far-off y is converted to viewport space and clamped to the 0..1 range, which sets y
        // to the world height of the camera's bottom edge while keeping the object's x and z.
        pos.y = -10000;

        // Clamping the bar position to the screen
        Camera cam = BookstandFsm.Instance.GuiCamera;
        Vector3 screenPos = cam.WorldToViewportPoint(pos);
        screenPos.x = Mathf.Clamp01(screenPos.x);
        screenPos.y = Mathf.Clamp01(screenPos.y);
        pos.y = cam.ViewportToWorldPoint(screenPos).y;
        transform.position = pos;
    }
}
