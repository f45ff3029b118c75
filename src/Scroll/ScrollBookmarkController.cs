using UnityEngine;
using System;

// The bookmark of the scroll: hidden while a scroll page plays its exit animation, shown again with the next page.
public class ScrollBookmarkController : MonoBehaviour
{
	private static ScrollBookmarkController instance;
	private bool shown;

	public static ScrollBookmarkController Instance
	{
		get
		{
			return instance;
		}
	}

	public void Enable()
	{
		if (!shown) {
			shown = true;
			new ContentAnimationPlayer(gameObject, "Show");
		}
	}

	public void Disable()
	{
		if (shown) {
			shown = false;
			new ContentAnimationPlayer(gameObject, "Hide");
		}
	}

	void Awake()
	{
		if ( instance != null )
			throw new Exception(string.Format("An object of type {0} already exists: {1}", this.GetType().ToString(), instance.name));
		instance=this;

		var preHide = new ContentAnimationPlayer(gameObject, "Hide");
		preHide.SkipAnimation();
		shown = false;
	}

	void OnDestroy()
	{
		instance = null;
	}
}
