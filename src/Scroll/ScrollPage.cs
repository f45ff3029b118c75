/*
 * Base for scroll pages: subclasses supply the page type and initialisation, and may override the
 * focus, restore, tutorial and animation hooks, whose defaults do nothing or return null or false.
 * An enter or exit animation plays one named clip on every ContentAnimation below the page and
 * counts those that started. It then calls the stored callback once, when the count drops back to
 * zero.
 */
using UnityEngine;
using System;

public abstract class ScrollPage : MonoBehaviour
{
	public delegate void OnAnimationEnded(ScrollPage page);
	
	// number of content animations still running in the current enter/exit animation
	protected int fadeAnimationCount;
	
	private OnAnimationEnded onAnimationEnded;
	
	#region Page interface
	
	public abstract ScrollPageType GetPageType();
	
	public abstract void InitializePage(object inputData, Action<object> outputDelegate);
	
	// called instead of InitializePage when the page is shown again while it is already the current page
	public virtual void InitializePageWhenCurrent(object inputData, Action<object> outputDelegate)
	{
	}
	
	public virtual void FinalizePage()
	{
	}
	
	public virtual void FocusGained()
	{
	}
	
	public virtual void FocusLost()
	{
	}
	
	#endregion
	
	#region Restore
	
	public virtual bool CanBeRestored()
	{
		return false;
	}
	
	public virtual object GetRestoreState()
	{
		return null;
	}
	
	public virtual Action<object> GetExitDelegate()
	{
		return null;
	}
	
	#endregion
	
	public virtual string[] GetTutorials()
	{
		return null;
	}
	
	#region Animations
	
	public virtual void PlayEnterAnimation(OnAnimationEnded onEnded)
	{
		PlayContentAnimations("Intro", onEnded);
	}
	
	public virtual void PlayExitAnimation(OnAnimationEnded onEnded)
	{
		// The hook runs before any exit clip starts.
		WillPlayExitAnimation();
		PlayContentAnimations("Exit", onEnded);
	}
	
	public virtual void SkipAnimation()
	{
		ContentAnimation[] animations = GetComponentsInChildren<ContentAnimation>();
		foreach (ContentAnimation animation in animations) {
			animation.SkipCurrentAnimation();
		}
	}
	
	// called before the exit animation starts
	protected virtual void WillPlayExitAnimation()
	{
	}
	
	private void PlayContentAnimations(string animationName, OnAnimationEnded onEnded)
	{
		onAnimationEnded = onEnded;
		// The count and callback belong to the latest animation; starting another replaces the
		// pending callback.
		fadeAnimationCount = 0;
		
		ContentAnimation[] animations = GetComponentsInChildren<ContentAnimation>();
		foreach (ContentAnimation animation in animations) {
			if (animation.PlayAnimation(animationName, OnContentAnimationEnded)) {
				fadeAnimationCount++;
			}
		}
		
		// No child started the clip, so the callback runs at once, before this method returns.
		if (fadeAnimationCount == 0) {
			AnimationEnded();
		}
	}
	
	private void OnContentAnimationEnded(ContentAnimation caller)
	{
		fadeAnimationCount--;
		
		if (fadeAnimationCount == 0) {
			AnimationEnded();
		}
	}
	
	private void AnimationEnded()
	{
		// The callback is cleared before the call, so it fires once and may itself start a new
		// animation without losing the new callback.
		var onEnded = onAnimationEnded;
		onAnimationEnded = null;
		if (onEnded != null) {
			onEnded(this);
		}
	}
	
	#endregion
	
	#region Unity Lifecycle
	
	protected virtual void Awake()
	{
		fadeAnimationCount = 0;
		onAnimationEnded = null;
	}
	
	protected virtual void Start()
	{
	}
	
	protected virtual void Update()
	{
	}
	
	#endregion
}
