/*
 * Drives a popup that either uploads the settings file and the save slots into one remote cloud
 * file, or downloads that file and replaces the local saves with it. Show picks the flow from the
 * mode and starts it either from the popup's appear delegates or from a confirm page. Each flow is
 * a chain of coroutines run on GUILocalization.Instance. Each step waits for a CloudUtility
 * operation, reads its success, errorMsg and result, and then swaps among the loading, notice,
 * confirm and conflicts pages through ChangePage. Failures and completions end on the notice page.
 * After a successful restore, dismissing the popup reloads global settings and the BookToBook
 * scene.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Popup handling the upload and the restore of the cloud backup
public class CloudPopupController : PopupController
{
	/// <summary>
	/// The four pages (loading, notice, confirm, conflicts) each have a message box and buttons.
	/// The flows show one page at a time and swap them with ChangePage.
	/// </summary>
	public GameObject loadingPage;
	public UniTextBox loadingPageMsg;
	public LoadingLogoPaper loadingLogo;
	public GameObject noticePage;
	public UniTextBox noticePageMsg;
	public GameObject noticePageBackButton;
	public GameObject noticePageOkButton;
	public GameObject confirmPage;
	public UniTextBox confirmPageMsg;
	public GameObject confirmPageBackButton;
	public GameObject confirmPageNoButton;
	public GameObject confirmPageYesButton;
	public GameObject conflictsPage;
	public GameObject conflictsPageBackButton;
	/// <summary>
	/// The length of this array caps how many conflicting versions can be offered. Extra versions
	/// are dropped, except the current one, which SetConflictsPage keeps visible.
	/// </summary>
	public GameObject[] conflictsPageVersionButtons;
	public GameObject conflictsPageOkButton;
	public UniTextBox conflictsPageMsg;

	/// <summary>
	/// Remote file name used by every cloud call in both flows: migration, get, send, existence and
	/// conflict checks.
	/// </summary>
	private const string REMOTE_BACKUP_PATH = "user_data_backup.bin";
	/// <summary>
	/// Description passed along with uploads and with the data migration.
	/// </summary>
	private const string SNAPSHOT_DESC = "Lone Wolf Snapshot";

    /// <summary>
    /// Unknown is only the value before Show assigns a mode; the switch in Show does nothing for
    /// it.
    /// </summary>
    public enum Mode {
		Unknown,
		SendBackup,
		GetBackup
    }
	
    private Mode mode = Mode.Unknown;
	/// <summary>
	/// Coroutines are started on GUILocalization.Instance rather than on this popup, so their
	/// lifetime follows that object.
	/// </summary>
	MonoBehaviour CoroutineOwner { get { return GUILocalization.Instance; } }
	
    /// <summary>
    /// The base Show runs first, then the mode is stored. Title and first page are chosen per mode,
    /// and the coroutine that does the work is handed to the popup delegate as the second appear
    /// delegate.
    /// </summary>
    public void Show(CloudPopupControllerDelegate popDelegate, Mode m)
	{
	    Show(popDelegate);
	    mode = m;
		
		string title = string.Empty;
        string msg = string.Empty;
		Action onVisible = null;
		bool isCloudEnabled = CloudUtility.IsCloudEnabled();
        switch (mode) {
            case Mode.GetBackup:
                title = GUILocalization.Instance.Localize ("POPUP_CLOUD_GET_BACKUP_TITLE", "Get Backup");
                msg = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNCING", "Syncing With Cloud...");
                onVisible = () => CoroutineOwner.StartCoroutine(RestoreBackupFromCloud_Step1(false));
                break;
            case Mode.SendBackup:
                title = GUILocalization.Instance.Localize ("POPUP_CLOUD_SEND_BACKUP_TITLE", "Send Backup");
                msg = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNCING", "Syncing With Cloud...");
                // With the warning, no appear action is registered; the upload starts only when
                // Yes on the confirm page runs SendBackupToCloud_Step1(true).
                // IsWarningBeforeSendNeeded returns true, so uploads always pass through this
                // confirm.
                if (IsWarningBeforeSendNeeded())
                    onVisible = null;
                else
                    onVisible = () => CoroutineOwner.StartCoroutine (SendBackupToCloud_Step1 (false));
                break;
        }
	    SetTitle(title);

		// When cloud is off, no appear delegates are set and only the notice page shows. Its OK
		// button dismisses with Yes.
		if (isCloudEnabled)
		{
			if (mode == Mode.SendBackup && IsWarningBeforeSendNeeded())
			{
				string message = GUILocalization.Instance.Localize("POPUP_CLOUD_SEND_WARNING", "WARNING: In order to prevent data loss, make sure to play with one device at a time. Moreover, every time you change device, be sure to dowload the latest data from the cloud first. Do you want to continue uploading?");
				SetConfirmPage(message,
					() => CoroutineOwner.StartCoroutine(SendBackupToCloud_Step1(true)),
					() => Dismiss(StandardButton.No));
			}
			else
				SetLoadingPage(msg);

			popDelegate.SetAppearDelegates(null, onVisible);
		}
		else
			SetNoticePage(GUILocalization.Instance.Localize("POPUP_CLOUD_DISABLED_MSG", "Cloud disabled, please turn it on!"), () => Dismiss(StandardButton.Yes));
	}
	
    void Awake() {
		base.Awake();
    }

#region Cloud backup (upload)
	/// <summary>
	/// Upload phase one: optional migration, then fetching the current remote file to decide
	/// whether overwriting it needs the user's consent. If it does, Step2 is started from the
	/// confirm page's Yes. Otherwise Step2 starts at once, and the loading page and input bypass
	/// stay up.
	/// </summary>
	private IEnumerator SendBackupToCloud_Step1(bool fromConfirmPage)
	{
		// Coming from the warning confirm, the page switch must finish first. ChangePage ends by
		// disabling the input bypass, and SetLoadingPage stops the logo, so both are turned back
		// on right after.
		if (fromConfirmPage)
			yield return CoroutineOwner.StartCoroutine(ChangePage(confirmPage, loadingPage,
				() => { confirmPage.SetActive(false); SetLoadingPage(GUILocalization.Instance.Localize("POPUP_CLOUD_SYNCING", "Syncing With Cloud...")); }));

		PageInputBypass.Instance.Enable();

		loadingLogo.SetAnimation(true);
		
		// Perform data migration if needed (and if wanted)
		if (!LWApplication.GetInstance().CloudDataMigrated)
		{
			Log.LogInfo("Need to perform data migration");
			CloudUtility.CloudOperation dataMigrationOp = new CloudUtility.CloudOperation();
			yield return CoroutineOwner.StartCoroutine(CloudUtility.MigrateCloudData(CoroutineOwner, REMOTE_BACKUP_PATH, SNAPSHOT_DESC, dataMigrationOp));
			Log.LogInfo("Data migration result: {0}", dataMigrationOp.success.ToString());
			
			// The transition to the error notice is started without waiting for it, and the
			// coroutine ends immediately.
			if (!dataMigrationOp.success)
			{
				loadingLogo.SetAnimation(false);
				PageInputBypass.Instance.Disable();
				CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
					() => {
						loadingPage.SetActive(false);
						string errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
						SetNoticePage(string.Format (errorMsg, dataMigrationOp.errorMsg), () => Dismiss(StandardButton.Yes));
					}));
				
				yield break;
			}
			
		    // The migrated flag is persisted only after a successful migration, so a failed one is
		    // tried again on the next send or restore.
		    LWApplication.GetInstance().CloudDataMigrated = true;
		    LWApplication.GetInstance().SerializeGlobalSettings();
			
			// No need to wait for the callback since it is just a cleanup
			CloudUtility.DeleteOldBackupFromSlot(REMOTE_BACKUP_PATH);
		}
		
		CloudUtility.CloudOperation getFileOp = new CloudUtility.CloudOperation();
		yield return CoroutineOwner.StartCoroutine(CloudUtility.GetFile(REMOTE_BACKUP_PATH, getFileOp));
		if (!getFileOp.success)
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
				() => {
					loadingPage.SetActive(false);
					string errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
					SetNoticePage(string.Format (errorMsg, getFileOp.errorMsg), () => Dismiss(StandardButton.Yes));
				}));
			
			yield break;
		}
		
		LWApplication application = LWApplication.GetInstance();
		// getFileOp.result is expected to be a FileData on success. Null bytes mean there is no
		// remote backup to protect, so no confirm is needed.
		CloudUtility.FileData fileData = getFileOp.result as CloudUtility.FileData;
		
		BinaryArchive.CloudMetadata cloudMetadata = new BinaryArchive.CloudMetadata();
		bool neededOverwriteConfirm;
		if (fileData.bytes != null) // If present, read identifier of the backup (to avoid double save when sending the same file)
		{
			try
			{
				using (var memoryStream = new MemoryStream(fileData.bytes))
					cloudMetadata = BinaryArchive.ReadCloudMetadata(memoryStream, true);
				
				// An empty LastSentBackupId means this device has never recorded an upload, so any
				// remote backup triggers the overwrite question. Otherwise the question is asked
				// only when the remote archive's id differs from the id of this device's last
				// upload. Example: last sent id A, remote id A means upload directly; remote id B
				// means ask.
				Guid lastSentBackupId = application.LastSentBackupId;
				if (lastSentBackupId == Guid.Empty)
					neededOverwriteConfirm = true;
				else
				{
					Guid remoteBackupId = new Guid(cloudMetadata.uniqueId);
					neededOverwriteConfirm = (remoteBackupId != lastSentBackupId);
				}
			}
			catch (Exception)
			{
				neededOverwriteConfirm = false;
				cloudMetadata.creationTime = DateTime.MinValue;
				cloudMetadata.uniqueId = Guid.Empty.ToByteArray();
			}
		}
		else
			neededOverwriteConfirm = false;
		
		if (neededOverwriteConfirm)
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, confirmPage,
				() => {
					loadingPage.SetActive(false);
					DateTime backupCreationTime;
					// The cloud's own modification date takes precedence. The creation time stored
					// in the archive metadata is the fallback.
					if (fileData.modificationDate.HasValue)
						backupCreationTime = fileData.modificationDate.Value;
					else
						backupCreationTime = cloudMetadata.creationTime;
		
		            string creationTime = GUILocalization.Instance.Localize(backupCreationTime, "U");
					string overwriteMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_OVERWRITE_REMOTE", "Overwrite remote backup modified in date: {0}?");
					string overwriteMsg = string.Format(overwriteMsgFormat, creationTime);
		            SetConfirmPage(overwriteMsg,
		                () => CoroutineOwner.StartCoroutine (SendBackupToCloud_Step2 (true)),
		                () => Dismiss (StandardButton.No));
				}));
		}
		else
			CoroutineOwner.StartCoroutine (SendBackupToCloud_Step2 (false));
	}
	
	/// <summary>
	/// Upload phase two: archive the local files under a fresh id, send them, and record the id
	/// only if the send succeeds. fromConfirmPage is true when reached through the overwrite
	/// confirm, which requires restoring the loading page, input bypass and logo animation.
	/// </summary>
	private IEnumerator SendBackupToCloud_Step2(bool fromConfirmPage)
    {
		if (fromConfirmPage) {
			yield return CoroutineOwner.StartCoroutine(ChangePage(confirmPage, loadingPage,
				() => { confirmPage.SetActive(false); SetLoadingPage(GUILocalization.Instance.Localize("POPUP_CLOUD_SYNCING", "Syncing With Cloud...")); }));
			
			PageInputBypass.Instance.Enable();
		    
		    loadingLogo.SetAnimation(true);
		}
	    
		// Prepare archive
		byte[] backupBytes = null;
		// A new id per upload is written into the archive. After a successful send it becomes
		// LastSentBackupId, which Step1 later compares with the remote archive's id.
		Guid backupId = Guid.NewGuid();
		// Each file's bytes go through GameState.StripGameState before being archived.
		Func<byte[], byte[]> filePreprocessor = (byte[] b) => GameState.StripGameState(b);
		using (var backupStream = new MemoryStream())
		{
			BinaryArchive.ArchiveFilesForCloud(GetFilesToBackup(), backupStream, true,
			                                   BinaryArchive.Compression.ZipStream, backupId.ToByteArray(),
			                                   filePreprocessor);
			
			backupBytes = backupStream.ToArray();
		}
		
		// Send the bytes to the cloud
		CloudUtility.CloudOperation sendFileOp = new CloudUtility.CloudOperation();
		yield return CoroutineOwner.StartCoroutine(CloudUtility.SendFile(backupBytes, REMOTE_BACKUP_PATH, SNAPSHOT_DESC, sendFileOp));
		
		string noticeMsg;
		// LastSentBackupId is saved to global settings immediately, so the next upload recognises
		// this remote file as its own and skips the overwrite question.
		if (sendFileOp.success)
		{
			LWApplication application = LWApplication.GetInstance();
			application.LastSentBackupId = backupId;
		    application.SerializeGlobalSettings();
			
			noticeMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_SEND_OK", "Your data were successfully sent to the cloud.");
		}
		else
		{
			string noticeMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
			noticeMsg = string.Format(noticeMsgFormat, sendFileOp.errorMsg);
		}
		
		loadingLogo.SetAnimation(false);
		PageInputBypass.Instance.Disable();
		yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
			() => {
				loadingPage.SetActive(false);
				SetNoticePage(noticeMsg, () => Dismiss(StandardButton.Yes));
			}));
    }

	/// <summary>
	/// Collects the global settings file plus the file of every non-empty slot with index 0 to
	/// GetMaxSlots()-1. Example: with 3 slots and only slot 1 used, the result is the settings file
	/// and slot 1's file.
	/// </summary>
	private static FileInfo[] GetFilesToBackup()
	{
		List<FileInfo> result = new List<FileInfo>();
		LWApplication application = LWApplication.GetInstance();
		
		result.Add(new FileInfo(LWApplication.GetFullPathName()));
		for (int i = 0; i < application.GetMaxSlots(); ++i)
		{
			SlotInfo slotInfo = application.GetSlotInfo(i);
			if (!slotInfo.IsEmpty)
				result.Add(new FileInfo(slotInfo.FullPathName));
		}
		
		return result.ToArray();
	}
#endregion

#region Cloud restore (download)
	/// <summary>
	/// Restore phase one: optional migration, existence check, conflict check, then either fetching
	/// the file or showing the conflicts page. syncSuccess and errorMsg are overwritten by each
	/// operation, so the final error notice reports the step that failed.
	/// fromConflictResolutionPage is true when called again by Step1_1, which has already enabled
	/// the input bypass and the logo animation.
	/// </summary>
	private IEnumerator RestoreBackupFromCloud_Step1(bool fromConflictResolutionPage)
	{
		if (!fromConflictResolutionPage)
		{
			PageInputBypass.Instance.Enable();
			loadingLogo.SetAnimation(true);
		}
		
		// Perform data migration if needed (and if wanted)
		if (!LWApplication.GetInstance().CloudDataMigrated)
		{
			Log.LogInfo("Need to perform data migration");
			CloudUtility.CloudOperation dataMigrationOp = new CloudUtility.CloudOperation();
			yield return CoroutineOwner.StartCoroutine(CloudUtility.MigrateCloudData(CoroutineOwner, REMOTE_BACKUP_PATH, SNAPSHOT_DESC, dataMigrationOp));
			Log.LogInfo("Data migration result: {0}", dataMigrationOp.success.ToString());
			
			if (!dataMigrationOp.success)
			{
				loadingLogo.SetAnimation(false);
				PageInputBypass.Instance.Disable();
				CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
					() => {
						loadingPage.SetActive(false);
						string errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
						SetNoticePage(string.Format (errorMsg, dataMigrationOp.errorMsg), () => Dismiss(StandardButton.Yes));
					}));
				
				yield break;
			}
			
		    LWApplication.GetInstance().CloudDataMigrated = true;
		    LWApplication.GetInstance().SerializeGlobalSettings();
			
			// No need to wait for the callback since it is just a cleanup
			CloudUtility.DeleteOldBackupFromSlot(REMOTE_BACKUP_PATH);
		}
		
		CloudUtility.CloudOperation fileExistsOp = new CloudUtility.CloudOperation();
		yield return CoroutineOwner.StartCoroutine(CloudUtility.FileExists(REMOTE_BACKUP_PATH, fileExistsOp));
		bool syncSuccess = fileExistsOp.success;
		string errorMsg = fileExistsOp.errorMsg;
		
		CloudUtility.FileData backupData = null;
		BinaryArchive.CloudMetadata cloudMetadata = new BinaryArchive.CloudMetadata();
		
		if (syncSuccess)
		{
			// A successful FileExists is expected to leave a boxed bool in result; the same holds
			// for FileHasConflictVersions below.
			bool remoteBackupExists = (fileExistsOp.result as bool?).Value;
			if (!remoteBackupExists)
			{
				loadingLogo.SetAnimation(false);
				PageInputBypass.Instance.Disable();
				yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
					() => {
						loadingPage.SetActive(false);
						SetNoticePage(GUILocalization.Instance.Localize("POPUP_CLOUD_GET_NO_BACKUP", "No backup found in the cloud."), () => Dismiss(StandardButton.Yes));
					}));
				
				yield break;
			}
			
			CloudUtility.CloudOperation conflictsOp = new CloudUtility.CloudOperation();
			yield return CoroutineOwner.StartCoroutine(CloudUtility.FileHasConflictVersions(REMOTE_BACKUP_PATH, conflictsOp));
			syncSuccess = conflictsOp.success;
			errorMsg = conflictsOp.errorMsg;
			
			if (syncSuccess)
			{
				bool conflicts = (conflictsOp.result as bool?).Value;
				if (!conflicts)
				{
					CloudUtility.CloudOperation getFileOp = new CloudUtility.CloudOperation();
					yield return CoroutineOwner.StartCoroutine(CloudUtility.GetFile(REMOTE_BACKUP_PATH, getFileOp));
					syncSuccess = getFileOp.success;
					errorMsg = getFileOp.errorMsg;
					
					if (syncSuccess)
					{
						backupData = getFileOp.result as CloudUtility.FileData;
						// A file that exists but returns null bytes is reported the same way as a
						// missing backup.
						if (backupData.bytes == null)
						{
							loadingLogo.SetAnimation(false);
							PageInputBypass.Instance.Disable();
							yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
								() => {
									loadingPage.SetActive(false);
									SetNoticePage(GUILocalization.Instance.Localize("POPUP_CLOUD_GET_NO_BACKUP", "No backup found in the cloud."), () => Dismiss(StandardButton.Yes));
								}));
							
							yield break;
						}
						
						// The metadata is read only to show the backup's creation time when the
						// cloud gives no modification date. A read failure becomes the
						// corrupt-data sync error.
						try
						{
							using (var memoryStream = new MemoryStream(backupData.bytes))
								cloudMetadata = BinaryArchive.ReadCloudMetadata(memoryStream, true);
						}
						catch (Exception)
						{
							syncSuccess = false;
							errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_CORRUPT_DATA", "Corrupt data");
						}
					}
				}
				else
				{
					CloudUtility.CloudOperation getFileVersionsOp = new CloudUtility.CloudOperation();
					yield return CoroutineOwner.StartCoroutine(CloudUtility.GetFileAllVersions(REMOTE_BACKUP_PATH, getFileVersionsOp));
					syncSuccess = getFileVersionsOp.success;
					errorMsg = getFileVersionsOp.errorMsg;
					if (syncSuccess)
					{
						// Filled by the version buttons' click handlers through the closure.
						// Step1_1 receives whatever value it holds when OK is pressed.
						CloudUtility.FileVersionData selectedVersion = null;
						
						loadingLogo.SetAnimation(false);
						PageInputBypass.Instance.Disable();
						yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, conflictsPage,
							() => {
								loadingPage.SetActive(false);
								string message = GUILocalization.Instance.Localize("POPUP_CLOUD_CONFLICTS_MSG", "There is a conflict in the cloud data. Please resolve it choosing one of the following versions.");
								SetConflictsPage (message,
									getFileVersionsOp.result as CloudUtility.FileVersionData[],
									(CloudUtility.FileVersionData v) => selectedVersion = v,
									() =>
									{
										CoroutineOwner.StartCoroutine(RestoreBackupFromCloud_Step1_1(selectedVersion));
									});
							}));
						// Runs after the conflicts page intro. It reactivates the arrow markers of
						// the unselected versions, which SetConflictsPage left inactive with alpha
						// 0, so they stay invisible.
						FixUnselectedConflictButtons(true);
						
						// This coroutine ends here. The OK button continues the flow through
						// RestoreBackupFromCloud_Step1_1, which calls Step1 again once the
						// conflict is resolved.
						yield break;
					}
				}
			}
		}
		
		if (!syncSuccess)
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
				() => {
					loadingPage.SetActive(false);
					string errorMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
					SetNoticePage(string.Format (errorMsgFormat, errorMsg), () => Dismiss(StandardButton.Yes));
				}));
		}
		else
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, confirmPage,
				() => {
					loadingPage.SetActive(false);
					
					DateTime backupCreationTime;
					// The date shown prefers the cloud modification date over the creation time
					// stored in the archive metadata.
					if (backupData.modificationDate.HasValue)
						backupCreationTime = backupData.modificationDate.Value;
					else
						backupCreationTime = cloudMetadata.creationTime;
					
		            string creationTime = GUILocalization.Instance.Localize(backupCreationTime, "U");
					string overwriteMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_OVERWRITE_LOCAL", "Overwrite local data with backup saved in date: {0}?");
					string overwriteMsg = string.Format(overwriteMsgFormat, creationTime);
		            SetConfirmPage(overwriteMsg,
		                () => CoroutineOwner.StartCoroutine(RestoreBackupFromCloud_Step2(backupData)),
		                () => Dismiss(StandardButton.No));
				}));
		}
	}
	
	/// <summary>
	/// Resolves the remote conflict in favour of the chosen version, then reruns Step1(true), which
	/// rechecks existence and conflicts before fetching. ChangePage disables the input bypass at
	/// its end, so the bypass is re-enabled after the switch.
	/// </summary>
	private IEnumerator RestoreBackupFromCloud_Step1_1(CloudUtility.FileVersionData selectedVersion)
	{
		yield return CoroutineOwner.StartCoroutine(ChangePage(conflictsPage, loadingPage, 
			() => { conflictsPage.SetActive(false); SetLoadingPage(GUILocalization.Instance.Localize("POPUP_CLOUD_SYNCING", "Syncing With Cloud...")); }));
		
		PageInputBypass.Instance.Enable();
	    
	    loadingLogo.SetAnimation(true);
		
		CloudUtility.CloudOperation fileResolveConflictOp = new CloudUtility.CloudOperation();
		yield return CoroutineOwner.StartCoroutine(CloudUtility.FileResolveConflict(REMOTE_BACKUP_PATH, selectedVersion.identifier, fileResolveConflictOp));
		bool syncSuccess = fileResolveConflictOp.success;
		string errorMsg = fileResolveConflictOp.errorMsg;
		
		if (!syncSuccess)
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
				() => {
					loadingPage.SetActive(false);
					string errorMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_SYNC_ERROR", "Failed syncing with the cloud. Error message is: '{0}'.");
					SetNoticePage(string.Format (errorMsgFormat, errorMsg), () => Dismiss(StandardButton.Yes));
				}));
		}
		else
			CoroutineOwner.StartCoroutine(RestoreBackupFromCloud_Step1(true));
	}
	
	/// <summary>
	/// Restore phase two: extract into a temp folder, validate every file, move the files into
	/// persistent data, then prune obsolete slot files. The backup id read from the archive is
	/// passed to OnBackupDataRestored when the popup is dismissed.
	/// </summary>
	private IEnumerator RestoreBackupFromCloud_Step2(CloudUtility.FileData backupData)
	{
        yield return CoroutineOwner.StartCoroutine(ChangePage(confirmPage, loadingPage,
			() => { confirmPage.SetActive(false); SetLoadingPage(GUILocalization.Instance.Localize("POPUP_CLOUD_RESTORING_DATA", "Restoring backup data...")); }));
		
		PageInputBypass.Instance.Enable();
	    
	    loadingLogo.SetAnimation(true);
		
		yield return new WaitForSeconds(0.2f);
		
		// Delete previuos (and possibily partial) downloaded data, and prepare temporary folder
		DirectoryInfo remoteBackupTempFolder = GetBackupTempFolder();
		Guid backupGuid = Guid.Empty;
		FileInfo[] restoredFiles = null;
		if (!remoteBackupTempFolder.Exists)
			remoteBackupTempFolder.Create();
		
		bool err = false;
		string errDesc = string.Empty;
		
		yield return new WaitForSeconds(0.2f);
		
		// Extraction and every validation share one try block, so any exception aborts the restore
		// with the corrupt-data message before a single local file is touched.
		using (var backupStream = new MemoryStream(backupData.bytes))
		{
			try
			{
				// Restore backup data
				BinaryArchive.CloudMetadata cloudMetadata;
				BinaryArchive.ExtractFilesFromCloud(backupStream, true, remoteBackupTempFolder, null, out cloudMetadata, out restoredFiles);
				backupGuid = new Guid(cloudMetadata.uniqueId);
				
				// Check version number of files
				Registry appDefaultPrefs = LWApplication.GetInstance().Settings;
				foreach (FileInfo fi in restoredFiles)
				{
					object restoredObject;
					// Each restored file is deserialized from JSON and dispatched by its runtime
					// type. Anything other than LWApplication or GameState counts as corrupt.
					restoredObject = LWApplication.DeserializeFromJSONFile <System.Object> (fi.FullName, false);
					
					int restoredObjectSerializationVersion;
					int referenceFileSerializationVersion;
					
					if (restoredObject is LWApplication)
					{
						restoredObjectSerializationVersion = (restoredObject as LWApplication).SerializationVersion;
						referenceFileSerializationVersion = appDefaultPrefs.GetInt("Common/LWApplication/SerializationVersion", 0);
					}
					else if (restoredObject is GameState)
					{
						restoredObjectSerializationVersion = (restoredObject as GameState).SerializationVersion;
						referenceFileSerializationVersion = appDefaultPrefs.GetInt("Common/GameState/SerializationVersion", 0);
					}
					else
					{
						// Invalid
						Log.LogWarning("Corrupt file: {0}", fi.FullName);
						err = true;
						errDesc = GUILocalization.Instance.Localize("POPUP_CLOUD_CORRUPT_DATA", "Corrupt data");
						break;
					}
					
					if (restoredObjectSerializationVersion > referenceFileSerializationVersion)
					{
						Log.LogWarning("File {0} has serialization version {1:D} greater than expected {2:D}", fi.FullName, restoredObjectSerializationVersion, referenceFileSerializationVersion);
						err = true;
						errDesc = GUILocalization.Instance.Localize("POPUP_CLOUD_NEWER_VERSION_DATA", "Data saved with newer app version, consider upgrading");
						break;
					}
				}
			}
			catch (Exception e)
			{
				Log.LogWarning("Extraction to {0} aborted. Reason is:\n{1}", remoteBackupTempFolder.FullName, e.ToString());
				err = true;
				errDesc = GUILocalization.Instance.Localize("POPUP_CLOUD_CORRUPT_DATA", "Corrupt data");
			}
		}
		
		// On error the files stay in the temp folder. The local data is unchanged.
		if (err)
		{
			loadingLogo.SetAnimation(false);
			PageInputBypass.Instance.Disable();
			yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage,
				() => {
					loadingPage.SetActive(false);
					string errorMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_RESTORE_ERROR", "Data restoration aborted. Reason is: '{0}'.");
					SetNoticePage(string.Format(errorMsgFormat, errDesc), () => Dismiss(StandardButton.Yes));
				}));
			
			yield break;
		}
		
		// Copy files
		foreach (FileInfo fi in restoredFiles)
		{			
			yield return new WaitForSeconds(0.2f);
		
			// Files are moved into persistentDataPath keeping their names. An existing destination
			// is deleted first because FileInfo.MoveTo fails when the target exists.
			FileInfo destFile = new FileInfo(Path.Combine(Application.persistentDataPath, fi.Name));
			if (destFile.Exists)
				destFile.Delete();
			fi.MoveTo(destFile.FullName);
		}
		
		// Delete old backup slots that are not present anymore
		DirectoryInfo localFolder = new DirectoryInfo(Application.persistentDataPath);
		// Removes local slot files missing from the backup. The name must be exactly savegame_
		// followed by three digits. Example: local savegame_000, _001 and _002 with a backup
		// holding 000 and 002 deletes _001. A file named savegame_12.json is never matched.
		FileInfo[] localFiles = localFolder.GetFiles ("*.json", SearchOption.TopDirectoryOnly);
		foreach (FileInfo fi in localFiles)
			if (System.Text.RegularExpressions.Regex.IsMatch(fi.Name, "^savegame_[0-9]{3}\\.json$", System.Text.RegularExpressions.RegexOptions.Singleline) && 
			    Array.FindIndex(restoredFiles, (FileInfo f) => f.Name == fi.Name) == -1)
				fi.Delete();
		
		loadingLogo.SetAnimation(false);
		PageInputBypass.Instance.Disable();
		yield return CoroutineOwner.StartCoroutine(ChangePage(loadingPage, noticePage, 
			() => {
				loadingPage.SetActive(false);
				string noticeMsgFormat = GUILocalization.Instance.Localize("POPUP_CLOUD_GET_OK", "Data were successfully restored from the cloud.");
				SetNoticePage(string.Format(noticeMsgFormat, errDesc),
					() => Dismiss(StandardButton.Yes));
				
				// The reload is deferred to the popup's dismiss action, so it happens after the
				// user closes the success notice.
				GetPopupDelegate<CloudPopupControllerDelegate>().SetDismissAction(() => OnBackupDataRestored(backupGuid));
			}));
	}

	/// <summary>
	/// Extraction target under the temporary cache path, in the remote_backup subfolder.
	/// </summary>
	private static DirectoryInfo GetBackupTempFolder()
	{
		return new DirectoryInfo(Path.Combine(Application.temporaryCachePath, "remote_backup"));
	}
#endregion

	/// <summary>
	/// Also stops the logo animation. Callers that show the loading page and then start work turn
	/// the animation on again afterwards.
	/// </summary>
	private void SetLoadingPage(string message)
	{
		loadingPageMsg.text = message;
		loadingPageMsg.FormatText(null, false);
		loadingPage.SetActive(true);

		loadingLogo.SetAnimation(false);
	}

	/// <summary>
	/// Handlers are assigned rather than added, so each call replaces the previous page's
	/// callbacks. Back always dismisses with Back; OK runs onYes only when it is non-null.
	/// </summary>
	private void SetNoticePage(string message, Action onYes)
	{
		UIEventListener ell = UIEventListener.Get(noticePageBackButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_cancel");
			Dismiss(StandardButton.Back);
		};
		ell = UIEventListener.Get(noticePageOkButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
			if (onYes != null)
				onYes();
		};

		noticePageMsg.text = message;
		noticePageMsg.FormatText(null, false);
		noticePage.SetActive(true);
	}

	/// <summary>
	/// Same replacement rule as the notice page. Back dismisses with Back regardless of onYes and
	/// onNo.
	/// </summary>
	private void SetConfirmPage(string message, Action onYes, Action onNo)
	{
		UIEventListener ell = UIEventListener.Get(confirmPageBackButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_cancel");
			Dismiss(StandardButton.Back);
		};
		ell = UIEventListener.Get(confirmPageNoButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_cancel");
			if (onNo != null)
				onNo();
		};
		ell = UIEventListener.Get(confirmPageYesButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
			if (onYes != null)
				onYes();
		};

		confirmPageMsg.text = message;
		confirmPageMsg.FormatText(null, false);
		confirmPage.SetActive(true);
	}

	/// <summary>
	/// Fills the version buttons from the sorted version list and wires selection and confirmation.
	/// onVersionSelected only records the choice; onVersionConfirmed continues the flow.
	/// </summary>
	private void SetConflictsPage(string message, CloudUtility.FileVersionData[] versions, Action<CloudUtility.FileVersionData> onVersionSelected, Action onVersionConfirmed)
	{
		conflictsPageMsg.text = message;
		conflictsPageMsg.FormatText(null, false);

		UIEventListener ell = UIEventListener.Get(conflictsPageBackButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_cancel");
			FixUnselectedConflictButtons(false);
			Dismiss(StandardButton.Back);
		};

		ell = UIEventListener.Get(conflictsPageOkButton);
		ell.onClick = delegate(GameObject s)
		{
			AudioManager.instance.PlaySound("sfx_paper_select");
			FixUnselectedConflictButtons(false);
			onVersionConfirmed();
		};
		
		// The shade's existing click handler is wrapped rather than replaced, so tapping outside
		// first hides the unselected arrow markers and then runs the earlier behaviour.
		ell = UIEventListener.Get(objShade);
		UIEventListener.VoidDelegate previousAction = ell.onClick;
		ell.onClick = delegate(GameObject o)
		{
			FixUnselectedConflictButtons(false);
			if (previousAction != null)
				previousAction(o);
		};
		
		// Sort versions (most recent first), keeping the current one among the visible buttons
		List<CloudUtility.FileVersionData> versionsList = new List<CloudUtility.FileVersionData>(versions);
		versionsList.Sort((CloudUtility.FileVersionData x, CloudUtility.FileVersionData y) => y.CompareTo(x));
		// If the current version sorted past the last button, it overwrites the last visible entry
		// so it stays selectable. Example: 4 buttons, 6 versions, current at index 5 means entry 3
		// becomes the current version.
		for (int u = 0; u < versionsList.Count; ++u)
			if (versionsList[u].isCurrent && u >= conflictsPageVersionButtons.Length)
			{
				versionsList[conflictsPageVersionButtons.Length - 1] = versionsList[u];
				break;
			}

		for (int i = 0; i < conflictsPageVersionButtons.Length; ++i)
		{
			GameObject buttonObj = conflictsPageVersionButtons[i];
			OptionButton o = buttonObj.GetComponent<OptionButton>();
			
			// Buttons beyond the number of versions lose their click delegate and are hidden.
			if (i < versionsList.Count)
			{
				CloudUtility.FileVersionData versionData = versionsList[i];
				o.OnClickDelegate = delegate(GameObject o1) { onVersionSelected(versionData); };
				
				MenuButtonArrows arrowsPointer = buttonObj.GetComponent<MenuButtonArrows>();
				arrowsPointer.label.text = GUILocalization.Instance.Localize(versionData.modificationDate, "U");
				arrowsPointer.label.FormatText(null, false);
				
				// Only the current version shows its arrow and is forced selected. The others get
				// an inactive arrow at alpha 0, which FixUnselectedConflictButtons uses to tell
				// them apart.
				if (versionData.isCurrent)
				{
					// Mark selected version
					arrowsPointer.target.gameObject.SetActive(true);
				    buttonObj.GetComponent<OptionButton>().ForceSelected(true);
				}
				else
				{
					arrowsPointer.target.GetComponent<UISprite>().alpha = 0f;
					arrowsPointer.target.gameObject.SetActive(false);
				}
					
				
				buttonObj.SetActive(true);
			}
			else
			{
				o.OnClickDelegate = null;
			    buttonObj.SetActive(false);
			}
		}

		conflictsPage.SetActive(true);
	}
	
	/// <summary>
	/// Acts only on visible buttons whose arrow sprite alpha is below 1, meaning the versions not
	/// marked current. It toggles their arrows on after the page intro and off before the page
	/// leaves.
	/// </summary>
	private void FixUnselectedConflictButtons(bool isActive)
	{
		// Make unselected versions inactive when windows disappears
		foreach (GameObject obj in conflictsPageVersionButtons)
		{
			if (obj.activeSelf)
			{
				UISprite sprite = obj.GetComponent<MenuButtonArrows>().target.GetComponent<UISprite>();
				if (sprite.alpha < 1f)
					sprite.gameObject.SetActive(isActive);
			}
		}
	}

	/// <summary>
	/// Plays the Exit animation on the outgoing page, runs onSwitch, then plays the Intro animation
	/// on the incoming page, with the input bypass on throughout. onSwitch is where callers hide
	/// the old page and fill the new one. The bypass is always disabled at the end, which is why
	/// callers that keep working enable it again.
	/// </summary>
	IEnumerator ChangePage(GameObject exitingObj, GameObject enteringObj, Action onSwitch)
	{
		PageInputBypass.Instance.Enable();

		ContentAnimationPlayer player = new ContentAnimationPlayer(exitingObj, "Exit", null);
		while (!player.HasFinished())
			yield return null;

		if (onSwitch != null)
			onSwitch();

		player = new ContentAnimationPlayer(enteringObj, "Intro", null);
		while (!player.HasFinished())
			yield return null;

		PageInputBypass.Instance.Disable();
	}
	
	private bool IsWarningBeforeSendNeeded()
	{
		return true;
	}
	
	/// <summary>
	/// Reloading global settings replaces the preferences with the restored ones. The device's
	/// LocalUserPrefs are saved before the reload and put back afterwards. LastSentBackupId is set
	/// to the restored backup's id, so a later upload over that same remote file skips the
	/// overwrite question. Then the BookToBook scene is loaded behind the loading screen.
	/// </summary>
	private void OnBackupDataRestored(System.Guid backupIdentifier)
	{
		// Store current properties from the fresh installation
		Registry localUserPrefs = LWApplication.GetInstance().LocalUserPrefs;
		
		LWApplication.ReloadGlobalSettings();
		 
		// Restore current properties from the fresh installation
		LWApplication application = LWApplication.GetInstance();
		application.LocalUserPrefs = localUserPrefs;
		application.LastSentBackupId = backupIdentifier;
		application.SerializeGlobalSettings();
		
		LoadingScreen.Instance().ShowLoadingNoWait(() => Application.LoadLevel("BookToBook"));
    }
}
