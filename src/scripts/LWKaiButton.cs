using UnityEngine;
using System.Collections;
using System;

/**
* Represents an in game button to be toggle by the player
* The button has three modes:
* - Normal (available for use)
* - Cooldown (not available)
* - Locked: available but will perform no action. Used to indicated
* an effect is active.
*/
public class LWKaiButton : LWGameButton
{
	private enum KaiButtonState
	{
	    IDLE,
		COOLDOWN
	}
	
	private KaiButtonState state;
	
	/**
	* Cooldown this button follows
	*/
	private LWTacticalCooldown cooldown;
	
	/**
	* Root of the cooldown sprites
	*/
	private Transform cooldownRoot;
	/**
	* Root of the lock sprites
	*/
	private Transform offsetRoot;
	
	/**
	* Reference to the cooldown progress wheel
	*/
	private RingFilled cooldownRing;

	/**
	* Reference to the lock UISprite. Null if the button
	* does not have one.
	*/
	private UISprite lockSprite;

	/**
	* True iff the button is in locked mode
	*/
	protected bool _locked = false;

	/**
	* Reference to the background transform
	*/
	public Transform backgroundTransform;

	/**
	* Used to set this button to cooldown mode
	*/
	public void Setup(LWTacticalCooldown cooldown, Action onCooldownComplete)
	{
		this.cooldown = cooldown;
		UnlockSelector();
		if (cooldown.IsInCooldown())
		{
		    state = KaiButtonState.COOLDOWN;
			cooldownRing.fill = cooldown.Amount;
			cooldownRing.UpdateMaterial();
			cooldown.onCooldownComplete = onCooldownComplete;
			cooldownRoot.gameObject.SetActive(true);
			SetOffsetActive(false);
			Disable ();
		} 
		else 
		{
		    state = KaiButtonState.IDLE;
			cooldownRoot.gameObject.SetActive(false);
			SetOffsetActive(true);
			Enable(false);
		}
	}
 
	/**
	* Used to lock the button
	*/
	public void LockSelector()
	{   
	    if(lockSprite)
	    {	
	    	_locked = true;
	        lockSprite.gameObject.SetActive(true);
	        SetIconColor(new Color (1f, 1f, 1f, 0f));
	        SetOffsetActive(offsetRoot.gameObject.activeSelf);
	    }
	}
	
	/**
	* Used to unlock the button
	*/
	public void UnlockSelector()
	{
	    if(lockSprite)
	    {	
        	_locked = false;
	        lockSprite.gameObject.SetActive(false);
	        SetIconColor(new Color (1f, 1f, 1f, 1f));
	        SetOffsetActive(offsetRoot.gameObject.activeSelf);
	    }
	}

    public void MakeActive(bool active)
    {
		if (active)
		{
			LWArenaManager.Instance.StartCoroutine(MakeCooldownRingActive());
		}
		gameObject.SetActive(active);
    }
	
	/**
	* Callback method to be invoked when the cooldown has been passed
	*/
	public void OnCoolDownComplete()
	{
	    state = KaiButtonState.IDLE;
		cooldownRing.fill = 1f;
		cooldownRing.UpdateMaterial();
		cooldownRoot.gameObject.SetActive(false);
		SetOffsetActive(true);
		
		Enable(false);
	} 
	
	protected void OnClick()
	{		
		if (buttonEnabled && !_locked && state == KaiButtonState.IDLE && DifficultyBaseCondition ())
		{							
			base.OnClick();
		}
	}	

	private void Awake()
	{
	    base.Awake();
	    
	    Transform potentialLockSprite = transform.FindChild("Lock/Sprite");
	    if(potentialLockSprite != null)
	    {
	        lockSprite = potentialLockSprite.GetComponent<UISprite>();
	    }
	}
	
	private void Start()
	{
		cooldownRoot = transform.FindChild("CooldownRoot");
		offsetRoot = transform.FindChild("OffsetRoot");
		cooldownRing = cooldownRoot.GetComponentInChildren<RingFilled>();
	}

	private void Update()
	{
	    switch(state)
	    {
	        case KaiButtonState.COOLDOWN:
	            cooldownRing.fill = cooldown.Amount;
	    		cooldownRing.UpdateMaterial();
	            break;
	    }
	}
	
	private void SetOffsetActive (bool active)
	{
		offsetRoot.gameObject.SetActive(active);
		
		if(active && _locked)
		{
		    Transform tweenController = offsetRoot.FindChild("Root");
			tweenController.animation.enabled = false;
			tweenController.localScale = Vector3.one;
		}
		else
		{
		    Transform tweenController = offsetRoot.FindChild("Root");
			tweenController.animation.enabled = true;
		}
	}

	private IEnumerator MakeCooldownRingActive()
	{
		cooldownRing.renderer.enabled = false;
		yield return null;
		cooldownRing.renderer.enabled = true;
	}
}
