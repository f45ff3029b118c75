/*
 * Shows a modal popup and tears it down. Show locks rotation, stores the delegate, registers an
 * Android back handler, blocks page input, then chains the background and contents "Intro"
 * animations before reporting DidAppear. Taps on the shade, the three buttons or the device back
 * key all go through ButtonClicked. If the subclass and the delegate both allow it, Dismiss plays
 * the "Exit" animations in the reverse order, and OnDismissed then notifies listeners, pops the
 * back handler and destroys the object. ButtonClicked, Dismiss and OnDismissed all use
 * popupDelegate, so Show must run before any of them.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// A popup view controller.
/// </summary>
public class PopupController : MonoBehaviour
{
    /// <summary>
    /// Tells the delegate which control closed or pressed the popup; Back also stands for a shade
    /// tap and the device back key.
    /// </summary>
    public enum StandardButton
    {
        Back,
        Yes,
        No
    }

    public GameObject objBackground;
    public GameObject objContentsRoot;
    public GameObject objShade;
    public GameObject objBackButton;
    public GameObject objYesButton;
    public GameObject objNoButton;
    public UniTextBox objTitleLabel;
    public UniTextBox objMessageLabel;

    /// <summary>
    /// Token returned by AndroidBackManager in PushHandler and popped in OnDismissed.
    /// </summary>
    protected AndroidBackManager.Token backHandler;

    /// <summary>
    /// Each access calls GetComponent again rather than caching the result.
    /// </summary>
    private UIImageButton backButton
    {
        get { return objBackButton.GetComponent<UIImageButton>(); }
    }
    private UIImageButton yesButton
    {
        get { return objYesButton.GetComponent<UIImageButton>(); }
    }
    private UIImageButton noButton
    {
        get { return objNoButton.GetComponent<UIImageButton>(); }
    }

    private IPopupControllerDelegate popupDelegate;

    /// <summary>
    /// Non-null while an intro or exit chain is running, and ButtonClicked treats that as busy.
    /// </summary>
    private ContentAnimationPlayer animPlayer;

    protected void Awake()
    {
        // A tap on the shade counts as Back but plays no sound.
        UIEventListener listener = UIEventListener.Get(objShade);
        listener.onClick = delegate
        {
            ButtonClicked(StandardButton.Back, null);
        };

        if (objBackButton != null)
        {
            listener = UIEventListener.Get(objBackButton);
            listener.onClick = delegate
            {
                ButtonClicked(StandardButton.Back, "sfx_paper_cancel");
            };
        }

        if (objYesButton != null)
        {
            listener = UIEventListener.Get(objYesButton);
            listener.onClick = delegate
            {
                ButtonClicked(StandardButton.Yes, "sfx_paper_select");
            };
        }

        if (objNoButton != null)
        {
            listener = UIEventListener.Get(objNoButton);
            listener.onClick = delegate
            {
                ButtonClicked(StandardButton.No, "sfx_paper_select");
            };
        }
    }

    /// <summary>
    /// Sends a message to your subclasses.
    /// </summary>
    protected virtual void WillAppear() {}

    /// <summary>
    /// Sends a message to your subclasses.
    /// </summary>
    protected virtual void DidAppear() {}

    /// <summary>
    /// Sends a message to your subclasses.
    /// </summary>
    protected virtual void WillDisappear() {}

    /// <summary>
    /// Sends a message to your subclasses.
    /// </summary>
    protected virtual void DidDisappear() {}

    /// <summary>
    /// Return the priority of the pushed back handler.
    /// </summary>
    /// <returns>The button priority.</returns>
    protected virtual int BackButtonPriority()
    {
        // Default priority handed to AndroidBackManager; subclasses override it to change
        // precedence.
        return 50;
    }

    protected T GetPopupDelegate<T>() where T : IPopupControllerDelegate
    {
        return (T)popupDelegate;
    }

    protected void PushHandler()
    {
        // The device back key is routed through ButtonClicked as Back, so the busy check and the
        // dismiss veto apply to it too.
        backHandler = AndroidBackManager.PushHandler(
            delegate
            {
                ButtonClicked(PopupController.StandardButton.Back, null);
            }, 
            BackButtonPriority()
        );
    }
    
    /// <summary>
    /// Public interface to show the popup with a delegate.
    /// </summary>
    /// <param name="popDelegate"></param>
    public void Show(IPopupControllerDelegate popDelegate)
    {
        DeviceOrientationManager.Instance.LockRotation();
        popupDelegate = popDelegate;
        PushHandler();

        if (PageInputBypass.Instance != null)
        {
            PageInputBypass.Instance.Enable();
        }

        // Jumps the Exit animation to its end so the popup begins from its exited pose before the
        // Intro plays.
        animPlayer = new ContentAnimationPlayer(gameObject, "Exit");
        animPlayer.SkipAnimation();
        WillAppear();
        popupDelegate.PopupControllerWillAppear(this);

        AudioManager.instance.PlaySound("sfx_popup_in");

        if (BookstandFsm.Instance != null)
            BookstandFsm.Instance.OnEvent(s => s.OnPopupShown());
        

        // The background Intro plays first; its callback starts the contents Intro, whose own
        // callback clears animPlayer, reports DidAppear and releases the input bypass taken above.
        animPlayer = new ContentAnimationPlayer(
            objBackground, "Intro", delegate
            {
                animPlayer = new ContentAnimationPlayer(
                    objContentsRoot, "Intro", delegate
                    {
                        animPlayer = null;

                        DidAppear();
                        popupDelegate.PopupControllerDidAppear(this);

                        if (PageInputBypass.Instance != null)
                        {
                            PageInputBypass.Instance.Disable();
                        }
                    });
            });

        // When the player reports finished straight after construction, the appear steps run here
        // directly.
        if (animPlayer.HasFinished())
        {
            animPlayer = null;

            DidAppear();
            popupDelegate.PopupControllerDidAppear(this);

            if (PageInputBypass.Instance != null)
            {
                PageInputBypass.Instance.Disable();
            }
        }
    }

    /// <summary>
    /// Sets the title.
    /// </summary>
    /// <param name='title'>Title.</param>
    public void SetTitle(string title, bool suppressInitial = false)
    {
        objTitleLabel.text = title;
        objTitleLabel.FormatText(suppressInitialAnimation:suppressInitial);
        // The label is hidden when the title is null or empty, though the text is still assigned
        // and formatted.
        objTitleLabel.gameObject.SetActive(!string.IsNullOrEmpty(title));
    }

    /// <summary>
    /// Sets the message.
    /// </summary>
    /// <param name='message'>Message.</param>
    public void SetMessage(string message)
    {
        objMessageLabel.text = message;
        objMessageLabel.FormatText();
        objMessageLabel.gameObject.SetActive(!string.IsNullOrEmpty(message));
    }

    /// <summary>
    /// Raises the button clicked event.
    /// </summary>
    protected void ButtonClicked(StandardButton button, string sound = null)
    {
        // If an animation is currently in progress, ignore the tap.
        if (animPlayer != null)
        {
            return;
        }

        // The sound plays before the dismiss checks, so even a vetoed tap is heard.
        if (sound != null)
        {
            AudioManager.instance.PlaySound(sound);
        }

        // Mark this button clicked and perform an exit animation.
        if (CanDismiss(button))
        {
            // Dismisses only when CanDismiss and then the delegate both return true; a false from
            // either one leaves the popup open.
            if (popupDelegate.PopupControllerButtonPressed(this, button))
            {
                Dismiss(button, null);
            }
        }
    }

    /// <summary>
    /// Can the PopupController be dismissed by a certain button.
    /// </summary>
    protected virtual bool CanDismiss(StandardButton button)
    {
        return true;
    }

    /// <summary>
    /// Public interface to dismiss the popup.
    /// </summary>
    /// <param name="button">Button.</param>
    public virtual void Dismiss(
        StandardButton button, object extraInfo = null)
    {
        if (PageInputBypass.Instance != null)
        {
            PageInputBypass.Instance.Enable();
        }

        WillDisappear();
        // Reverses the intro order: the contents exit first, then the out sound plays, then the
        // background exits, then OnDismissed runs as a coroutine on this object.
        animPlayer = new ContentAnimationPlayer(
            objContentsRoot, "Exit", delegate
            {
                AudioManager.instance.PlaySound("sfx_popup_out");
                animPlayer = new ContentAnimationPlayer(
                    objBackground, "Exit", 
                    delegate
                    {
                        StartCoroutine(OnDismissed(button, extraInfo));
                    });
            });

        // On an immediate finish, OnDismissed is started on GUILocalization.Instance instead of on
        // this component.
        if (animPlayer.HasFinished())
        {
            animPlayer = null;
            GUILocalization.Instance.StartCoroutine(
                OnDismissed(button, extraInfo));
        }

        // Rotation is unlocked at once, before the exit animations end.
        DeviceOrientationManager.Instance.UnlockRotation();
    }

    /// <summary>
    /// Called when our exit animation has ended and we shoud actually destroy
    /// this object.
    /// </summary>
    protected IEnumerator OnDismissed(StandardButton button, object extraInfo)
    {
        // Clone how UIPanel does it
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            // Disabling the panel hides the popup for the frame that passes before it is
            // destroyed.
            panel.enabled = false;
        }

        yield return null;

        DidDisappear();
        if (BookstandFsm.Instance != null)
            BookstandFsm.Instance.OnEvent(s => s.OnPopupHidden());
        
        popupDelegate.PopupControllerDismissed(this, button, extraInfo);

        if (PageInputBypass.Instance != null)
        {
            PageInputBypass.Instance.Disable();
        }

        // Pops this popup's back handler so later back presses go to the next handler.
        backHandler.Pop();

        GameObject.Destroy(gameObject);
    }
}
