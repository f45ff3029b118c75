/*
 * Acts as a persistent singleton that decides which screen orientations the app may use, choosing
 * a mask by the screen's physical size. It either hands rotation to Unity's autorotation or polls
 * Input.deviceOrientation every frame and sets Screen.orientation itself. Changes it makes are
 * applied and announced through OrientationChangedEventHandler by a coroutine one or two frames
 * later. LockRotation and UnlockRotation keep a counter that suspends polling. On pause it writes
 * a lock file, stops playtime recording and saves global settings; a lock file still present at
 * startup sets PurgedStatus.
 */
using System.IO;
using System.Collections;
using System;
using UnityEngine;

public class DeviceOrientationManager : MonoBehaviour
{
	#region Sub-classes
	[System.Serializable]	
	public class OrientationMask
	{
		#region Public Fields
		public bool portrait;
		public bool portraitUpsideDown;
		public bool landscapeLeft;
		public bool landscapeRight;
		#endregion
		
		#region Constructors
		public OrientationMask()
		{
			portrait = true;
			portraitUpsideDown = false;
			landscapeLeft = false;
			landscapeRight = false;
		}
		
		/// <summary>
		/// Used by SupportedOrientation, so editing the returned mask leaves the manager's mask
		/// unchanged.
		/// </summary>
		public OrientationMask(OrientationMask other)
		{
			portrait = other.portrait;
			portraitUpsideDown = other.portraitUpsideDown;
			landscapeLeft = other.landscapeLeft;
			landscapeRight = other.landscapeRight;
		}
		
		public OrientationMask(bool p, bool pud, bool ll, bool lr)
		{
			portrait = p;
			portraitUpsideDown = pud;
			landscapeLeft = ll;
			landscapeRight = lr;
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Checks in a fixed order: portrait, landscape left, landscape right, upside down. A mask
		/// with only landscapeRight and portraitUpsideDown returns LandscapeRight. An all-false
		/// mask throws.
		/// </summary>
		public ScreenOrientation AnyOrientation ()
		{
			if (portrait) return ScreenOrientation.Portrait;
			if (landscapeLeft ) return ScreenOrientation.LandscapeLeft;
			if (landscapeRight ) return ScreenOrientation.LandscapeRight;
			if (portraitUpsideDown) return ScreenOrientation.PortraitUpsideDown;
			
			throw new Exception("No supported orientation found!");
		}
		
		/// <summary>
		/// Values other than the four listed, such as AutoRotation, return false.
		/// </summary>
		public bool HasOrientation(ScreenOrientation orientation)
		{
			switch(orientation)
			{
			case ScreenOrientation.Portrait:
				return portrait;
			case ScreenOrientation.PortraitUpsideDown:
				return portraitUpsideDown;
			case ScreenOrientation.LandscapeLeft:
				return landscapeLeft;
			case ScreenOrientation.LandscapeRight:
				return landscapeRight;
				
			default:
				return false;
			}
		}
		
		/// <summary>
		/// Cleared flags leave empty slots, e.g. "[Portrait|||Right]".
		/// </summary>
		public override string ToString()
		{
			return string.Format ("[{0}|{1}|{2}|{3}]", 
			           						portrait ? "Portrait" : string.Empty, 
			                       portraitUpsideDown ? "UpsideDown" : string.Empty,
			                       landscapeLeft ? "Left" : string.Empty,
			                       landscapeRight ? "Right" : string.Empty);
		}
		#endregion
		
		#region Operators
		/// <summary>
		/// Element-wise AND: the result allows only orientations that both masks allow.
		/// </summary>
		public static OrientationMask operator &(OrientationMask a, OrientationMask b )
		{
			return new OrientationMask(
				a.portrait && b.portrait,
				a.portraitUpsideDown && b.portraitUpsideDown,
				a.landscapeLeft && b.landscapeLeft,
				a.landscapeRight && b.landscapeRight
				);
		}
		#endregion
		
	}
	
	public delegate void OrientationChanged(ScreenOrientation source, ScreenOrientation target, bool animated);
	
	#endregion
	
	#region Singleton
	private static DeviceOrientationManager instance;
	/// <summary>
	/// Set by the first instance's Awake; null before that.
	/// </summary>
	public static DeviceOrientationManager Instance
	{
		get { return instance; }
	}
	#endregion
	
	#region Public Events
	public event OrientationChanged OrientationChangedEventHandler;
	#endregion
	
