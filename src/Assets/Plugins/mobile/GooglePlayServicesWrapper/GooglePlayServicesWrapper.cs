/*
 * Connects Unity to Android Google Play Games services through Unity's Java bridge, and lets
 * scripts connect, sign out and load, save or delete saved-game snapshots. A persistent singleton
 * builds a GoogleApiClient in Awake with the Plus, Games and Drive APIs, but connecting waits
 * until a script calls ConnectAPIClient. Java callbacks arrive on AndroidJavaProxy subclasses that
 * push event descriptors into a static queue guarded by a lock, and Update drains that queue and
 * raises the public C# events. Each snapshot operation works in two phases: the public method
 * opens the snapshot and attaches a ResultCallback tagged with the operation, then the drain step
 * reads, writes or deletes it, resolving conflicts by last-modified time. Off Android, most calls
 * return early or report false or -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


//
// Basic integration of Android Google Play services API into Unity engine
//


public class GooglePlayServicesWrapper : MonoBehaviour
{
	/// <summary>
	/// The check in DoAutomaticallyResolveConflict is retryCount &gt; 1, so resolveConflict runs at
	/// retryCount 0 and 1. If the third call, with retryCount 2, still sees a conflict, it throws
	/// "after 3 attempt(s)".
	/// </summary>
	private const int MAX_SNAPSHOT_RESOLVE_RETRY = 1;
	/// <summary>
	/// Wrapper-side error codes, passed to the failure events in place of a Games status code. The
	/// generic one is used when an exception is caught, and the other when a save payload is over
	/// the size limit.
	/// </summary>
	public const int GENERIC_WRAPPER_ERROR = -252645136;
	public const int SNAPSHOT_CONTENTS_TOO_LARGE = -252645135;
	/// <summary>
	/// Names of static fields on GamesStatusCodes. GetGamesStatusCode resolves them to numbers at
	/// runtime, so no numeric codes are written in this class.
	/// </summary>
	public const string GAMES_STATUS_OK = "STATUS_OK";
	public const string GAMES_STATUS_SNAPSHOT_CONFLICT = "STATUS_SNAPSHOT_CONFLICT";
	public const string GAMES_STATUS_SNAPSHOT_NOT_FOUND = "STATUS_SNAPSHOT_NOT_FOUND";
	public const string GAMES_STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE = "STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE";


	#region Generic Management

	// Instance used when calling methods from script (singleton pattern), do not try to create an instance another way !
	private static GooglePlayServicesWrapper instance;
	/// <summary>
	/// The first access creates a GameObject with this component, so Awake runs DoInitialize.
	/// DontDestroyOnLoad keeps the object, and the Java client it owns, alive across scene loads.
	/// </summary>
	public static GooglePlayServicesWrapper Instance
	{
		get
		{
			if (instance == null)
      		{
         		GameObject go = new GameObject ("GooglePlayServicesWrapperObj", typeof(GooglePlayServicesWrapper));
         		// Modify the attributes of the instantiated GameObject here if you wish, but never call "new GooglePlayServicesWrapper" !!
         		DontDestroyOnLoad(go);
         		instance = go.GetComponent<GooglePlayServicesWrapper>();
      		}
			return instance;
		}
	}
	/// <summary>
	/// The proxies registered on the client builder in DoInitialize; DoFinalize clears these
	/// fields.
	/// </summary>
	private GoogleAPIClient_ConnectionCallbacks googleAPIClient_ConnectionCallbacks;
	private GoogleAPIClient_OnConnectionFailedListener googleAPIClient_OnConnectionFailedListener;

	// Android Java plugin objects
	AndroidJavaClass unityPlayerActivityClass;
	AndroidJavaClass googleGamesClass;
	AndroidJavaClass googleGamesStatusCodesClass;
	AndroidJavaObject googleAPIClient;
	AndroidJavaObject googleGamesSnapshots;

	// Event management
	private enum EventType : int
	{
		Unknown,

		APIClientConnected,
		APIClientConnectionSuspended,
		APIClientConnectionFailed,

		SnapshotOpenForLoad,
		SnapshotOpenForSave,
		SnapshotOpenForDelete,
	}
	/// <summary>
	/// parameters[0] is the object the Java callback received: a connection hint, a suspension
	/// cause, a failure result or a snapshot open result. Save events also carry the bytes at [1]
	/// and the description at [2].
	/// </summary>
	private struct EventDescriptor
	{
		public EventType type;
		public object[] parameters;
	}
	/// <summary>
	/// Static and shared by every proxy. EnqueueEvent and DoManageEventsQueue both lock it, so the
	/// Java-side producers and the Update consumer never touch it at the same time.
	/// </summary>
	private static Queue<EventDescriptor> eventsQueue = new Queue<EventDescriptor>();

	// User-set event response handlers
	public event System.Action onAPIClientConnected;
	public event System.Action<int> onAPIClientConnectionSuspended;
	public event System.Action<int> onAPIClientConnectionFailed;

	public event Action<GameSnapshot> onSnapshotLoadSucceeded;
	public event Action<int> onSnapshotLoadFailed;
	public event Action onSnapshotSaveSucceeded;
	public event Action<int> onSnapshotSaveFailed;
	public event Action onSnapshotDeleteSucceeded;
	public event Action<int> onSnapshotDeleteFailed;

	/// <summary>
	/// The outcome arrives later, when Update drains the queue and raises onAPIClientConnected or
	/// onAPIClientConnectionFailed. Only an exception thrown by the connect call itself raises the
	/// failure event at once, with the generic code.
	/// </summary>
	public void ConnectAPIClient()
	{
		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null)
			return;
		Log.LogDebug ("---> ConnectAPIClient()");
		try
		{
			googleAPIClient.Call("connect");
		}
		catch (Exception e)
		{
			Log.LogException (e);

			if (onAPIClientConnectionFailed != null)
				onAPIClientConnectionFailed(GENERIC_WRAPPER_ERROR);
		}
	}
	public void DisconnectAPIClient()
	{
		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null)
			return;
		Log.LogDebug ("---> DisconnectAPIClient()");

		try 
		{
			// Signs out of Games before disconnecting the client.
			googleGamesClass.CallStatic<AndroidJavaObject>("signOut", googleAPIClient);
			googleAPIClient.Call("disconnect");
		}
		catch (Exception e)
		{
			Log.LogException (e);
			// DON'T send failed event from here ! The method can be called when the app quits
		}	
	}
	/// <summary>
	/// False off Android or before DoInitialize has built the client; otherwise it asks the Java
	/// client.
	/// </summary>
	public bool IsAPIClientConnected()
	{
		return (Application.platform == RuntimePlatform.Android && googleAPIClient != null ? googleAPIClient.Call<bool>("isConnected") : false);
	}
	public bool IsAPIClientConnecting()
  	{
     	return (Application.platform == RuntimePlatform.Android && googleAPIClient != null ? googleAPIClient.Call<bool>("isConnecting") : false);
  	}

	// NOTE: Keep results quite raw, i.e. don't return AndroidJavaObject instances
	public void LoadSnapshot(string fileName, bool createIfNotFound)
	{
		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null)
			return;
		Log.LogDebug ("---> LoadSnapshot(\"{0}\", {1})", fileName, createIfNotFound);
		// open returns a pending result. The callback tagged SnapshotOpenForLoad queues it, and
		// DoLoadSnapshot reports success or failure on a later Update.
		try 
		{
			using (AndroidJavaObject snapshotResult = googleGamesSnapshots.Call<AndroidJavaObject>("open", googleAPIClient, fileName, createIfNotFound))
			{
				ResultCallback callback = new ResultCallback(EventType.SnapshotOpenForLoad);
				snapshotResult.Call("setResultCallback", callback);
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotLoadFailed != null)
				onSnapshotLoadFailed(GENERIC_WRAPPER_ERROR);
		}
	}
	public void SaveSnapshot(string fileName, byte[] bytes, string description)
	{
		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null)
			return;
		Log.LogDebug ("---> SaveSnapshot(\"{0}\", {1}, {2})", fileName, bytes != null ? string.Format("byte[{0:D}]", bytes.Length) : "null", description);
		// A null payload is saved as an empty array.
		if (bytes == null)
			bytes = new byte[0];
		// Checked before anything is opened. For example, 4194304 bytes with the client
		// disconnected exceeds the 3145728 fallback, so onSnapshotSaveFailed gets the too-large
		// code and no snapshot is opened.
		if (bytes.Length > GetSnapshotContentsLimit())
		{
			if (onSnapshotSaveFailed != null)
				onSnapshotSaveFailed(SNAPSHOT_CONTENTS_TOO_LARGE);
			return;
		}
		try 
		{
			// createIfNotFound is true, so saving to a new name creates the snapshot. The bytes
			// and description travel with the callback as parameters [1] and [2].
			using (AndroidJavaObject snapshotResult = googleGamesSnapshots.Call<AndroidJavaObject>("open", googleAPIClient, fileName, true))
			{
				ResultCallback callback = new ResultCallback(EventType.SnapshotOpenForSave, new object[]{bytes, description});
				snapshotResult.Call("setResultCallback", callback);
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotSaveFailed != null)
				onSnapshotSaveFailed(GENERIC_WRAPPER_ERROR);
		}
	}
	public void DeleteSnapshot(string fileName)
	{
		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null)
			return;
		Log.LogDebug ("---> DeleteSnapshot(\"{0}\")", fileName);
		try 
		{
			// createIfNotFound is false, so a missing snapshot comes back as
			// STATUS_SNAPSHOT_NOT_FOUND, which DoDeleteSnapshot reports as success.
			using (AndroidJavaObject snapshotResult = googleGamesSnapshots.Call<AndroidJavaObject>("open", googleAPIClient, fileName, false))
			{
				ResultCallback callback = new ResultCallback(EventType.SnapshotOpenForDelete);
				snapshotResult.Call("setResultCallback", callback);
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotDeleteFailed != null)
				onSnapshotDeleteFailed(GENERIC_WRAPPER_ERROR);
		}
	}

	/// <summary>
	/// Reads the named static int from GamesStatusCodes; returns -1 off Android or before
	/// initialization.
	/// </summary>
	public int GetGamesStatusCode(string codeName)
	{
		return (Application.platform == RuntimePlatform.Android && googleGamesStatusCodesClass != null ? googleGamesStatusCodesClass.GetStatic<int>(codeName) : -1);
	}

	#endregion


	#region Unity messages

	void Awake()
	{
		DoInitialize();
	}
	/// <summary>
	/// Drains the event queue every frame, so all public events are raised from Update on Unity's
	/// main thread.
	/// </summary>
	void Update()
	{
		DoManageEventsQueue();
	}
	void OnDestroy()
	{
		DoFinalize();
	}

	#endregion


	#region Utils, initialization and finalization

	/// <summary>
	/// The Unity activity, used as the Context for the GoogleApiClient builder.
	/// </summary>
	private AndroidJavaObject GetPlayerCurrentActivity()
  	{
     	if (Application.platform != RuntimePlatform.Android)
        	return null;
     	AndroidJavaObject currentActivity = unityPlayerActivityClass.GetStatic<AndroidJavaObject>("currentActivity");
     	return currentActivity;
  	}
	/// <summary>
	/// getMaxDataSize is only asked of a connected client. When the client is not connected, or the
	/// call returns -1, the 3 MB fallback is used.
	/// </summary>
	private int GetSnapshotContentsLimit()
	{
		int fallbackValue = 3*1024*1024 /* 3 MB */;

		if (Application.platform != RuntimePlatform.Android || googleAPIClient == null || !IsAPIClientConnected())
			return fallbackValue;
		int limit = googleGamesSnapshots.Call<int>("getMaxDataSize", googleAPIClient);
		return (limit != -1 ? limit : fallbackValue);
	}
	
	/// <summary>
	/// Sets up the Java class handles first, then the callback proxies, then the client built from
	/// them. The shared Snapshots object is reused by every snapshot call.
	/// </summary>
	void DoInitialize()
	{
		if (Application.platform != RuntimePlatform.Android)
			return;
		Log.LogDebug ("---> DoInitialize()");

		// Java classes initializations
		unityPlayerActivityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		googleGamesClass = new AndroidJavaClass("com.google.android.gms.games.Games");
		googleGamesStatusCodesClass = new AndroidJavaClass("com.google.android.gms.games.GamesStatusCodes");
		googleGamesSnapshots = googleGamesClass.GetStatic<AndroidJavaObject>("Snapshots");

		// Java proxies initializations
		googleAPIClient_ConnectionCallbacks = new GoogleAPIClient_ConnectionCallbacks();
		googleAPIClient_OnConnectionFailedListener = new GoogleAPIClient_OnConnectionFailedListener();
		
		// GoogleApiClient initialization
		using (AndroidJavaObject googleAPIClientBuilder = new AndroidJavaObject("com.google.android.gms.common.api.GoogleApiClient$Builder", GetPlayerCurrentActivity()))
		{
			// The proxies registered here start receiving callbacks only after ConnectAPIClient
			// calls connect.
			googleAPIClientBuilder.Call<AndroidJavaObject>("addConnectionCallbacks", googleAPIClient_ConnectionCallbacks);
			googleAPIClientBuilder.Call<AndroidJavaObject>("addOnConnectionFailedListener", googleAPIClient_OnConnectionFailedListener);
			using (AndroidJavaClass plus = new AndroidJavaClass("com.google.android.gms.plus.Plus"))
			{
				googleAPIClientBuilder.Call<AndroidJavaObject>("addApi", plus.GetStatic<AndroidJavaObject>("API"));
				googleAPIClientBuilder.Call<AndroidJavaObject>("addScope", plus.GetStatic<AndroidJavaObject>("SCOPE_PLUS_LOGIN"));
			}
			using (AndroidJavaClass games = new AndroidJavaClass("com.google.android.gms.games.Games"))
			{
				googleAPIClientBuilder.Call<AndroidJavaObject>("addApi", games.GetStatic<AndroidJavaObject>("API"));
				googleAPIClientBuilder.Call<AndroidJavaObject>("addScope", games.GetStatic<AndroidJavaObject>("SCOPE_GAMES"));
			}
			using (AndroidJavaClass drive = new AndroidJavaClass("com.google.android.gms.drive.Drive"))
			{
				googleAPIClientBuilder.Call<AndroidJavaObject>("addApi", drive.GetStatic<AndroidJavaObject>("API"));
				googleAPIClientBuilder.Call<AndroidJavaObject>("addScope", drive.GetStatic<AndroidJavaObject>("SCOPE_APPFOLDER"));
			}
			// Builds the client without connecting it; ConnectAPIClient is the only place connect
			// is called.
			googleAPIClient = googleAPIClientBuilder.Call<AndroidJavaObject>("build");
			Log.LogDebug ("---> googleAPIClient built: {0}", googleAPIClient);
			// NOTE: don't call googleAPIClient.Connect() here, the user will typically call ConnectAPIClient() manually when needed from a script
		}
	}
	/// <summary>
	/// Disconnects the client before disposing its handle, then releases the class handles. Unlike
	/// DisconnectAPIClient, this does not sign out.
	/// </summary>
	void DoFinalize()
	{
		Log.LogDebug ("---> DoFinalize()");
		if (Application.platform != RuntimePlatform.Android)
			return;

		googleAPIClient_ConnectionCallbacks = null;
		googleAPIClient_OnConnectionFailedListener = null;
		if (googleAPIClient != null)
		{
			googleAPIClient.Call("disconnect");
			googleAPIClient.Dispose();
		}
		if (googleGamesStatusCodesClass != null)
			googleGamesStatusCodesClass.Dispose();
		if (googleGamesClass != null)
			googleGamesClass.Dispose();
		if (googleGamesSnapshots != null)
			googleGamesSnapshots.Dispose();
		if (unityPlayerActivityClass != null)
			unityPlayerActivityClass.Dispose();
	}

	#endregion


	#region Event queue and callbacks handling

	/// <summary>
	/// Base for every proxy. Answers Java's equals, hashCode and toString with C# values; equals
	/// compares this object's C# hash code with the hashCode the Java object returns.
	/// </summary>
	private class AndroidJavaProxyExtended : AndroidJavaProxy
	{
		protected AndroidJavaProxyExtended(String javaInterface) : base(javaInterface) {}
		protected bool equals(AndroidJavaObject o)
        {
            bool equals = false;
            if (o != null)
               equals = (this.GetHashCode() == o.Call<int>("hashCode"));
            return equals;
        }
        protected int hashCode()
        {
            return this.GetHashCode();
        }
        protected String toString()
        {
            return this.ToString();
        }
		/// <summary>
		/// Only enqueues; handlers run later, when Update drains the queue.
		/// </summary>
		protected void EnqueueEvent(EventType type, object[] parameters)
		{
			EventDescriptor eventDescriptor = new EventDescriptor();
			eventDescriptor.type = type;
			eventDescriptor.parameters = parameters;
			lock (eventsQueue)
			{
				eventsQueue.Enqueue(eventDescriptor);
			}
		}
	}
	private class GoogleAPIClient_ConnectionCallbacks : AndroidJavaProxyExtended
	{
		public GoogleAPIClient_ConnectionCallbacks() : base("com.google.android.gms.common.api.GoogleApiClient$ConnectionCallbacks") {}
		/// <summary>
		/// The connection hint is queued as-is; the drain step disposes it after the handler runs.
		/// </summary>
		void onConnected(AndroidJavaObject connectionHint)
		{
			Log.LogDebug ("---> onConnected({0})", connectionHint);
			EnqueueEvent(EventType.APIClientConnected, new object[]{connectionHint});
		}
		void onConnectionSuspended(int cause)
		{
			Log.LogDebug ("---> onConnectionSuspended({0:D})", cause);
			EnqueueEvent(EventType.APIClientConnectionSuspended, new object[]{cause});
		}
	}
	private class GoogleAPIClient_OnConnectionFailedListener : AndroidJavaProxyExtended
	{
		public GoogleAPIClient_OnConnectionFailedListener() : base("com.google.android.gms.common.api.GoogleApiClient$OnConnectionFailedListener") {}
		void onConnectionFailed(AndroidJavaObject result)
		{
			Log.LogDebug ("---> onConnectionFailed({0})", result);
			EnqueueEvent(EventType.APIClientConnectionFailed, new object[]{result});
		}
	}

	/// <summary>
	/// Tags a pending Java result with the operation that started it, and carries that operation's
	/// extra arguments along to the drain step.
	/// </summary>
	private class ResultCallback : AndroidJavaProxyExtended
	{
		private EventType eventType;
		private object[] additionalParameters;
		public ResultCallback(EventType type, object[] parameters = null) : base("com.google.android.gms.common.api.ResultCallback")
		{
			this.eventType = type;
			// A null argument list becomes empty, so onResult can always copy it.
			this.additionalParameters = (parameters != null ? parameters : new object[0]);
		}
		void onResult(AndroidJavaObject result)
		{
			Log.LogDebug ("---> onResult({0})", result);
			// Puts the Java result first, followed by the extra arguments. A save therefore yields
			// [result, bytes, description]; a load or delete yields [result].
			object[] parameters = new object[1 + additionalParameters.Length];
			parameters[0] = result;
			additionalParameters.CopyTo(parameters, 1);
			EnqueueEvent(eventType, parameters);
		}
	}

	/// <summary>
	/// Holds the lock for the whole drain, including the handlers, so an event queued meanwhile
	/// from another thread waits until draining ends.
	/// </summary>
	void DoManageEventsQueue()
	{
		lock (eventsQueue)
		{

			while (eventsQueue.Count > 0)
			{
				EventDescriptor eventDescriptor = eventsQueue.Dequeue();
				switch (eventDescriptor.type)
				{
				case EventType.APIClientConnected:
					AndroidJavaObject connectionHint = eventDescriptor.parameters[0] as AndroidJavaObject;
					if (onAPIClientConnected != null)
						onAPIClientConnected();
					// The hint can be null; it is disposed after the handler runs.
					if (connectionHint != null)
						connectionHint.Dispose();
					break;
				case EventType.APIClientConnectionSuspended:
					if (onAPIClientConnectionSuspended != null)
						onAPIClientConnectionSuspended((int)eventDescriptor.parameters[0]);
					break;
				case EventType.APIClientConnectionFailed:
					// The failure result is read for its error code, and disposed, only when a
					// handler is subscribed.
					if (onAPIClientConnectionFailed != null)
					{	
						AndroidJavaObject errorResult = eventDescriptor.parameters[0] as AndroidJavaObject;
						onAPIClientConnectionFailed(errorResult.Call<int>("getErrorCode"));
						errorResult.Dispose();
					}
					break;

				case EventType.SnapshotOpenForLoad:
					DoLoadSnapshot (eventDescriptor);
					break;
				case EventType.SnapshotOpenForSave:
					DoSaveSnapshot (eventDescriptor);
					break;
				case EventType.SnapshotOpenForDelete:
					DoDeleteSnapshot (eventDescriptor);
					break;

				default:
					Log.LogError ("Unknown callback type: {0}", eventDescriptor.type.ToString());
					break;
				}
			}
		}
	}

	/// <summary>
	/// OK fetches the snapshot only when a load handler is subscribed. A conflict is resolved
	/// automatically, and any other status goes to onSnapshotLoadFailed with the Games code.
	/// Exceptions, including a failed conflict resolution, become the generic error.
	/// </summary>
	void DoLoadSnapshot(EventDescriptor record)
	{
		AndroidJavaObject snapshotResult = record.parameters[0] as AndroidJavaObject;
		AndroidJavaObject snapshot = null;
		try
		{
			int statusCode;
			using (AndroidJavaObject status = snapshotResult.Call<AndroidJavaObject>("getStatus"))
			{
				statusCode = status.Call<int>("getStatusCode");
			}
			if (statusCode == GetGamesStatusCode(GAMES_STATUS_OK))
			{
				Log.LogDebug ("---> onSnapshotOpenSucceeded({0})", snapshotResult);
				if (onSnapshotLoadSucceeded != null)
					snapshot = snapshotResult.Call<AndroidJavaObject>("getSnapshot");
			}
			else if (statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONFLICT))
			{
				Log.LogDebug ("---> onSnapshotOpenConflict()");
				snapshot = DoAutomaticallyResolveConflict(snapshotResult);
			}
			else
			{
				Log.LogDebug ("---> onSnapshotOpenFailed()");
				if (onSnapshotLoadFailed != null)
					onSnapshotLoadFailed(statusCode);
			}
			if (snapshot != null)
			{	
				// GameSnapshot copies the metadata and reads the contents fully, so it must be
				// built before discardAndClose closes the snapshot. The load only reads; nothing
				// is committed.
				GameSnapshot gameSnapshot = new GameSnapshot(snapshot);
				googleGamesSnapshots.Call("discardAndClose", googleAPIClient, snapshot);
				Log.LogDebug ("---> snapshot is: {0}", gameSnapshot.ToString());
				onSnapshotLoadSucceeded(gameSnapshot);
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotLoadFailed != null)
				onSnapshotLoadFailed(GENERIC_WRAPPER_ERROR);
		}
		// Runs after success, failure or a caught exception, so the Java handles are released on
		// every path.
		if (snapshot != null)
			snapshot.Dispose();
		snapshotResult.Dispose();
	}
	/// <summary>
	/// Mirrors DoLoadSnapshot, but CONTENTS_UNAVAILABLE is accepted as well as OK, and the snapshot
	/// is then overwritten. The snapshot is always fetched here, whether or not a handler is
	/// subscribed.
	/// </summary>
	void DoSaveSnapshot(EventDescriptor record)
	{
		AndroidJavaObject snapshotResult = record.parameters[0] as AndroidJavaObject;
		AndroidJavaObject snapshot = null;
		try
		{
			int statusCode;
			using (AndroidJavaObject status = snapshotResult.Call<AndroidJavaObject>("getStatus"))
			{
				statusCode = status.Call<int>("getStatusCode");
			}
			if (statusCode == GetGamesStatusCode(GAMES_STATUS_OK) || statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE))
			{
				Log.LogDebug ("---> onSnapshotOpenSucceeded({0})", snapshotResult);
				snapshot = snapshotResult.Call<AndroidJavaObject>("getSnapshot");
			}
			else if (statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONFLICT))
			{
				Log.LogDebug ("---> onSnapshotOpenConflict()");
				snapshot = DoAutomaticallyResolveConflict(snapshotResult);
			}
			else
			{
				Log.LogDebug ("---> onSnapshotOpenFailed()");
				if (onSnapshotSaveFailed != null)
					onSnapshotSaveFailed(statusCode);
			}
			if (snapshot != null)
			{	
				using (AndroidJavaObject snapshotContents = snapshot.Call<AndroidJavaObject>("getSnapshotContents"))
				{
					// Writes the payload carried at parameters[1]; the returned success flag is
					// only logged.
					bool setContentsSucceeded = snapshotContents.Call<bool>("writeBytes", record.parameters[1]);
					Log.LogDebug ("---> snapshot data payload set: {0}", setContentsSucceeded.ToString());
					using (AndroidJavaObject metadataChangeBuilder = new AndroidJavaObject("com.google.android.gms.games.snapshot.SnapshotMetadataChange$Builder"))
					{
						// Uses the description carried at parameters[2].
						metadataChangeBuilder.Call<AndroidJavaObject>("setDescription", record.parameters[2]);
						using (AndroidJavaObject metadataChange = metadataChangeBuilder.Call<AndroidJavaObject>("build"))
						{
							// The pending commit result is disposed without being awaited, so
							// success is reported once the commit has been requested.
							using (googleGamesSnapshots.Call<AndroidJavaObject>("commitAndClose", googleAPIClient, snapshot, metadataChange))
							{}
							Log.LogDebug ("---> snapshot committed and closed");
							if (onSnapshotSaveSucceeded != null)
								onSnapshotSaveSucceeded();
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotSaveFailed != null)
				onSnapshotSaveFailed(GENERIC_WRAPPER_ERROR);
		}
		if (snapshot != null)
			snapshot.Dispose();
		snapshotResult.Dispose();
	}
	/// <summary>
	/// Turns the open result into deletes. NOT_FOUND counts as success, OK or CONTENTS_UNAVAILABLE
	/// deletes the snapshot, and a conflict deletes both versions. Other statuses are passed on to
	/// onSnapshotDeleteFailed.
	/// </summary>
	void DoDeleteSnapshot(EventDescriptor record)
	{
		AndroidJavaObject snapshotResult = record.parameters[0] as AndroidJavaObject;

		try
		{
			int statusCode;
			using (AndroidJavaObject status = snapshotResult.Call<AndroidJavaObject>("getStatus"))
			{
				statusCode = status.Call<int>("getStatusCode");
			}
			if (statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_NOT_FOUND))
			{
				// Not a failure per se, consider it didn't exist
				if (onSnapshotDeleteSucceeded != null)
					onSnapshotDeleteSucceeded();
			}
			else if (statusCode == GetGamesStatusCode(GAMES_STATUS_OK) || statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE))
			{
				Log.LogDebug ("---> onSnapshotOpenSucceeded({0})", snapshotResult);
                using (AndroidJavaObject snapshot = snapshotResult.Call<AndroidJavaObject>("getSnapshot"))
                {
                    using (AndroidJavaObject snapshotMetadata = snapshot.Call<AndroidJavaObject>("getMetadata"))
                    {
                        // The delete result is released right away without waiting for it.
                        using (googleGamesSnapshots.Call<AndroidJavaObject>("delete", googleAPIClient, snapshotMetadata))
                        {}
                        Log.LogDebug ("---> snapshot deleted");
                    }
                }
				if (onSnapshotDeleteSucceeded != null)
					onSnapshotDeleteSucceeded();
			}
			else if (statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONFLICT))
			{
				Log.LogDebug ("---> onSnapshotOpenConflict()");
                using (AndroidJavaObject snapshot = snapshotResult.Call<AndroidJavaObject>("getSnapshot"))
                {
                    using (AndroidJavaObject snapshotMetadata = snapshot.Call<AndroidJavaObject>("getMetadata"))
                    {
                        using (googleGamesSnapshots.Call<AndroidJavaObject>("delete", googleAPIClient, snapshotMetadata))
                        {}
                        Log.LogDebug ("---> snapshot deleted");
                    }
                }
				using (AndroidJavaObject conflictingSnapshot = snapshotResult.Call<AndroidJavaObject>("getConflictingSnapshot"))
				{
					using (AndroidJavaObject conflictingSnapshotMetadata = conflictingSnapshot.Call<AndroidJavaObject>("getMetadata"))
					{
						using (googleGamesSnapshots.Call<AndroidJavaObject>("delete", googleAPIClient, conflictingSnapshotMetadata))
						{}
						Log.LogDebug ("---> conflicting snapshot deleted");
					}
				}
				if (onSnapshotDeleteSucceeded != null)
					onSnapshotDeleteSucceeded();
			}
			else
			{
				Log.LogDebug ("---> onSnapshotOpenFailed()");
				if (onSnapshotDeleteFailed != null)
					onSnapshotDeleteFailed(statusCode);
			}
		}
		catch (Exception e)
		{
			Log.LogException (e);		
			if (onSnapshotDeleteFailed != null)
				onSnapshotDeleteFailed(GENERIC_WRAPPER_ERROR);
		}
		snapshotResult.Dispose();
	}
	/// <summary>
	/// Recursive. On a conflict it picks the version with the newer last-modified timestamp and
	/// resolves with it, then calls itself on the new result. It returns the snapshot once the
	/// status is OK or CONTENTS_UNAVAILABLE, and throws on any other status or on too many retries.
	/// </summary>
	AndroidJavaObject DoAutomaticallyResolveConflict(AndroidJavaObject snapshotResult, int retryCount = 0)
	{
		Log.LogDebug ("---> DoAutomaticallyResolveConflict({0:D})", retryCount+1);
		int statusCode;
		using (AndroidJavaObject status = snapshotResult.Call<AndroidJavaObject>("getStatus"))
		{
			statusCode = status.Call<int>("getStatusCode");
		}
		Log.LogDebug ("---> Result status is: {0:D}", statusCode);
		if (statusCode == GetGamesStatusCode(GAMES_STATUS_OK) || statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE))
		{
			return snapshotResult.Call<AndroidJavaObject>("getSnapshot");
		}
		else if (statusCode == GetGamesStatusCode(GAMES_STATUS_SNAPSHOT_CONFLICT))
		{
			if (retryCount > MAX_SNAPSHOT_RESOLVE_RETRY)
				throw new System.Exception(string.Format("Could not resolve snapshot conflicts after {0:D} attempt(s): still in conflict state", retryCount+1));
			AndroidJavaObject localSnapshot = snapshotResult.Call<AndroidJavaObject>("getSnapshot");
			AndroidJavaObject remoteSnapshot = snapshotResult.Call<AndroidJavaObject>("getConflictingSnapshot");
			AndroidJavaObject resolveSnapshot = localSnapshot;
			using (AndroidJavaObject localMetadata = localSnapshot.Call<AndroidJavaObject>("getMetadata"))
			{
				using (AndroidJavaObject remoteMetadata = remoteSnapshot.Call<AndroidJavaObject>("getMetadata"))
				{
					// Local wins ties. The remote version is chosen only when its timestamp is
					// strictly greater, for example 1000 against 2000.
					if (localMetadata.Call<long>("getLastModifiedTimestamp") < remoteMetadata.Call<long>("getLastModifiedTimestamp"))
						resolveSnapshot = remoteSnapshot;
				}
			}
			string conflictId = snapshotResult.Call<string>("getConflictId");
			using (AndroidJavaObject newResult = googleGamesSnapshots.Call<AndroidJavaObject>("resolveConflict", googleAPIClient, conflictId, resolveSnapshot))
			{
				// await blocks the calling thread until the resolution result arrives. Here that
				// is Update, since the callers run from the queue drain.
				using (AndroidJavaObject finalResult = newResult.Call<AndroidJavaObject>("await"))
				{
					// Pre-increment passes the increased count, so each recursion level sees one
					// more attempt.
					return DoAutomaticallyResolveConflict(finalResult, ++retryCount);
				}
			}
		}
		else
		{
			// The caller's catch turns this into the generic error event.
			throw new System.Exception(string.Format("Could not resolve snapshot conflicts after {0:D} attempt(s): invalide result status: {1:D}", retryCount+1, statusCode));
		}
	}

	#endregion


	#region Data structures

	/* DataBufferSnapshotMetadata equivalent */
	public class GameSnapshot
	{
		public String Description { get { return description; } }
		public long LastModifiedTimestamp { get { return lastModifiedTimestamp; } }
		public String UniqueName { get { return uniqueName; } }
		public bool IsDataValid { get { return isDataValid; } }
		
		public byte[] Contents { get { return contents; } }
		
		private string description;
		private long lastModifiedTimestamp;
		private string uniqueName;
		private bool isDataValid;
		private byte[] contents;

		/// <summary>
		/// Copies the description, timestamp, unique name, validity flag and full contents out of
		/// the Java snapshot. The resulting object holds no Java references and stays usable after
		/// the snapshot is closed.
		/// </summary>
		public GameSnapshot(AndroidJavaObject snapshotObj)
		{
			using (AndroidJavaObject metadata = snapshotObj.Call<AndroidJavaObject>("getMetadata"))
			{
				this.description = metadata.Call<string>("getDescription");
				this.lastModifiedTimestamp = metadata.Call<long>("getLastModifiedTimestamp");
				this.uniqueName = metadata.Call<string>("getUniqueName");
				this.isDataValid = metadata.Call<bool>("isDataValid");
				using (AndroidJavaObject snapshotContent = snapshotObj.Call<AndroidJavaObject>("getSnapshotContents"))
				{
					this.contents = snapshotContent.Call<byte[]>("readFully");
				}
			}
		}
		
		public override string ToString ()
		{
			// Shows only the contents length, not the bytes.
			return string.Format ("[GameSnapshot: Description={0}, LastModifiedTimestamp={1}, UniqueName={2}, IsDataValid={3}, Contents={4}]",
				Description,
				LastModifiedTimestamp,
				UniqueName,
				IsDataValid,
				Contents != null ? string.Format("byte[{0:D}]", Contents.Length) : "null");
		}
	}
	
	#endregion
}
