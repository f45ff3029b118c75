/*
 * Fades a sprite's alpha through animation phases named Intro, Exit, ExitDelayed, Appear,
 * Disappear and a default set. Each phase has a PreInit step that sets a starting alpha, an Update
 * step that copies the public alpha field onto the sprite, and a Finalize step that sets the end
 * alpha. Most PreInit steps disable a TweenAlpha on the same object, and only the Intro and
 * default Finalize steps enable it again.
 */
using UnityEngine;

public class SpriteFadeContent : ContentAnimation
{
	public float alpha;
	
	private UISprite spriteToFade;
	private UIFreeSprite freeSpriteToFade;
	
    #region Init
	protected override void DoInitComponent()
    {
        base.DoInitComponent();
		
        // Both lookups run, but ApplyAlpha uses the UISprite when one is present, and with neither
        // component every fade step does nothing.
        spriteToFade = GetComponent<UISprite>();
		freeSpriteToFade = GetComponent<UIFreeSprite>();
    }

    #endregion

    #region Main Methods
	
	void ApplyAlpha(float alphaToApply)
	{
		if(spriteToFade != null)
		{
			Color c = spriteToFade.color;
	        // Only the alpha channel is replaced, so the sprite keeps its RGB color.
	        c.a = alphaToApply;
	        spriteToFade.color = c;
			spriteToFade.MarkAsChanged();
		}
		else if(freeSpriteToFade != null)
		{
			Color c = freeSpriteToFade.color;
	        c.a = alphaToApply;
	        freeSpriteToFade.color = c;
			freeSpriteToFade.MarkAsChanged();
		}
	}
	
	void DeactivateTweens()
	{
		TweenAlpha t = GetComponent<TweenAlpha>();
		if(t != null)
		{
			t.enabled = false;
		}
	}
	
	void ActivateTweens()
	{
		TweenAlpha t = GetComponent<TweenAlpha>();
		if(t != null)
		{
			t.enabled = true;
		}
	}
    #endregion
	
	#region Intro
	void PreInit_Intro()
	{
		ApplyAlpha(0f);
		DeactivateTweens();
	}
	
	/// <summary>
	/// The alpha field is never written in this class, so it must be set from outside between
	/// updates for the fade to move.
	/// </summary>
	void Update_Intro()
	{
		ApplyAlpha(alpha);
	}
	
	void Finalize_Intro()
	{
		ApplyAlpha(1f);
		ActivateTweens();
	}
	#endregion
	
	#region Exit
	void PreInit_Exit()
	{
		ApplyAlpha(1f);
		DeactivateTweens();
	}
	
	void Update_Exit()
	{
		ApplyAlpha(alpha);
	}
	
	void Finalize_Exit()
	{
		ApplyAlpha(0f);
	}
	#endregion
	
	#region Exit Delayed
	void PreInit_ExitDelayed()
	{
		ApplyAlpha(1f);
		DeactivateTweens();
	}
	
	void Update_ExitDelayed()
	{
		ApplyAlpha(alpha);
	}
	
	void Finalize_ExitDelayed()
	{
		ApplyAlpha(0f);
	}
	#endregion
	
	#region Appear
	void PreInit_Appear()
	{
		ApplyAlpha(0f);
	}
	
	void Update_Appear()
	{
		ApplyAlpha(alpha);
	}
	
	void Finalize_Appear()
	{
		ApplyAlpha(1f);
	}
	#endregion
	
	#region Disappear
	void PreInit_Disappear()
	{
		ApplyAlpha(1f);
		DeactivateTweens();
	}
	
	void Update_Disappear()
	{
		ApplyAlpha(alpha);
	}
	
	void Finalize_Disappear()
	{
		ApplyAlpha(0f);
	}
	#endregion
	#region Default
	void DefaultPreInit()
	{
		ApplyAlpha(0f);
		DeactivateTweens();
	}
	
	void DefaultUpdate()
	{
		ApplyAlpha(alpha);
	}
	
	void DefaultFinalize()
	{
		ApplyAlpha(0f);
		ActivateTweens();
	}
	#endregion
}
