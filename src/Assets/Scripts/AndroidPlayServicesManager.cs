using UnityEngine;

/// <summary>
/// Android Google+ Play Services manager
/// </summary>
public class AndroidPlayServicesManager : MonoBehaviour {

	/// <summary>
	/// Awake
	/// </summary>
	void Awake() {
		DontDestroyOnLoad(gameObject); // Dont destroy in scene transitions
		_instance = this;
		AndroidPlayServicesManager.launchCount = PlayerPrefs.GetInt("LaunchCount") + 1; // Increase app launch counter.
		PlayerPrefs.SetInt("LaunchCount", AndroidPlayServicesManager.launchCount);

		// Add generic "Login failed" event
		GPGManager.authenticationFailedEvent+=OnLoginFailed;

	}

	/// <summary>
	/// Callback executed when the initial Login process is successful. It synchronizes the achievements with the user account cloud storage.
	/// </summary>
	/// <param name="s">Message from the success callback. Not used at the moment</param>
	public void OnLoginSuccessful_Synchronize(string s) {
		GPGManager.authenticationSucceededEvent -= OnLoginSuccessful_Synchronize; // Remove callback from the callback list
		Achievements.LoginAndSynchronize(false);
	}

	/// <summary>
	/// Tells whether the app is being launched for the first time
	/// </summary>
	/// <returns><c>true</c>, if this is the first time app launched, <c>false</c> otherwise.</returns>
	public static bool IsFirstTimeLaunched() {
		return (AndroidPlayServicesManager.launchCount == 1);
	}

	/// <summary>
	/// Callback executed when the Login process is successful. It tries to Open the native Achievements UI
	/// </summary>
	/// <param name="s">Message from the callback</param>
	public void OnLoginSuccessful_OpenAchievementsUI(string s) {
		GPGManager.authenticationSucceededEvent -= OnLoginSuccessful_OpenAchievementsUI;
		Achievements.OpenAchievementsUI();
	}

	/// <summary>
	/// Callback executed when the Login process has failed. 
	/// </summary>
	/// <param name="s">Error message of the callback</param>
	public void OnLoginFailed(string s) {
		Log.LogWarning("Google Play login failed with message '{0}'", s);
		GPGManager.authenticationSucceededEvent-=OnLoginSuccessful_Synchronize;
		GPGManager.authenticationSucceededEvent-=OnLoginSuccessful_OpenAchievementsUI;
	}


	/// <summary>
	/// Instance of this class to use as singleton (this is the way to access the object from external clases)
	/// </summary>
	private static AndroidPlayServicesManager _instance = null;

	/// <summary>
	/// How many times the app was launched.
	/// </summary>
	private static int launchCount;

	/// <summary>
	/// Singleton instance accessor
	/// </summary>
	public static AndroidPlayServicesManager instance {
		get {
			return _instance;
		}
	}

}
