using System;
using UnityEngine;

public class MenuPage : Page {
	#region Unity MonoBehaviour messages
	protected void Awake() {
		base.Awake();
		contentRoot = transform.FindChild("ContentRoot");
	}
	
	protected void Update() {
		base.Update();
	}
	
	protected void OnDestroy() {
		base.OnDestroy();
	}
	#endregion Unity MonoBehaviour messages
	
	/// <summary>
	/// True indicates that the page manager should clear its history once this page is made current.
	/// </summary>
	public virtual bool ClearStackWhenCurrent() {
		return true;
	}
	
	protected void ShowScrollPage(ScrollPageType page, object inputData, Action<object> exitDelegate, BookstandFsm.FocusType? focusType) {
		if (focusType.HasValue) {
			BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s) {
				s.OnFocusChange(focusType.Value);
			});
		}
		
		Scroll.Instance.ShowContent(page, inputData, exitDelegate);
	}
}
