/*
 * Shows the result of a combat QTE: it plays a success or fail sound, reveals the matching root
 * object and plays its animation through an UnscaledAnimationPlayer. When the animation ends, it
 * runs the caller's callback and destroys the object. Awake hides both roots beforehand.
 */
using UnityEngine;

public class LWCombatQTEResultFeedback : MonoBehaviour 
{
    public string successAnimation;
    public string failAnimation;
    public GameObject successRoot;
    public GameObject failRoot;

    System.Action EndedDelegate;

    public LWCombatQTEResultFeedback()
    {
    }

    protected virtual void Reset()
    {
    }

    public virtual void PlaySuccessAnimation(System.Action endedDelegate = null)
    {
		AudioManager.instance.PlaySound("sfx_qte_ok");
        // Stored before playback so that OnFeedbackAnimationEnded runs the caller's callback,
        // whether the player reaches it or it is called directly.
        EndedDelegate = endedDelegate;
        UnscaledAnimationPlayer player = GetComponent<UnscaledAnimationPlayer>();
        if(player != null && !string.IsNullOrEmpty(successAnimation))
        {
            successRoot.SetActive(true);
			player.PlayUnscaledAnimation(successAnimation, false, OnFeedbackAnimationEnded, 1.0f);
        }
        else
        {
            // With no player or no animation name, the callback runs at once and the object is
            // removed.
            OnFeedbackAnimationEnded(null);
            Destroy(gameObject);
        }
    }

    public virtual void PlayFailAnimation(System.Action endedDelegate = null)
    {
		// When this debug setting is true, a failure is shown and reported exactly like a success.
		if (LWApplication.GetInstance().Settings.GetBool("Common/Debug/QTE/AutoWin", false))
		{
			// Simulate a winning QTE.
			PlaySuccessAnimation(endedDelegate);
		}
		else
		{
	        AudioManager.instance.PlaySound("sfx_qte_fail");
	        EndedDelegate = endedDelegate;
	        UnscaledAnimationPlayer player = GetComponent<UnscaledAnimationPlayer>();
	        if(player != null && !string.IsNullOrEmpty(failAnimation))
	        {
	            failRoot.SetActive(true);
				player.PlayUnscaledAnimation(failAnimation, false, OnFeedbackAnimationEnded, 1.0f);
	        }
	        else
	        {
	            OnFeedbackAnimationEnded(null);
	            Destroy(gameObject);
	        }
		}
    }

    protected virtual void Awake()
    {
        if(successRoot != null)
        {
            successRoot.SetActive(false);
        }

        if(failRoot != null)
        {
            failRoot.SetActive(false);
        }

        EndedDelegate = null;
    }

    protected void OnFeedbackAnimationEnded(UnscaledAnimationPlayer caller)
    {
        if(EndedDelegate != null)
        {
            EndedDelegate();
        }
        // The object lasts for only one playback.
        Destroy(gameObject);
    }
}
