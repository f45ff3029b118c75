using System;
using UnityEngine;
using static Builder;

/*
 * The cloud backup: the main menu's send and get buttons and the cloud popup ("Book/Prefabs/Popups/CloudPopup")
 * with its loading, notice and confirmation pages.
 */
public static class CloudPrefabs
{
	public static void Buttons(GameObject page)
	{
		GUILocalization strings = GUILocalization.Instance;
		CloudButtonsRoot cloud = Add<CloudButtonsRoot>(page, "ContentRoot/CloudButtonsRoot");
		cloud.buttonsRoot = Node(cloud.gameObject, "Buttons");
		cloud.sendButton = Button(cloud.buttonsRoot.transform, "SendButton", strings.Localize("POPUP_CLOUD_SEND_BACKUP_TITLE", "Send Backup"));
		cloud.getButton = Button(cloud.buttonsRoot.transform, "GetButton", strings.Localize("POPUP_CLOUD_GET_BACKUP_TITLE", "Get Backup"));
	}

	[PrefabBuilder("Book/Prefabs/Popups/CloudPopup")]
	static GameObject Popup()
	{
		CloudPopupController popup = PopupPrefabs.Popup<CloudPopupController>("CloudPopup", false, false);
		// The popup comes in with an intro, after which its pages start their work.
		Render(popup.objBackground);
		Animated<BlotEffectContent>(popup.objBackground, 0.25f, "Intro", "Exit");
		StorePrefabs.Animated(popup.objContentsRoot, "Intro", "Exit");

		popup.loadingPage = Page(popup, "LoadingPage", out popup.loadingPageMsg);
		popup.loadingLogo = Add<LoadingLogoPaper>(popup.loadingPage, "Logo");
		popup.loadingLogo.ringBig = Node(popup.loadingPage, "Logo/RingBig").transform;
		popup.loadingLogo.ringSmall = Node(popup.loadingPage, "Logo/RingSmall").transform;

		popup.noticePage = Page(popup, "NoticePage", out popup.noticePageMsg);
		popup.noticePageBackButton = PageButton(popup.noticePage, "BackButton", "POPUP_BACK", "Back");
		popup.noticePageOkButton = PageButton(popup.noticePage, "OkButton", "POPUP_OK", "OK");

		popup.confirmPage = Page(popup, "ConfirmPage", out popup.confirmPageMsg);
		popup.confirmPageBackButton = PageButton(popup.confirmPage, "BackButton", "POPUP_BACK", "Back");
		popup.confirmPageNoButton = PageButton(popup.confirmPage, "NoButton", "POPUP_NO", "No");
		popup.confirmPageYesButton = PageButton(popup.confirmPage, "YesButton", "POPUP_YES", "Yes");
		return popup.gameObject;
	}

	// A page of the popup's contents, hidden until the popup shows it, with its message.
	static GameObject Page(PopupController popup, string name, out UniTextBox message)
	{
		GameObject page = Inactive(Node(popup.objContentsRoot, name));
		message = Add<UniTextBox>(page, "Message");
		return page;
	}

	static GameObject PageButton(GameObject page, string name, string key, string defaultText)
	{
		return Button(page.transform, name, GUILocalization.Instance.Localize(key, defaultText));
	}
}
