/*
 * Manages the menu pages of the book as a current page, one pending next page and a stack of
 * earlier pages. PushPage or PushEmptyPage instantiates the pending page, and FlipForward then
 * makes it current, stacks the old page and records the page type in the MenuFlowState.
 * FlipBackward restores the page on top of the stack. On a page's first display an intro animation
 * plays with the bookmark disabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuPageManager : PageManager {
	
	private MenuPage currentPage;
	

	public override Transform CurrentPage {
		get {
			return currentPage.transform;
		}
	}
	
	private PageTypeEnum? nextPageType;
	private MenuFlowState menuFlowState;
	
	private BookmarkController guiBookmark;
	
	private IntroAnimationEndedDelegate introAnimationEndedDelegate;
	/// <summary>
	/// Pages flipped past, with the page directly behind the current one on top.
	/// </summary>
	private Stack<GameObject> pagesStack;
	
	public MenuPageManager(MenuFlowState mfs) {
		menuFlowState = mfs;
		guiBookmark = BookmarkController.Instance;
		
		currentPage = CreateMenuPage<MenuPage>(menuFlowState.GetCurrentPageType());

		pagesStack = new Stack<GameObject>();
	}
	
	public IntroAnimationEndedDelegate IntroAnimationEndedDelegate {
		set {
			introAnimationEndedDelegate = value;
		}
	}
	
	/// <summary>
	/// Needs a prior PushPage or PushEmptyPage; otherwise nextPageType.Value throws.
	/// </summary>
	public override void FlipForward() {
		previousPage = currentPage.transform;
		pagesStack.Push(previousPage.gameObject);

		currentPage = nextPage.GetComponent<MenuPage>();
		
		menuFlowState.PushMenuPage(nextPageType.Value);
		
		// When the new page asks for it, every stacked page is destroyed and no page is left to
		// flip back to.
		if (currentPage.ClearStackWhenCurrent()) {
			while (pagesStack.Count > 0) {
				UnityEngine.GameObject.Destroy(pagesStack.Pop());
			}
			previousPage = null;
		}
		
		nextPage = null;
		nextPageType = null;
		
		if (!currentPage.AlreadySeen) {
			PlayIntroAnimation();
		} else {
			guiBookmark.Enable();
		}
	}
	
	public override void FlipBackward() {
		if (nextPage != null) {
			GameObject.Destroy(nextPage);
			nextPage = null;
		}
		
		currentPage = previousPage.GetComponent<MenuPage>();
		// With stack [A, B] (B on top) and current C, flipping back makes B current, leaves [A]
		// and sets A as previous.
		if (pagesStack.Count > 0) pagesStack.Pop();
		previousPage = (pagesStack.Count > 0) ? pagesStack.Peek().transform : null;
	}
	
	public override void ReleaseUnityResources() {
		base.ReleaseUnityResources();
		if (currentPage != null) {
			currentPage.transform.parent = null;
			UnityEngine.Object.Destroy(currentPage.gameObject);
		}
		while (pagesStack.Count > 0) {
			GameObject lastItem = pagesStack.Pop();
			if (lastItem != null) {
				UnityEngine.Object.Destroy(lastItem);
			}
		}
	}
	
	#region Public Page Control
	public void PushEmptyPage() {
		// Only one page can be pending, so a second push before a flip throws.
		if (nextPage == null) {
			nextPageType = PageTypeEnum.EmptyMenu;
			nextPage = CreateMenuPage<Transform>(PageTypeEnum.EmptyMenu);
		} else {
			throw new Exception("PushEmptyPage() called when next page was already set!");
		}
	}
	
	public void PushPage(PageTypeEnum pageType) {
		if (nextPage == null) {
			nextPageType = pageType;
			nextPage = CreateMenuPage<Transform>(pageType);
		} else {
			throw new Exception("PushPage() called when next page was already set!");
		}
	}
	
	public void PlayIntroAnimation() {
		
		currentPage.AlreadySeen = true;
		
		guiBookmark.Disable();
		// The coroutine runs on the page itself, and its completion reaches the delegate given
		// through IntroAnimationEndedDelegate, if one is set.
		currentPage.StartCoroutine(currentPage.PlayIntroAnimation(OnIntroAnimationEnded));
	}
	#endregion
	
	#region Public State
	public MenuFlowState.StateEnum GetState() {
		return menuFlowState.State;
	}
	#endregion Public State
	
	#region Page Instantiation
	/// <summary>
	/// Instantiates the prefab for the page type, named after the prefab, and returns component T
	/// from it.
	/// </summary>
	private T CreateMenuPage<T>(PageTypeEnum pageType) where T : Component {
		
		GameObject pagePrefab = BookResourceManager.GetPagePrefab(pageType);
		MenuPage page = InstantiatePage<MenuPage>(pagePrefab, pagePrefab.name);
		
		return page.GetComponent<T>();
	}
	#endregion
	
	#region Intro Animation Ended
	private void OnIntroAnimationEnded() {
		if (introAnimationEndedDelegate != null) {
			introAnimationEndedDelegate();
		}
	}
	#endregion
}
