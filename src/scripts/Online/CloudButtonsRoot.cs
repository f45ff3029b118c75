/*
 * Wires two buttons that open the cloud backup popup in send or get mode. Before the popup opens,
 * the player must be signed in to Google Play game services and the wrapper's API client must be
 * connected. Each press builds four local handlers for a two-stage chain: sign-in (GPGManager
 * events raised after PlayGameServices.authenticate), then API-client connection
 * (GooglePlayServicesWrapper events). Each handler detaches both handlers of its own stage before
 * acting. A failure at either stage shows a localized info popup instead of the cloud popup.
 */
using System;
using UnityEngine;

public class CloudButtonsRoot : MonoBehaviour 
{
	public GameObject buttonsRoot;
	public GameObject sendButton;
	public GameObject getButton;

	private void Awake()
	{
		UIEventListener sendButtonListener = UIEventListener.Get(sendButton);
		sendButtonListener.onClick = OnSendButtonPressed;

		UIEventListener getButtonListener = UIEventListener.Get(getButton);
		getButtonListener.onClick = OnGetButtonPressed;
		
		// CanShowCloudButtons returns true, so the buttons root is always made active here.
		bool showButtons = CanShowCloudButtons();
		buttonsRoot.SetActive(showButtons);
	}

	private void OnSendButtonPressed(GameObject sender)
	{
		// The variables are set to null first so each lambda can name itself and its sibling when
		// unsubscribing; C# rejects use of an unassigned local inside a lambda.
		Action<string> onMasterConnectionSucceeded = null;
		Action<string> onMasterConnectionFailed = null;
		Action onSlaveConnectionSucceeded = null;
		Action<int> onSlaveConnectionFailed = null;
		// Sign-in succeeded: detach both sign-in handlers, then attach the API-client handlers
		// before ConnectAPIClient so the outcome event has listeners when it fires.
		onMasterConnectionSucceeded = s =>
		{
			GPGManager.authenticationFailedEvent -= onMasterConnectionFailed;
			GPGManager.authenticationSucceededEvent -= onMasterConnectionSucceeded;
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed += onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected += onSlaveConnectionSucceeded;
			GooglePlayServicesWrapper.Instance.ConnectAPIClient();
		};
		// Sign-in failed: the event's reason string s fills the {0} slot of the localized message.
		onMasterConnectionFailed = s =>
		{
			GPGManager.authenticationFailedEvent -= onMasterConnectionFailed;
			GPGManager.authenticationSucceededEvent -= onMasterConnectionSucceeded;
			string failedText = GUILocalization.Instance.Localize("POPUP_CLOUD_GPLAY_FAILED", "Could not connect to Google Play game services. Reason is: '{0}'.");
			
			BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup,
			                                      GUILocalization.Instance.Localize("POPUP_CLOUD_SEND_BACKUP_TITLE", "Send Backup"),
			                                      string.Format(failedText, s));
		};
		// Both API-client handlers are removed together, so whichever outcome fires, neither stays
		// attached.
		onSlaveConnectionSucceeded = () =>
		{
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed -= onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected -= onSlaveConnectionSucceeded;
			
			BookstandFsm.Instance.ShowCloudPopup(CloudPopupController.Mode.SendBackup);
		};
		// The int code is formatted in decimal, for example 7 becomes "error #7" and -3 becomes
		// "error #-3". It then fills the same {0} slot as the sign-in failure text.
		onSlaveConnectionFailed = c =>
		{
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed -= onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected -= onSlaveConnectionSucceeded;
			string failedText = GUILocalization.Instance.Localize("POPUP_CLOUD_GPLAY_FAILED", "Could not connect to Google Play game services. Reason is: '{0}'.");
			string code = string.Format("error #{0:D}", c);
			BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup,
			                                      GUILocalization.Instance.Localize("POPUP_CLOUD_SEND_BACKUP_TITLE", "Send Backup"),
			                                      string.Format(failedText, code));
		};
		// Already signed in: show the popup at once if the API client is connected, otherwise run
		// only the second stage.
		if(PlayGameServices.isSignedIn())
		{
			if(GooglePlayServicesWrapper.Instance.IsAPIClientConnected())
			{
				BookstandFsm.Instance.ShowCloudPopup(CloudPopupController.Mode.SendBackup);
			}
			else
			{
				GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed += onSlaveConnectionFailed;
				GooglePlayServicesWrapper.Instance.onAPIClientConnected += onSlaveConnectionSucceeded;
				GooglePlayServicesWrapper.Instance.ConnectAPIClient();
			}
		}
		else
		{
			// Not signed in: a connected or connecting API client is disconnected first, then the
			// full sign-in-then-connect chain starts.
			if(GooglePlayServicesWrapper.Instance.IsAPIClientConnected() || GooglePlayServicesWrapper.Instance.IsAPIClientConnecting())
			{
				GooglePlayServicesWrapper.Instance.DisconnectAPIClient();
			}
            // Handlers are attached before authenticate is called so its result event is caught.
            GPGManager.authenticationFailedEvent += onMasterConnectionFailed;
            GPGManager.authenticationSucceededEvent += onMasterConnectionSucceeded;
            PlayGameServices.authenticate();
        }
	}

	/// <summary>
	/// Same two-stage flow as OnSendButtonPressed, except it opens the cloud popup in GetBackup
	/// mode and titles failure popups "Get Backup".
	/// </summary>
	private void OnGetButtonPressed(GameObject sender)
	{
		Action<string> onMasterConnectionSucceeded = null;
		Action<string> onMasterConnectionFailed = null;
		Action onSlaveConnectionSucceeded = null;
		Action<int> onSlaveConnectionFailed = null;
		onMasterConnectionSucceeded = s =>
		{
			GPGManager.authenticationFailedEvent -= onMasterConnectionFailed;
			GPGManager.authenticationSucceededEvent -= onMasterConnectionSucceeded;
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed += onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected += onSlaveConnectionSucceeded;
			GooglePlayServicesWrapper.Instance.ConnectAPIClient();
		};
		onMasterConnectionFailed = s =>
		{
			GPGManager.authenticationFailedEvent -= onMasterConnectionFailed;
			GPGManager.authenticationSucceededEvent -= onMasterConnectionSucceeded;
			string failedText = GUILocalization.Instance.Localize("POPUP_CLOUD_GPLAY_FAILED", "Could not connect to Google Play game services. Reason is: '{0}'.");
			
			BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup,
			                                      GUILocalization.Instance.Localize("POPUP_CLOUD_GET_BACKUP_TITLE", "Get Backup"),
			                                      string.Format(failedText, s));
		};
		onSlaveConnectionSucceeded = () =>
		{
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed -= onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected -= onSlaveConnectionSucceeded;
			
			BookstandFsm.Instance.ShowCloudPopup(CloudPopupController.Mode.GetBackup);
		};
		onSlaveConnectionFailed = c =>
		{
			GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed -= onSlaveConnectionFailed;
			GooglePlayServicesWrapper.Instance.onAPIClientConnected -= onSlaveConnectionSucceeded;
			string failedText = GUILocalization.Instance.Localize("POPUP_CLOUD_GPLAY_FAILED", "Could not connect to Google Play game services. Reason is: '{0}'.");
			string code = string.Format("error #{0:D}", c);
			BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup,
			                                      GUILocalization.Instance.Localize("POPUP_CLOUD_GET_BACKUP_TITLE", "Get Backup"),
			                                      string.Format(failedText, code));
		};
		if(PlayGameServices.isSignedIn())
		{
			if(GooglePlayServicesWrapper.Instance.IsAPIClientConnected())
			{
				BookstandFsm.Instance.ShowCloudPopup(CloudPopupController.Mode.GetBackup);
			}
			else
			{
				GooglePlayServicesWrapper.Instance.onAPIClientConnectionFailed += onSlaveConnectionFailed;
				GooglePlayServicesWrapper.Instance.onAPIClientConnected += onSlaveConnectionSucceeded;
				GooglePlayServicesWrapper.Instance.ConnectAPIClient();
			}
		}
		else
		{
			if(GooglePlayServicesWrapper.Instance.IsAPIClientConnected() || GooglePlayServicesWrapper.Instance.IsAPIClientConnecting())
			{
				GooglePlayServicesWrapper.Instance.DisconnectAPIClient();
			}
            GPGManager.authenticationFailedEvent += onMasterConnectionFailed;
            GPGManager.authenticationSucceededEvent += onMasterConnectionSucceeded;
            PlayGameServices.authenticate();
        }
    }

    /// <summary>
    /// Awake reads this only once, so the buttons' visibility is decided at startup.
    /// </summary>
    private bool CanShowCloudButtons()
    {
		return true;
    }
}