	#region Public Properties
	public OrientationMask SupportedOrientation 	{ get { return new OrientationMask(supportedOrientations); } }
	public bool AllowAutoRotation 								{ get {return allowAutoRotation;} }
	public float AspectRatio 											{ get { return aspectRatio; } }
	public ScreenOrientation orientation					{ get { return currentScreenOrientation; } }
	public bool isLandscape
	{
		get { return currentScreenOrientation.IsLandscape(); }
	}
	/// <summary>
	/// True only while autorotating with a mask that allows at least one landscape side and neither
	/// portrait side.
	/// </summary>
	public bool isAutorotationLandscape
	{
		get 
		{ 
			if (currentScreenOrientation == ScreenOrientation.AutoRotation 
			    && !supportedOrientations.HasOrientation(ScreenOrientation.Portrait)
			    && !supportedOrientations.HasOrientation(ScreenOrientation.PortraitUpsideDown)
			    && (supportedOrientations.HasOrientation(ScreenOrientation.LandscapeRight)
			    || supportedOrientations.HasOrientation(ScreenOrientation.LandscapeLeft)))
			{
				return true;
			}
			return false;
		}
	}
	public bool isPortrait
	{
		get { return currentScreenOrientation.IsPortrait(); }
	}
	/// <summary>
	/// Updated every frame in Update whenever the device faces an orientation the current mask
	/// supports.
	/// </summary>
	public ScreenOrientation LastSupportedScreenOrientation
	{
		get { return lastSupportedScreenOrientation; }
	}
	#endregion
	
	#region Private Fields
	private DeviceOrientation previousDeviceOrientation;
	private ScreenOrientation lastSupportedScreenOrientation;

	private string pauseLockFileName;
	/// <summary>
	/// The previous pause flag, so resume handling only runs after a pause this object has seen.
	/// </summary>
	private bool currentPauseStatus;
	private bool wasRecordingPlaytime;
	
	[SerializeField] public bool allowAutoRotation;
	/// <summary>
	/// The inspector masks for large and small screens; SelectOrientationMaskForDevice picks one of
	/// them.
	/// </summary>
	[SerializeField] public OrientationMask supportedOrientationsLargeScreen;
	[SerializeField] public OrientationMask supportedOrientationsSmallScreen;
	
	private OrientationMask supportedOrientations;
	private float aspectRatio;
	private ScreenOrientation currentScreenOrientation;
	
	/// <summary>
	/// Nesting count of LockRotation calls; polling is suspended while it is above zero.
	/// </summary>
	private int lockRotation;
	#endregion
	
	#region MonoBehaviour Implementation
	private void Awake()
	{
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			LWApplication app = LWApplication.GetInstance();
			// The long side is divided by the short side, so the ratio is at least 1: 1920x1080
			// and 1080x1920 both give about 1.78.
			if (app.ScreenWidth > app.ScreenHeight)
			{
				aspectRatio = (float)app.ScreenWidth / (float)app.ScreenHeight;	
			}
			else
			{
				aspectRatio = (float)app.ScreenHeight / (float)app.ScreenWidth;
			}
			
			SetSupportedOrientations(SelectOrientationMaskForDevice(), allowAutoRotation);
			
			PurgeStatus_Init();
			gameObject.AddComponent<AndroidBackManager>(); 
		}
		else if (instance != this)
		{
			// A later instance applies its own inspector mask and autorotation flag to the
			// surviving instance, then destroys itself.
			instance.SetSupportedOrientations(SelectOrientationMaskForDevice(), allowAutoRotation);
			Destroy(gameObject);
		}
	}

	private OrientationMask SelectOrientationMaskForDevice ()
	{
		// A screen counts as large when its shorter side is at least 3 inches or the DPI is
		// reported as 0 or less. Example: 1080 px at 400 dpi is 2.7 in, so small; 1536 px at 264
		// dpi is about 5.8 in, so large.
		float smallerSideInPixels = Mathf.Min(Screen.width, Screen.height);
		if (Screen.dpi <= 0 || smallerSideInPixels / Screen.dpi >= 3)
		{
			return supportedOrientationsLargeScreen;
		}
		return supportedOrientationsSmallScreen;
	}

	public void SetSupportedOrientations(OrientationMask mask)
	{
		SetSupportedOrientations(mask, allowAutoRotation);
	}
	
