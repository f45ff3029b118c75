/*
 * Game-over scroll page offering restart, checkpoint and exit, each guarded by its own confirm
 * button. Picking an option shows only that option's confirm button, tracked in currentConfirm.
 * Confirming clears the scroll and returns focus to the book. It then hands the dynamic page
 * manager a page key and performs a forward center flip. Exit first stops the music, reverts the
 * game to its checkpoint and saves everything.
 */
using UnityEngine;

public class BookGameOverPage : ScrollPage 
{
	public OptionButton buttonRestart;
	public OptionButton buttonCheckpoint;
	public OptionButton buttonExit;

	public OptionButton confirmRestart;
	public OptionButton confirmCheckpoint;
	public OptionButton confirmExit;
	
	/// <summary>
	/// The one confirm button now shown, or null if none is; DisableConfirm and EnableConfirm act
	/// only on this button.
	/// </summary>
	private OptionButton currentConfirm = null;
	
	public override ScrollPageType GetPageType()
	{
		return ScrollPageType.GameOverRight;
	}
	
	/// <summary>
	/// Each time the page opens, every confirm button is deselected and hidden and currentConfirm
	/// is cleared, so no confirmation from an earlier visit survives.
	/// </summary>
	public override void InitializePage(object inputData, System.Action<object> outputDelegate)
	{
		NGUITools.Broadcast("Refresh");
		
		currentConfirm = null;
		confirmRestart.ForceSelected(false);
		confirmCheckpoint.ForceSelected(false);
		confirmExit.ForceSelected(false);
		
		confirmRestart.gameObject.SetActive(false);
		confirmCheckpoint.gameObject.SetActive(false);
		confirmExit.gameObject.SetActive(false);
		
		buttonRestart.OnClickDelegate = RestartButton_Clicked;
		buttonCheckpoint.OnClickDelegate = CheckpointButton_Clicked;
		buttonExit.OnClickDelegate = ExitButton_Clicked;
		
		confirmRestart.OnClickDelegate = ConfirmRestartButton_Clicked;
		confirmCheckpoint.OnClickDelegate = ConfirmCheckpointButton_Clicked;
		confirmExit.OnClickDelegate = ConfirmExitButton_Clicked;

		// force the first item to be selected
		buttonCheckpoint.ForceSelected(true);
	}
	
	/// <summary>
	/// Only the three option buttons are deselected here; confirm buttons are handled by
	/// DisableConfirm.
	/// </summary>
	private void DeselectAllOptions()
	{
		buttonRestart.ForceSelected(false);
		buttonCheckpoint.ForceSelected(false);
		buttonExit.ForceSelected(false);
	}
	
	public void RestartButton_Clicked(GameObject caller)
	{
		// DisableConfirm must run before currentConfirm is replaced, or the old confirm button
		// stays visible. For example, clicking Exit and then Restart hides confirmExit before
		// confirmRestart is shown.
		DisableConfirm();
		currentConfirm =  confirmRestart;
		EnableConfirm();
	}
	
	public void CheckpointButton_Clicked(GameObject caller)
	{
		DisableConfirm();
		currentConfirm =  confirmCheckpoint;
		EnableConfirm();
	}
	
	public void ExitButton_Clicked(GameObject caller)
	{
		DisableConfirm();
		currentConfirm =  confirmExit;
		EnableConfirm();
	}
	
	private void DisableConfirm()
	{
		if(currentConfirm != null)
		{
			currentConfirm.ForceSelected(false);
			currentConfirm.gameObject.SetActive(false);
		}
	}
	
	private void EnableConfirm()
	{
		if(currentConfirm != null)
		{
			currentConfirm.gameObject.SetActive(true);
		}
	}

	public void ConfirmRestartButton_Clicked(GameObject caller)
	{
		DisableConfirm();
		DeselectAllOptions();
		Scroll.Instance.ClearPreviousPage();
		Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll);
		
		BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s)
		{
			s.OnFocusChange(BookstandFsm.FocusType.Book);
		});
		
		// The page key is handed to the page manager before FullFlip is called.
		Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToChapterStart");
		Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER);
	}
	
	public void ConfirmCheckpointButton_Clicked(GameObject caller)
	{
		DisableConfirm();
		DeselectAllOptions();
		Scroll.Instance.ClearPreviousPage();
		Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll);
		
		BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s)
		{
			s.OnFocusChange(BookstandFsm.FocusType.Book);
		});
		
		Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToLastCheckpoint");
		Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER);
	}
	
	public void ConfirmExitButton_Clicked(GameObject caller)
	{
		DisableConfirm();
		DeselectAllOptions();
		AudioManager.instance.StopMusic();
		Scroll.Instance.ClearPreviousPage();
		Scroll.Instance.ShowContent(ScrollPageType.EmptyScroll);
		
		// Reverting runs before SerializeAll, so the state that is saved is the checkpoint state
		// and not the game-over state.
		LWApplication.GetInstance().CurrentGame.RevertToCheckpoint();
		LWApplication.GetInstance().SerializeAll();
		
		BookstandFsm.Instance.OnEvent(delegate(BookstandFsm.BookstandState s)
		{
			s.OnFocusChange(BookstandFsm.FocusType.Book);
		});
		
		Book.Instance.DynamicPageManager.ForceNextPageEmpty("BackToMenuTransitionPage");
		Book.Instance.FullFlip(Flip.FlipType.FORWARD_CENTER);
	}
}
