/*
 * Wraps cloud save storage behind coroutines that report their outcome through a shared
 * CloudOperation object instead of a return value. On Android, data goes either to snapshots in
 * the Google Play Games wrapper or to the key-0 cloud state in PlayGameServices, which is the
 * "slot". On other platforms, both are plain files: snapshots sit under persistentDataPath and
 * slot copies sit under its Slot folder. Each Android call subscribes to the wrapper's success and
 * failure events, starts the request, polls every frame until one handler fires, then
 * unsubscribes. Error strings and status codes are turned into short keys or localized text.
 * MigrateCloudData chains the other coroutines to copy a slot backup into a snapshot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UnityEngine;

public static class CloudUtility
{
	/// <summary>
	/// Both checks ignore case. The first matches only when the whole message is exactly "2002".
	/// The second matches that phrase anywhere in the message.
	/// </summary>
	private static bool IsFileNotFoundError(string gpgMessage)
	{
		return Regex.IsMatch(gpgMessage, "^2002$", RegexOptions.IgnoreCase) || Regex.IsMatch(gpgMessage, "you do not have any data", RegexOptions.IgnoreCase);
	}

	private static bool IsNotAuthenticatedError(string gpgMessage)
	{
		return Regex.IsMatch(gpgMessage, "Not connected", RegexOptions.IgnoreCase);
	}

	private static bool IsDataTooLargeError(string gpgMessage)
	{
		return Regex.IsMatch(gpgMessage, "App state data is too large", RegexOptions.IgnoreCase);
	}

	/// <summary>
	/// The anchors make this match only a message that is exactly "3". A message such as "error 3"
	/// falls through to the later checks.
	/// </summary>
	private static bool IsNetworkError(string gpgMessage)
	{
		return Regex.IsMatch(gpgMessage, "^3$", RegexOptions.IgnoreCase);
	}

	/// <summary>
	/// Returns the first group of letters, digits or underscores after "statusCode=". For example,
	/// "failed statusCode=SIGN_IN_REQUIRED." gives "SIGN_IN_REQUIRED", and a message without that
	/// token gives null.
	/// </summary>
	private static string GetStatusCode(string gpgMessage)
	{
		Match match = Regex.Match(gpgMessage, "statusCode=([0-9a-zA-Z_]+)", RegexOptions.IgnoreCase);
		if (match.Success)
		{
			return match.Groups[1].Value;
		}
		return null;
	}

	/// <summary>
	/// The checks run in a fixed order and the first match wins. The first three return fixed keys
	/// that are not localized, and only the network case is localized. When nothing matches, a
	/// status code is used if present, otherwise the raw message.
	/// </summary>
	private static string GetUserFriendlyErrorMessage(string gpgMessage)
	{
		if (IsFileNotFoundError(gpgMessage))
		{
			return "AppStateNotFound";
		}
		if (IsNotAuthenticatedError(gpgMessage))
		{
			return "CloudUnavailable";
		}
		if (IsDataTooLargeError(gpgMessage))
		{
			return "DataTooLarge";
		}
		if (IsNetworkError(gpgMessage))
		{
			return GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		string statusCode = GetStatusCode(gpgMessage);
		if (!string.IsNullOrEmpty(statusCode))
		{
			return statusCode;
		}
		return gpgMessage;
	}

	/// <summary>
	/// These overloads handle the integer codes from the wrapper's snapshot callbacks. The
	/// not-found code is looked up by name from the wrapper on every call rather than stored.
	/// </summary>
	private static bool IsFileNotFoundError(int errorCode)
	{
		return errorCode == GooglePlayServicesWrapper.Instance.GetGamesStatusCode("STATUS_SNAPSHOT_NOT_FOUND");
	}

	private static bool IsDataTooLargeError(int errorCode)
	{
		return errorCode == -252645135;
	}

	private static bool IsGenericWrapperError(int errorCode)
	{
		// This is the value the load coroutines assign themselves when LoadSnapshot throws. Such
		// exceptions therefore surface as the localized network message.
		return errorCode == -252645136;
	}

	private static string GetUserFriendlyErrorMessage(int errorCode)
	{
		if (IsFileNotFoundError(errorCode))
		{
			return "AppStateNotFound";
		}
		if (IsDataTooLargeError(errorCode))
		{
			return "DataTooLarge";
		}
		if (IsGenericWrapperError(errorCode))
		{
			return GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		// Any other code is shown as a decimal number, e.g. 7 gives "error code is 7".
		return string.Format("error code is {0:D}", errorCode);
	}

	/// <summary>
	/// On Android this always clears cloud key 0, and path is not used. Elsewhere it deletes the
	/// file in the Slot folder, and File.Delete does not throw when the file is absent.
	/// </summary>
	public static void DeleteOldBackupFromSlot(string path)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			PlayGameServices.deleteCloudDataForKey(0, true);
		}
		else
		{
			string slotFolder = Path.Combine(Application.persistentDataPath, "Slot");
			FileInfo fileInfo = new FileInfo(Path.Combine(slotFolder, path));
			fileInfo.Delete();
		}
	}

	/// <summary>
	/// CloudDataMigrated is cleared before anything else, so it is reset even when the device is
	/// offline. On Android, path is ignored and the data is stored base64-encoded in key 0.
	/// Elsewhere, the raw bytes are written to disk and the base64 string is only used for logging.
	/// </summary>
	public static IEnumerator SendFileToSlot(byte[] bytes, string path, CloudOperation operation)
	{
		LWApplication.GetInstance().CloudDataMigrated = false;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			try
			{
				string bytesBase = Convert.ToBase64String(bytes);
				// For example, 2048 bytes logs "2.0KB", and its 2732-character base64 form logs
				// "2.7KB". The ".0" format drops the leading zero, so 512 bytes logs ".5KB".
				Log.LogInfo("Bytes size is " + ((float)bytes.Length / 1024f).ToString(".0") + "KB");
				Log.LogInfo("Bytes base 64 is " + ((float)bytesBase.Length / 1024f).ToString(".0") + "KB");
				PlayGameServices.setStateData(bytesBase, 0);
				operation.result = null;
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			catch (Exception ex)
			{
				operation.result = null;
				operation.success = false;
				// An exception thrown while storing the state is mapped through the string
				// classifiers, e.g. "Not connected" becomes "CloudUnavailable".
				operation.errorMsg = GetUserFriendlyErrorMessage(ex.Message);
			}
		}
		else
		{
			string slotFolder = Path.Combine(Application.persistentDataPath, "Slot");
			FileInfo fileInfo = new FileInfo(Path.Combine(slotFolder, path));
			string bytesBase = Convert.ToBase64String(bytes);
			Log.LogInfo("Bytes size is " + ((float)bytes.Length / 1024f).ToString(".0") + "KB");
			Log.LogInfo("Bytes base 64 is " + ((float)bytesBase.Length / 1024f).ToString(".0") + "KB");
			// FileMode.Create truncates an existing file. The Slot folder must already exist,
			// because nothing here creates it.
			using (FileStream fileStream = fileInfo.Open(FileMode.Create))
			{
				fileStream.Write(bytes, 0, bytes.Length);
			}
			operation.result = null;
			operation.success = true;
			operation.errorMsg = string.Empty;
		}
		// Every branch yields once at the end, so a caller waiting on StartCoroutine resumes one
		// frame later.
		yield return null;
	}

	/// <summary>
	/// Also clears CloudDataMigrated first. On non-Android platforms the file is resolved directly
	/// under persistentDataPath, not under the Slot folder.
	/// </summary>
	public static IEnumerator RemoveSnapshot(string path, CloudOperation operation)
	{
		LWApplication.GetInstance().CloudDataMigrated = false;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			bool deleteFinished = false;
			bool deleteSuccess = false;
			int errorCode = 0;
			// The locals are captured by these closures and polled each frame below. The wait has
			// no timeout, so the coroutine runs until one of the two events fires.
			Action deleteOnSuccess = delegate
			{
				deleteFinished = true;
				deleteSuccess = true;
			};
			Action<int> deleteOnFail = delegate(int c)
			{
				deleteFinished = true;
				deleteSuccess = false;
				errorCode = c;
			};
			// The handlers are attached before DeleteSnapshot, so a callback raised during that
			// call is not missed. They are removed afterwards, so later deletes do not touch these
			// locals.
			GooglePlayServicesWrapper.Instance.onSnapshotDeleteFailed += deleteOnFail;
			GooglePlayServicesWrapper.Instance.onSnapshotDeleteSucceeded += deleteOnSuccess;
			GooglePlayServicesWrapper.Instance.DeleteSnapshot(path);
			while (!deleteFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotDeleteFailed -= deleteOnFail;
			GooglePlayServicesWrapper.Instance.onSnapshotDeleteSucceeded -= deleteOnSuccess;
			if (deleteSuccess)
			{
				operation.result = null;
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
			}
		}
		else
		{
			string fullPath = Path.Combine(Application.persistentDataPath, path);
			FileInfo fileInfo = new FileInfo(fullPath);
			Log.LogInfo("---> Deleting file '{0}'", fileInfo.FullName);
			fileInfo.Delete();
			operation.result = null;
			operation.success = true;
			operation.errorMsg = string.Empty;
		}
		yield return null;
	}

	/// <summary>
	/// Both the sign-in state and the wrapper's API client connection must be true.
	/// </summary>
	public static bool IsCloudEnabled()
	{
		return PlayGameServices.isSignedIn() && GooglePlayServicesWrapper.Instance.IsAPIClientConnected();
	}

	/// <summary>
	/// Unlike the other public coroutines, this one has no reachability check. Its result is a
	/// boxed bool: true when the snapshot loads, and false with success when the wrapper reports
	/// not-found. Any other failure leaves result null.
	/// </summary>
	public static IEnumerator FileExists(string path, CloudOperation operation)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			int errorCode = 0;
			Action<GooglePlayServicesWrapper.GameSnapshot> onSuccess = delegate(GooglePlayServicesWrapper.GameSnapshot s)
			{
				loadFinished = true;
				loadSuccess = true;
			};
			Action<int> onFail = delegate(int c)
			{
				loadFinished = true;
				loadSuccess = false;
				errorCode = c;
			};
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded += onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed += onFail;
			// If LoadSnapshot throws, the flags are set here, so the wait loop is skipped. The
			// fixed error code then maps to the network message.
			try
			{
				GooglePlayServicesWrapper.Instance.LoadSnapshot(path, false);
			}
			catch (Exception e)
			{
				loadFinished = true;
				loadSuccess = false;
				Log.LogException(e);
				errorCode = -252645136;
			}
			while (!loadFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded -= onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed -= onFail;
			if (loadSuccess)
			{
				// The loaded snapshot is discarded; only the fact that it loaded is reported.
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = true;
			}
			else if (IsFileNotFoundError(errorCode))
			{
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = false;
			}
			else
			{
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
				operation.result = null;
			}
		}
		else
		{
			string fullPath = Path.Combine(Application.persistentDataPath, path);
			FileInfo fileInfo = new FileInfo(fullPath);
			operation.success = true;
			operation.errorMsg = string.Empty;
			operation.result = fileInfo.Exists;
		}
	}

	/// <summary>
	/// On success the result is a FileData. A missing snapshot or file is not an error: it gives
	/// FileData(null, null) with success true, which callers test through bytes == null.
	/// </summary>
	public static IEnumerator GetFile(string path, CloudOperation operation)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			GooglePlayServicesWrapper.GameSnapshot loadedSnapshot = null;
			int errorCode = 0;
			Action<GooglePlayServicesWrapper.GameSnapshot> onSuccess = delegate(GooglePlayServicesWrapper.GameSnapshot s)
			{
				loadFinished = true;
				loadSuccess = true;
				loadedSnapshot = s;
			};
			Action<int> onFail = delegate(int c)
			{
				loadFinished = true;
				loadSuccess = false;
				errorCode = c;
			};
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded += onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed += onFail;
			try
			{
				GooglePlayServicesWrapper.Instance.LoadSnapshot(path, false);
			}
			catch (Exception e)
			{
				loadFinished = true;
				loadSuccess = false;
				Log.LogException(e);
				errorCode = -252645136;
			}
			while (!loadFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded -= onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed -= onFail;
			if (loadSuccess)
			{
				// A snapshot that loads but reports invalid data fails with the localized
				// corrupt-data text. Android results carry no modification date.
				if (loadedSnapshot.IsDataValid)
				{
					byte[] bytes = loadedSnapshot.Contents;
					FileData fileData = new FileData(bytes, null);
					operation.success = true;
					operation.errorMsg = string.Empty;
					fileData.modificationDate = null;
					operation.result = fileData;
				}
				else
				{
					operation.result = null;
					operation.success = false;
					operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_CORRUPT_DATA", "Corrupted Data");
				}
			}
			else if (IsFileNotFoundError(errorCode))
			{
				operation.result = new FileData(null, null);
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
			}
		}
		else
		{
			string fullPath = Path.Combine(Application.persistentDataPath, path);
			FileInfo fileInfo = new FileInfo(fullPath);
			// The desktop result includes the file's UTC last-write time, which the Android branch
			// leaves null.
			if (fileInfo.Exists)
			{
				byte[] bytes = null;
				using (FileStream fileStream = fileInfo.OpenRead())
				{
					bytes = new byte[fileStream.Length];
					fileStream.Read(bytes, 0, bytes.Length);
				}
				operation.success = true;
				operation.result = new FileData(bytes, fileInfo.LastWriteTimeUtc);
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = new FileData(null, null);
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
		}
	}

	/// <summary>
	/// On Android, bytes and description are passed to SaveSnapshot, and the result is resolved
	/// through the save events. Elsewhere the raw bytes overwrite the file under
	/// persistentDataPath, and description is not used.
	/// </summary>
	public static IEnumerator SendFile(byte[] bytes, string path, string description, CloudOperation operation)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			bool sendFinished = false;
			bool sendSuccess = false;
			int errorCode = 0;
			Action saveOnSuccess = delegate
			{
				sendFinished = true;
				sendSuccess = true;
			};
			Action<int> saveOnFail = delegate(int c)
			{
				sendFinished = true;
				sendSuccess = false;
				errorCode = c;
			};
			GooglePlayServicesWrapper.Instance.onSnapshotSaveFailed += saveOnFail;
			GooglePlayServicesWrapper.Instance.onSnapshotSaveSucceeded += saveOnSuccess;
			Log.LogInfo(string.Format("Snapshot contents is {0:D} bytes", bytes.Length));
			GooglePlayServicesWrapper.Instance.SaveSnapshot(path, bytes, description);
			while (!sendFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotSaveFailed -= saveOnFail;
			GooglePlayServicesWrapper.Instance.onSnapshotSaveSucceeded -= saveOnSuccess;
			if (sendSuccess)
			{
				operation.result = null;
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
			}
		}
		else
		{
			string fullPath = Path.Combine(Application.persistentDataPath, path);
			FileInfo fileInfo = new FileInfo(fullPath);
			Log.LogInfo("Writing backup to file '{0}'", fileInfo.FullName);
			string bytesBase = Convert.ToBase64String(bytes);
			Log.LogInfo("Bytes size is " + ((float)bytes.Length / 1024f).ToString(".0") + "KB");
			Log.LogInfo("Bytes base 64 is " + ((float)bytesBase.Length / 1024f).ToString(".0") + "KB");
			using (FileStream fileStream = fileInfo.Open(FileMode.Create))
			{
				fileStream.Write(bytes, 0, bytes.Length);
			}
			operation.result = null;
			operation.success = true;
			operation.errorMsg = string.Empty;
		}
		yield return null;
	}

	/// <summary>
	/// No lookup takes place: the result is always success with false, delivered after one frame.
	/// </summary>
	public static IEnumerator FileHasConflictVersions(string path, CloudOperation operation)
	{
		operation.success = true;
		operation.result = false;
		operation.errorMsg = string.Empty;
		yield return null;
	}

	/// <summary>
	/// The result is a FileVersionData array. On Android it holds at most one entry, the loaded
	/// snapshot, or an empty array when the wrapper reports not-found.
	/// </summary>
	public static IEnumerator GetFileAllVersions(string path, CloudOperation operation)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			int errorCode = 0;
			GooglePlayServicesWrapper.GameSnapshot loadedSnapshot = null;
			Action<GooglePlayServicesWrapper.GameSnapshot> onSuccess = delegate(GooglePlayServicesWrapper.GameSnapshot s)
			{
				loadFinished = true;
				loadSuccess = true;
				loadedSnapshot = s;
			};
			Action<int> onFail = delegate(int c)
			{
				loadFinished = true;
				loadSuccess = false;
				errorCode = c;
			};
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded += onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed += onFail;
			try
			{
				GooglePlayServicesWrapper.Instance.LoadSnapshot(path, false);
			}
			catch (Exception e)
			{
				loadFinished = true;
				loadSuccess = false;
				Log.LogException(e);
				errorCode = -252645136;
			}
			while (!loadFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded -= onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed -= onFail;
			if (loadSuccess)
			{
				// LastModifiedTimestamp is taken as milliseconds since the Unix epoch in UTC. For
				// example, 86400000 gives 2 January 1970 00:00 UTC.
				DateTime modificationDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(loadedSnapshot.LastModifiedTimestamp);
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = new FileVersionData[] { new FileVersionData(loadedSnapshot.UniqueName, modificationDate, true) };
			}
			else if (IsFileNotFoundError(errorCode))
			{
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = new FileVersionData[0];
			}
			else
			{
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
				operation.result = null;
			}
		}
		else
		{
			// The local file and its Slot copy are compared as two versions of the same data.
			FileInfo localInfo = new FileInfo(Path.Combine(Application.persistentDataPath, path));
			FileInfo slotInfo = new FileInfo(Path.Combine(Path.Combine(Application.persistentDataPath, "Slot"), path));
			List<FileVersionData> versions = new List<FileVersionData>();
			if (localInfo.Exists)
			{
				versions.Add(new FileVersionData(path, localInfo.LastWriteTimeUtc, true));
			}
			// The slot copy is listed only when no local file exists or the contents differ byte
			// for byte, and both files are read whole to check. Identical copies give one entry;
			// differing copies give two, with the local one marked current.
			if (slotInfo.Exists && (!localInfo.Exists || !System.Linq.Enumerable.SequenceEqual(File.ReadAllBytes(slotInfo.FullName), File.ReadAllBytes(localInfo.FullName))))
			{
				// The identifier is relative to persistentDataPath, which is how
				// FileResolveConflict resolves versionIdentifier.
				versions.Add(new FileVersionData(Path.Combine("Slot", path), slotInfo.LastWriteTimeUtc, !localInfo.Exists));
			}
			operation.success = true;
			operation.errorMsg = string.Empty;
			operation.result = versions.ToArray();
		}
	}

	/// <summary>
	/// On Android, this only reloads the snapshot at path and reports whether that load worked;
	/// versionIdentifier appears only in the log. Elsewhere the chosen version's bytes are copied
	/// over the other copies.
	/// </summary>
	public static IEnumerator FileResolveConflict(string path, string versionIdentifier, CloudOperation operation)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			int errorCode = 0;
			Action<GooglePlayServicesWrapper.GameSnapshot> onSuccess = delegate(GooglePlayServicesWrapper.GameSnapshot s)
			{
				loadFinished = true;
				loadSuccess = true;
			};
			Action<int> onFail = delegate(int c)
			{
				loadFinished = true;
				loadSuccess = false;
				errorCode = c;
			};
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded += onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed += onFail;
			Log.LogInfo("Resolving conflict of '{0}' with version '{1}'", path, versionIdentifier);
			try
			{
				GooglePlayServicesWrapper.Instance.LoadSnapshot(path, false);
			}
			catch (Exception e)
			{
				loadFinished = true;
				loadSuccess = false;
				Log.LogException(e);
				errorCode = -252645136;
			}
			while (!loadFinished)
			{
				yield return null;
			}
			GooglePlayServicesWrapper.Instance.onSnapshotLoadSucceeded -= onSuccess;
			GooglePlayServicesWrapper.Instance.onSnapshotLoadFailed -= onFail;
			if (loadSuccess)
			{
				operation.result = null;
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(errorCode);
			}
		}
		else
		{
			FileInfo localInfo = new FileInfo(Path.Combine(Application.persistentDataPath, path));
			FileInfo slotInfo = new FileInfo(Path.Combine(Path.Combine(Application.persistentDataPath, "Slot"), path));
			// versionIdentifier is combined with persistentDataPath, matching the identifiers
			// built by GetFileAllVersions, e.g. "Slot/save.dat".
			FileInfo chosenInfo = new FileInfo(Path.Combine(Application.persistentDataPath, versionIdentifier));
			if (chosenInfo.Exists)
			{
				byte[] bytes = File.ReadAllBytes(chosenInfo.FullName);
				Log.LogInfo("Resolving conflict of '{0}' with version '{1}'", path, chosenInfo.FullName);
				// The local file is written even if it did not exist, but the slot copy is
				// overwritten only if it already exists. Whichever file is the chosen one is left
				// untouched.
				if (localInfo.FullName != chosenInfo.FullName)
				{
					File.WriteAllBytes(localInfo.FullName, bytes);
				}
				if (slotInfo.Exists && slotInfo.FullName != chosenInfo.FullName)
				{
					File.WriteAllBytes(slotInfo.FullName, bytes);
				}
				operation.result = null;
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				// When the chosen version is missing, the raw key is returned without
				// localization, matching the not-found key used elsewhere.
				operation.errorMsg = "AppStateNotFound";
			}
		}
		yield return null;
	}

	private static IEnumerator FileExistsInSlot(string path, CloudOperation operation)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			string lastError = string.Empty;
			// This delegate takes no parameter list, so it accepts the key and data arguments of
			// the success event and ignores them.
			Action<int, string> onLoadSuccess = delegate
			{
				loadFinished = true;
				loadSuccess = true;
			};
			Action<string> onLoadFail = delegate(string s)
			{
				loadFinished = true;
				loadSuccess = false;
				lastError = s;
			};
			GPGManager.loadCloudDataForKeyFailedEvent += onLoadFail;
			GPGManager.loadCloudDataForKeySucceededEvent += onLoadSuccess;
			PlayGameServices.loadCloudDataForKey(0, true);
			while (!loadFinished)
			{
				yield return null;
			}
			GPGManager.loadCloudDataForKeyFailedEvent -= onLoadFail;
			GPGManager.loadCloudDataForKeySucceededEvent -= onLoadSuccess;
			loadSuccess = true;
			if (loadSuccess)
			{
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = true;
			}
			else if (IsFileNotFoundError(lastError))
			{
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = false;
			}
			else
			{
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(lastError);
				operation.result = null;
			}
		}
		else
		{
			// The desktop check uses the Slot folder, matching where SendFileToSlot writes.
			string fullPath = Path.Combine(Path.Combine(Application.persistentDataPath, "Slot"), path);
			FileInfo fileInfo = new FileInfo(fullPath);
			operation.success = true;
			operation.errorMsg = string.Empty;
			operation.result = fileInfo.Exists;
		}
	}

	/// <summary>
	/// On Android the key-0 cloud data is decoded from base64 back to bytes. On desktop the raw
	/// bytes in the Slot folder are read, because SendFileToSlot writes them without encoding
	/// there.
	/// </summary>
	public static IEnumerator GetFileFromSlot(string path, CloudOperation operation)
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			operation.result = null;
			operation.success = false;
			operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_NETWORK_ERROR", "Network Error");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			bool loadFinished = false;
			bool loadSuccess = false;
			string str = string.Empty;
			string lastError = string.Empty;
			Action<int, string> onLoadSuccess = delegate(int i, string s)
			{
				loadFinished = true;
				loadSuccess = true;
				str = s;
			};
			Action<string> onLoadFail = delegate(string s)
			{
				loadFinished = true;
				loadSuccess = false;
				lastError = s;
			};
			GPGManager.loadCloudDataForKeyFailedEvent += onLoadFail;
			GPGManager.loadCloudDataForKeySucceededEvent += onLoadSuccess;
			PlayGameServices.loadCloudDataForKey(0, true);
			while (!loadFinished)
			{
				yield return null;
			}
			GPGManager.loadCloudDataForKeyFailedEvent -= onLoadFail;
			GPGManager.loadCloudDataForKeySucceededEvent -= onLoadSuccess;
			if (loadSuccess)
			{
				try
				{
					// A string that is not valid base64 makes this throw. The catch reports that
					// as corrupt data, and yield break ends the coroutine without reaching the
					// not-found checks below.
					byte[] bytes = Convert.FromBase64String(str);
					FileData fileData = new FileData(bytes, null);
					operation.success = true;
					operation.errorMsg = string.Empty;
					fileData.modificationDate = null;
					operation.result = fileData;
					yield break;
				}
				catch (Exception)
				{
					operation.result = null;
					operation.success = false;
					operation.errorMsg = GUILocalization.Instance.Localize("POPUP_CLOUD_CORRUPT_DATA", "Corrupted Data");
					yield break;
				}
			}
			// This is reached only after a failed load; the string classifiers decide whether the
			// failure means empty or a real error.
			if ((IsFileNotFoundError(lastError)))
			{
				operation.result = new FileData(null, null);
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = null;
				operation.success = false;
				operation.errorMsg = GetUserFriendlyErrorMessage(lastError);
			}
		}
		else
		{
			string fullPath = Path.Combine(Path.Combine(Application.persistentDataPath, "Slot"), path);
			FileInfo fileInfo = new FileInfo(fullPath);
			Log.LogInfo("Reading backup from file '{0}'", fileInfo.FullName);
			if (fileInfo.Exists)
			{
				byte[] bytes= null;
				using (FileStream fileStream = fileInfo.OpenRead())
				{
					bytes = new byte[fileStream.Length];
					fileStream.Read(bytes, 0, bytes.Length);
				}
				operation.success = true;
				operation.result = new FileData(bytes, fileInfo.LastWriteTimeUtc);
				operation.errorMsg = string.Empty;
			}
			else
			{
				operation.result = new FileData(null, null);
				operation.success = true;
				operation.errorMsg = string.Empty;
			}
		}
	}

	/// <summary>
	/// The steps run in sequence, each with a new CloudOperation. Migration stops successfully when
	/// a snapshot already exists, when the slot is empty or missing, or when the slot data does not
	/// parse. Otherwise the slot bytes are saved as a snapshot at the same path. syncSuccess and
	/// errorMsg always hold the outcome of the latest step.
	/// </summary>
	public static IEnumerator MigrateCloudData(MonoBehaviour coroutineOwner, string path, string snapshotDesc, CloudOperation operation)
	{
		CloudOperation fileExistsOp = new CloudOperation();
		yield return coroutineOwner.StartCoroutine(FileExists(path, fileExistsOp));
		bool syncSuccess = fileExistsOp.success;
		string errorMsg = fileExistsOp.errorMsg;
		if (syncSuccess)
		{
			// On success FileExists always stores a bool, so unwrapping with Value is valid here.
			bool remoteBackupExists = (fileExistsOp.result as bool?).Value;
			if (remoteBackupExists)
			{
				Log.LogInfo("A remote backup already exists in snapshot, no need to migrate");
				operation.success = true;
				operation.errorMsg = string.Empty;
				operation.result = null;
				yield break;
			}
			fileExistsOp = new CloudOperation();
			yield return coroutineOwner.StartCoroutine(FileExistsInSlot(path, fileExistsOp));
			syncSuccess = fileExistsOp.success;
			errorMsg = fileExistsOp.errorMsg;
			FileData backupData = null;
			if (syncSuccess)
			{
				remoteBackupExists = (fileExistsOp.result as bool?).Value;
				if (!remoteBackupExists)
				{
					Log.LogInfo("No remote backup exists in slot, no need to migrate");
					operation.success = true;
					operation.errorMsg = string.Empty;
					operation.result = null;
					yield break;
				}
				Log.LogInfo("Found a remote backup in slot, downloading it");
				CloudOperation getFileOp = new CloudOperation();
				yield return coroutineOwner.StartCoroutine(GetFileFromSlot(path, getFileOp));
				syncSuccess = getFileOp.success;
				errorMsg = getFileOp.errorMsg;
				if (syncSuccess)
				{
					backupData = (getFileOp.result as FileData);
					// A FileData with null bytes is how GetFileFromSlot reports that nothing is
					// stored.
					if (backupData.bytes == null)
					{
						Log.LogInfo("The remote backup in slot is empty, no need to migrate");
						operation.success = true;
						operation.errorMsg = string.Empty;
						operation.result = null;
						DeleteOldBackupFromSlot(path);
						yield break;
					}
					try
					{
						// Only the cloud metadata header is parsed, to check the data. Any
						// exception counts as corrupt, which ends the migration as a success
						// without copying.
						using (MemoryStream memoryStream = new MemoryStream(backupData.bytes))
						{
							BinaryArchive.ReadCloudMetadata(memoryStream, true);
						}
					}
					catch (Exception)
					{
						Log.LogInfo("The remote backup in slot is corrupted, won't be migrated");
						operation.success = true;
						operation.errorMsg = string.Empty;
						operation.result = null;
						yield break;
					}
					Log.LogInfo("Found a valid remote backup in slot, saving it to snapshot");
					CloudOperation sendFileOp = new CloudOperation();
					yield return coroutineOwner.StartCoroutine(SendFile(backupData.bytes, path, snapshotDesc, sendFileOp));
					syncSuccess = sendFileOp.success;
					errorMsg = sendFileOp.errorMsg;
					if (syncSuccess)
					{
						operation.success = true;
						operation.errorMsg = string.Empty;
						operation.result = null;
					}
				}
			}
		}
		// A failure at any step ends up here, carrying the error message from that step.
		if (!syncSuccess)
		{
			operation.success = false;
			operation.errorMsg = errorMsg;
			operation.result = null;
		}
	}

	/// <summary>
	/// Holds the outcome of one coroutine. Depending on the call, result is null, a boxed bool, a
	/// FileData or a FileVersionData array.
	/// </summary>
	public sealed class CloudOperation
	{
		public bool success;

		public object result;

		public string errorMsg;
	}

	/// <summary>
	/// Null bytes means nothing is stored. modificationDate is null for Android results.
	/// </summary>
	public sealed class FileData
	{
		public byte[] bytes;

		public DateTime? modificationDate;

		public FileData(byte[] b, DateTime? d)
		{
			bytes = b;
			modificationDate = d;
		}
	}

	public sealed class FileVersionData
	{
		public string identifier;

		public DateTime modificationDate;

		public bool isCurrent;

		public FileVersionData(string i, DateTime d, bool c)
		{
			identifier = i;
			modificationDate = d;
			isCurrent = c;
		}

		/// <summary>
		/// Orders versions by modificationDate only, so an earlier version compares as less than a
		/// later one.
		/// </summary>
		public int CompareTo(FileVersionData other)
		{
			return modificationDate.CompareTo(other.modificationDate);
		}
	}
}