	public void SetSupportedOrientations(OrientationMask mask, bool allowAutoRotation)
	{
		supportedOrientations = mask;
		
		this.allowAutoRotation = allowAutoRotation;
		// Resetting to Unknown makes the next CheckDeviceOrientation treat the current device
		// orientation as a change.
		previousDeviceOrientation = DeviceOrientation.Unknown;
		if (allowAutoRotation)
		{
			// In autorotation mode no event is raised; Unity rotates within the autorotateTo
			// flags.
			currentScreenOrientation = ScreenOrientation.AutoRotation;
			
			Screen.autorotateToPortrait = mask.portrait;
			Screen.autorotateToPortraitUpsideDown = mask.portraitUpsideDown;
			Screen.autorotateToLandscapeLeft = mask.landscapeLeft;
			Screen.autorotateToLandscapeRight = mask.landscapeRight;
			
			// tell Unity to check for device rotation
			Screen.orientation = currentScreenOrientation;
		}
		else 
		{
			ScreenOrientation oldOrientation = currentScreenOrientation;
			
			// setup new orientation, if supported
			ScreenOrientation screenOrientation;
			// Choice order: the device's current orientation if supported, else the last supported
			// one seen, else the current one if still supported, else AnyOrientation, which throws
			// for an empty mask.
			if (Input.deviceOrientation.ToScreenOrientation(out screenOrientation) && supportedOrientations.HasOrientation(screenOrientation))
			{
				currentScreenOrientation = screenOrientation;
			}
			else if (supportedOrientations.HasOrientation(lastSupportedScreenOrientation))
			{
				currentScreenOrientation = lastSupportedScreenOrientation;
			}
			else if (!supportedOrientations.HasOrientation(currentScreenOrientation))
			{
				currentScreenOrientation = supportedOrientations.AnyOrientation();
			}
			
			if (oldOrientation != currentScreenOrientation)
			{
				// Changes made here are announced as not animated.
				StartCoroutine(NotifyOnNextFrame(oldOrientation, currentScreenOrientation, false));
			}
		}
		
		// Any outstanding locks are discarded here, so a later matching UnlockRotation only logs
		// the unbalanced warning.
		if (lockRotation != 0)
		{
			Log.LogWarning("Initializing DeviceOrientationManager, lockRotation is {0}, resetting it to 0", lockRotation);
			lockRotation = 0;
		}
	}
	#endregion

	public void LockRotation()
	{
		++lockRotation;
	}
	
	public void UnlockRotation()
	{
		if (lockRotation <= 0)
		{
			Log.LogWarning("DeviceOrientationManager: unbalanced calls to LockRotation()/UnlockRotation()");
		}
		else if (--lockRotation == 0 && currentScreenOrientation != ScreenOrientation.AutoRotation)
		{
			CheckDeviceOrientation(true);
		}
	}
	
	private void CheckDeviceOrientation(bool animated)
	{
		DeviceOrientation newDeviceOrientation = Input.deviceOrientation;
		// Only a change in device orientation is evaluated. previousDeviceOrientation is stored
		// even when the new orientation is rejected, so the same rejected orientation is not
		// reconsidered every frame.
		if (previousDeviceOrientation != newDeviceOrientation)
		{
			previousDeviceOrientation = newDeviceOrientation;
			ScreenOrientation screenOrientation;
			if (newDeviceOrientation.ToScreenOrientation(out screenOrientation) 
			    && currentScreenOrientation != screenOrientation 
			    && supportedOrientations.HasOrientation(screenOrientation))
			{
				ScreenOrientation oldOrientation = currentScreenOrientation;
				currentScreenOrientation = screenOrientation;
				StartCoroutine(NotifyOnNextFrame(oldOrientation, screenOrientation, animated));
			}
		}
	}
	
	private IEnumerator NotifyOnNextFrame(ScreenOrientation fromOrientation, ScreenOrientation toOrientation, bool animated)
	{
		yield return new WaitForEndOfFrame();
		// Reads the field rather than toOrientation, so a newer change made in between wins.
		Screen.orientation = currentScreenOrientation;
		
		if (fromOrientation.IsPortrait() != toOrientation.IsPortrait())
		{
			// We have to wait a bit longer when switching between portrait and landscape, since
			// Unity does not change screen width/height dimensions in the orientation change frame.
			yield return new WaitForEndOfFrame();
		}
		
		if (OrientationChangedEventHandler != null)
		{
			OrientationChangedEventHandler(fromOrientation, toOrientation, animated);
		}
	}
	
