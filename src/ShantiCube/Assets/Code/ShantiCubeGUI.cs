using System;
using UnityEngine;

/// <summary>
/// The 2D interface of the Shanti cube minigame: the reset and give-up buttons and the popups.
/// It ends the minigame, storing its result, when the cube opens or the player gives up.
/// </summary>
public class ShantiCubeGUI : MonoBehaviour
{
	/// <summary>
	/// The camera of the 2D interface (holds the UICamera).
	/// </summary>
	public Camera camera2D;

	/// <summary>
	/// Parent of the popups of the minigame.
	/// </summary>
	public Transform popupRoot;

	/// <summary>
	/// The button that restarts the puzzle.
	/// </summary>
	public ResetCubeButton resetButton;

	/// <summary>
	/// The popup asking to confirm giving up.
	/// </summary>
	public GameObject giveUpPopupPrefab;

	private LockpickingGiveupPopup giveUpPopup;

	private static ShantiCubeGUI instance = null;

	public static ShantiCubeGUI Instance
	{
		get { return instance; }
	}

	private void Awake()
	{
		if (instance != null)
		{
			throw new Exception(string.Format(
				"An object of type {0} already exists: {1}",
				GetType().ToString(), instance.name));
		}

		instance = this;
	}

	private void Start()
	{
		resetButton.SetOn(false);
		LoadingScreen.Instance().HideLoading();
	}

	private void OnDestroy()
	{
		instance = null;
	}

	private void OnGiveUpPressed()
	{
		AudioManager.instance.PlaySound("sfx_paper_select");
		if (giveUpPopup == null)
		{
			GameObject popupInstance = Instantiate(giveUpPopupPrefab) as GameObject;
			Radical.SetParent(popupInstance, popupRoot.gameObject);
			giveUpPopup = popupInstance.GetComponent<LockpickingGiveupPopup>();
		}
		giveUpPopup.Show(() => EndGame(false), null);
	}

	/// <summary>
	/// Stores the result of the minigame and goes back to the book behind the loading screen.
	/// </summary>
	public void EndGame(bool won)
	{
		LWApplication.GetInstance().CurrentGame.CurrentMinigameSession.isWon = won;
		FindObjectOfType<Scene3DInputManager>().SetEnabled(false);
		LoadingScreen.Instance().ShowLoadingNoWait(TransitionToBook);
	}

	private void TransitionToBook()
	{
		LWApplication app = LWApplication.GetInstance();
		if (app.FromCheatsPage)
		{
			app.ClearCurrentGame();
		}
		Application.LoadLevelAsync(app.Settings.GetString("Book/MinigameToBookScene", string.Empty));
	}
}
