// Stand-in for Google Play services' Java library as Unity's Android bridge reaches it (GoogleApiClient and its
// callbacks, Games.Snapshots open, read, write, commit and delete, GamesStatusCodes, the Plus and Drive APIs), and for the
// device's Google Play games account. Only the classes and methods that GooglePlayServicesWrapper names are played.
// The account is a local player: signing in signs in the user of this computer, remembered in a file; each snapshot is
// kept as files under Application.persistentDataPath/GooglePlayCloud/Snapshots. Results reach the callbacks at once.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace GooglePlayServices
{
    /// <summary>The Google Play games account of the device: the local player once signed in.</summary>
    internal static class GooglePlayAccount
    {
        public static string CloudFolder
        {
            get
            {
                string folder = Path.Combine(Application.persistentDataPath, "GooglePlayCloud");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        static string PlayerFile
        {
            get { return Path.Combine(CloudFolder, "player.txt"); }
        }

        /// <summary>The signed-in player's id, or null.</summary>
        public static string Player
        {
            get { return File.Exists(PlayerFile) ? File.ReadAllText(PlayerFile) : null; }
        }

        public static string SignIn()
        {
            File.WriteAllText(PlayerFile, Environment.UserName);
            return Player;
        }

        public static void SignOut()
        {
            File.Delete(PlayerFile);
        }
    }

    [JavaClass("com.google.android.gms.common.api.Api")]
    internal sealed class Api
    {
    }

    [JavaClass("com.google.android.gms.common.api.Scope")]
    internal sealed class Scope
    {
    }

    [JavaClass("com.google.android.gms.plus.Plus")]
    internal static class Plus
    {
        public static readonly Api API = new Api();
        public static readonly Scope SCOPE_PLUS_LOGIN = new Scope();
    }

    [JavaClass("com.google.android.gms.drive.Drive")]
    internal static class Drive
    {
        public static readonly Api API = new Api();
        public static readonly Scope SCOPE_APPFOLDER = new Scope();
    }

    /// <summary>
    /// Only the error code is kept; the real ConnectionResult also carries a resolution
    /// (hasResolution, startResolutionForResult) that starts the sign-in flow, which this one
    /// cannot offer.
    /// </summary>
    [JavaClass("com.google.android.gms.common.ConnectionResult")]
    internal sealed class ConnectionResult
    {
        public const int SIGN_IN_REQUIRED = 4;

        readonly int errorCode;

        public ConnectionResult(int errorCode)
        {
            this.errorCode = errorCode;
        }

        public int getErrorCode()
        {
            return errorCode;
        }
    }

    [JavaClass("com.google.android.gms.common.api.GoogleApiClient$Builder")]
    internal sealed class GoogleApiClientBuilder
    {
        readonly GoogleApiClient client = new GoogleApiClient();

        /// <summary>
        /// The context is ignored here; the real Builder keeps it for the client it builds.
        /// </summary>
        public GoogleApiClientBuilder(object context)
        {
        }

        public GoogleApiClientBuilder addConnectionCallbacks(AndroidJavaProxy callbacks)
        {
            client.connectionCallbacks.Add(callbacks);
            return this;
        }

        public GoogleApiClientBuilder addOnConnectionFailedListener(AndroidJavaProxy listener)
        {
            client.connectionFailedListeners.Add(listener);
            return this;
        }

        public GoogleApiClientBuilder addApi(Api api)
        {
            client.apis.Add(api);
            return this;
        }

        /// <summary>
        /// The scope is dropped here, unlike the real Builder, which adds it to the permissions
        /// asked for when the client connects.
        /// </summary>
        public GoogleApiClientBuilder addScope(Scope scope)
        {
            return this;
        }

        public GoogleApiClient build()
        {
            return client;
        }
    }

    /// <summary>A client of the APIs added to it; with the Games API it connects only for a signed-in player.</summary>
    [JavaClass("com.google.android.gms.common.api.GoogleApiClient")]
    internal sealed class GoogleApiClient
    {
        internal readonly List<AndroidJavaProxy> connectionCallbacks = new List<AndroidJavaProxy>();
        internal readonly List<AndroidJavaProxy> connectionFailedListeners = new List<AndroidJavaProxy>();
        internal readonly List<Api> apis = new List<Api>();
        bool connected;

        /// <summary>Connects at once: onConnected follows, or onConnectionFailed when the Games API needs a player who is not signed in.</summary>
        public void connect()
        {
            // Unlike the real client, whose connect() returns at once and reports onConnected or
            // onConnectionFailed later on the main thread, every listener here is called before
            // connect() returns, so a listener runs inside its caller's connect() call.
            if (connected)
                return;
            if (apis.Contains(Games.API) && GooglePlayAccount.Player == null)
            {
                foreach (AndroidJavaProxy listener in connectionFailedListeners)
                    listener.Invoke("onConnectionFailed", new object[] { new ConnectionResult(ConnectionResult.SIGN_IN_REQUIRED) });
                return;
            }
            connected = true;
            foreach (AndroidJavaProxy callbacks in connectionCallbacks)
                callbacks.Invoke("onConnected", new object[] { null });
        }

        public void disconnect()
        {
            connected = false;
        }

        public bool isConnected()
        {
            return connected;
        }

        /// <summary>A connection completes within connect(), so the client is never left connecting.</summary>
        public bool isConnecting()
        {
            return false;
        }

        internal void CheckConnected()
        {
            if (!connected)
                throw new Exception("java.lang.IllegalStateException: GoogleApiClient is not connected yet.");
        }
    }

    [JavaClass("com.google.android.gms.games.Games")]
    internal static class Games
    {
        public static readonly Api API = new Api();
        public static readonly Scope SCOPE_GAMES = new Scope();
        public static readonly Snapshots Snapshots = new Snapshots();

        public static PendingResult signOut(GoogleApiClient client)
        {
            client.CheckConnected();
            GooglePlayAccount.SignOut();
            return new PendingResult(new Status(GamesStatusCodes.STATUS_OK));
        }
    }

    [JavaClass("com.google.android.gms.games.GamesStatusCodes")]
    internal static class GamesStatusCodes
    {
        public const int STATUS_OK = 0;
        public const int STATUS_SNAPSHOT_NOT_FOUND = 4000;
        public const int STATUS_SNAPSHOT_CONTENTS_UNAVAILABLE = 4002;
        public const int STATUS_SNAPSHOT_CONFLICT = 4004;
    }

    [JavaClass("com.google.android.gms.common.api.Status")]
    internal class Status
    {
        readonly int statusCode;

        public Status(int statusCode)
        {
            this.statusCode = statusCode;
        }

        public Status getStatus()
        {
            return this;
        }

        public int getStatusCode()
        {
            return statusCode;
        }
    }

    /// <summary>The result of a call, handed to the callback set on it.</summary>
    [JavaClass("com.google.android.gms.common.api.PendingResult")]
    internal sealed class PendingResult
    {
        readonly object result;

        public PendingResult(object result)
        {
            this.result = result;
        }

        public void setResultCallback(AndroidJavaProxy callback)
        {
            // The callback runs at once, inside this call, with the result fixed when the
            // PendingResult was made; the real PendingResult delivers it later, on the main
            // thread.
            callback.Invoke("onResult", new object[] { result });
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.Snapshots$OpenSnapshotResult")]
    internal sealed class OpenSnapshotResult : Status
    {
        readonly Snapshot snapshot;

        public OpenSnapshotResult(int statusCode, Snapshot snapshot) : base(statusCode)
        {
            this.snapshot = snapshot;
        }

        public Snapshot getSnapshot()
        {
            return snapshot;
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.SnapshotMetadata")]
    internal sealed class SnapshotMetadata
    {
        readonly string uniqueName;
        readonly string description;
        readonly long lastModifiedTimestamp;

        public SnapshotMetadata(string uniqueName, string description, long lastModifiedTimestamp)
        {
            this.uniqueName = uniqueName;
            this.description = description;
            this.lastModifiedTimestamp = lastModifiedTimestamp;
        }

        public string getUniqueName()
        {
            return uniqueName;
        }

        public string getDescription()
        {
            return description;
        }

        /// <summary>Milliseconds since 1970 (UTC) of the last commit.</summary>
        public long getLastModifiedTimestamp()
        {
            return lastModifiedTimestamp;
        }

        /// <summary>Whether the snapshot's data are still stored.</summary>
        public bool isDataValid()
        {
            return File.Exists(Snapshots.ContentsFile(uniqueName));
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.SnapshotContents")]
    internal sealed class SnapshotContents
    {
        internal byte[] bytes;

        public SnapshotContents(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] readFully()
        {
            return (byte[])bytes.Clone();
        }

        public bool writeBytes(byte[] content)
        {
            bytes = (byte[])content.Clone();
            return true;
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.Snapshot")]
    internal sealed class Snapshot
    {
        internal readonly SnapshotMetadata metadata;
        internal readonly SnapshotContents contents;

        public Snapshot(SnapshotMetadata metadata, SnapshotContents contents)
        {
            this.metadata = metadata;
            this.contents = contents;
        }

        public SnapshotMetadata getMetadata()
        {
            return metadata;
        }

        public SnapshotContents getSnapshotContents()
        {
            return contents;
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.SnapshotMetadataChange")]
    internal sealed class SnapshotMetadataChange
    {
        internal readonly string description;

        public SnapshotMetadataChange(string description)
        {
            this.description = description;
        }
    }

    [JavaClass("com.google.android.gms.games.snapshot.SnapshotMetadataChange$Builder")]
    internal sealed class SnapshotMetadataChangeBuilder
    {
        string description;

        public SnapshotMetadataChangeBuilder setDescription(string description)
        {
            this.description = description;
            return this;
        }

        public SnapshotMetadataChange build()
        {
            return new SnapshotMetadataChange(description);
        }
    }

    /// <summary>The saved games of the signed-in player: each one a contents file and a description file.</summary>
    [JavaClass("com.google.android.gms.games.snapshot.Snapshots")]
    internal sealed class Snapshots
    {
        const int MaxDataSize = 3 * 1024 * 1024;

        internal static string ContentsFile(string uniqueName)
        {
            string folder = Path.Combine(GooglePlayAccount.CloudFolder, "Snapshots");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, uniqueName);
        }

        static string DescriptionFile(string uniqueName)
        {
            return ContentsFile(uniqueName) + ".description";
        }

        /// <summary>Opens a snapshot with its stored contents; a missing one is new and empty if asked for, else not found.</summary>
        public PendingResult open(GoogleApiClient client, string fileName, bool createIfNotFound)
        {
            client.CheckConnected();
            string path = ContentsFile(fileName);
            // Only STATUS_OK and STATUS_SNAPSHOT_NOT_FOUND come back from this open; the real one
            // can also report STATUS_SNAPSHOT_CONFLICT with a conflicting snapshot to resolve.
            if (!File.Exists(path))
            {
                if (!createIfNotFound)
                    return new PendingResult(new OpenSnapshotResult(GamesStatusCodes.STATUS_SNAPSHOT_NOT_FOUND, null));
                SnapshotMetadata created = new SnapshotMetadata(fileName, string.Empty, 0);
                return new PendingResult(new OpenSnapshotResult(GamesStatusCodes.STATUS_OK, new Snapshot(created, new SnapshotContents(new byte[0]))));
            }
            long modified = new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
            string description = File.Exists(DescriptionFile(fileName)) ? File.ReadAllText(DescriptionFile(fileName)) : string.Empty;
            SnapshotMetadata metadata = new SnapshotMetadata(fileName, description, modified);
            return new PendingResult(new OpenSnapshotResult(GamesStatusCodes.STATUS_OK, new Snapshot(metadata, new SnapshotContents(File.ReadAllBytes(path)))));
        }

        /// <summary>Stores the snapshot's contents and, when the change sets one, its description.</summary>
        public PendingResult commitAndClose(GoogleApiClient client, Snapshot snapshot, SnapshotMetadataChange change)
        {
            client.CheckConnected();
            string name = snapshot.metadata.getUniqueName();
            File.WriteAllBytes(ContentsFile(name), snapshot.contents.bytes);
            if (change.description != null)
                File.WriteAllText(DescriptionFile(name), change.description);
            return new PendingResult(new Status(GamesStatusCodes.STATUS_OK));
        }

        /// <summary>Closes a snapshot that was read: its stored contents stay as they are.</summary>
        public void discardAndClose(GoogleApiClient client, Snapshot snapshot)
        {
            client.CheckConnected();
        }

        public PendingResult delete(GoogleApiClient client, SnapshotMetadata metadata)
        {
            client.CheckConnected();
            File.Delete(ContentsFile(metadata.getUniqueName()));
            File.Delete(DescriptionFile(metadata.getUniqueName()));
            // The result is a plain Status; the real delete hands the callback a
            // DeleteSnapshotResult that also holds the deleted snapshot's id.
            return new PendingResult(new Status(GamesStatusCodes.STATUS_OK));
        }

        public int getMaxDataSize(GoogleApiClient client)
        {
            client.CheckConnected();
            // Always the fixed 3 * 1024 * 1024 bytes here; the real call returns the limit the
            // Games service reports.
            return MaxDataSize;
        }
    }
}