	private void Update()
	{
		// Reset screen orientation from time to time if lockRotation is off,
		// because I could not find any other way to detect screen orientation 
		// changes in ICS and up, since there is no autorotateToScreenOrientation
		// function anymore.
		if (!allowAutoRotation && lockRotation == 0)
		{
			CheckDeviceOrientation(true);
		}
		
		ScreenOrientation screenOrientation;
		// This runs even while locked or autorotating, so LastSupportedScreenOrientation stays
		// current for the next SetSupportedOrientations.
		if (Input.deviceOrientation.ToScreenOrientation(out screenOrientation)
		    && supportedOrientations.HasOrientation(screenOrientation))
		{
			lastSupportedScreenOrientation = screenOrientation;
		}
	}
	
	private void OnApplicationPause(bool pauseStatus)
	{
		// http://docs.unity3d.com/Documentation/ScriptReference/MonoBehaviour.OnApplicationPause.html:
		// 		When you receive one of these messages you have about five seconds to save any remaining game data.
		//		If your application is running in the background (unless it is in the background because the user 
		//		pressed the home button) then OnApplicationPause will still be called.
		if (pauseStatus)
		{
			// The lock file is written first, before the playtime and settings work.
			PurgeStatus_OnPause();
		
			wasRecordingPlaytime = TimeManager.Instance.IsRecordingPlaytime();
			// Effettuo questo controllo per evitare la chiamata ad una funzione troppo dispendiosa se non necessario
			// (ma comunque eseguibile)
			if (wasRecordingPlaytime)
			{
				TimeManager.Instance.RecordPlayTime(false);
			}
			
			// Il salvataggio viene effettuato comunque sempre, http://docs.unity3d.com/Documentation/ScriptReference/MonoBehaviour.OnApplicationPause.html:
			//
			//  	When a game is quit on WP8, it actually goes into a dormant state rather than exiting.
			// 			This behaviour exists because WP8 does not allow applications to exit. OnApplicationPause() 
			// 			will be sent when the game is not responding. The game can be stopped by the user on WP8, 
			// 			which will result in it no longer being active.
			LWApplication.GetInstance().SerializeGlobalSettings();
		}
		else if (currentPauseStatus) 
		{
			if (!allowAutoRotation && lockRotation == 0)
			{
				// Orientation changes that happened while paused are applied without animation.
				CheckDeviceOrientation(false);
			}
			
			PurgeStatus_OnResume();
			
			// Recording resumes only if it was running when the pause began.
			if (wasRecordingPlaytime)
			{
				TimeManager.Instance.RecordPlayTime(true);
				wasRecordingPlaytime = false;
			}
		}
		
		currentPauseStatus = pauseStatus;
	}

	private void OnApplicationQuit()
	{
	}
	#region Purge Status
	/// <summary>
	/// Set at startup from the lock file and kept until ResetPurgedStatus clears it.
	/// </summary>
	private bool currentPurgedStatus;
	public bool PurgedStatus 
	{
		get { return currentPurgedStatus; }
	}
	
	public void ResetPurgedStatus ()
	{
		currentPurgedStatus = false;
	}
	
	private void PurgeStatus_Init ()
	{
		pauseLockFileName = Path.Combine(Application.persistentDataPath, "pause.lock");
		// A lock file left from the previous run means the app was paused and never resumed; it is
		// deleted so the condition is reported only once.
		if (File.Exists(pauseLockFileName))
		{
			Log.LogInfo("Application was closed while in background");
			Log.LogInfo("Removing pause lock file \"{0}\"", pauseLockFileName);
			
			File.Delete(pauseLockFileName);
			
			currentPurgedStatus = true;
		}
		else
		{
			currentPurgedStatus = false;
		}
	}
	
	private void PurgeStatus_OnPause ()
	{
		Log.LogInfo("Application paused, creating lock file \"{0}\"", pauseLockFileName);
		// Only the file's existence matters; the stream is closed at once so the file stays empty
		// and unlocked.
		File.Create(pauseLockFileName).Close();
	}
	
	private void PurgeStatus_OnResume ()
	{
		Log.LogInfo("Application resumed from pause");
		// Removing the file on resume keeps a normal next start from reporting a purge.
		if (File.Exists(pauseLockFileName))
		{
			Log.LogInfo("Found pause lock file \"{0}\", removing it", pauseLockFileName);
			File.Delete(pauseLockFileName);
		}
	}
	#endregion Purge Status
}
