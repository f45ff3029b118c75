/*
 * In Awake, the child BookGuiButton's click callback is routed to OnClicked. A click sets
 * IsPlayed, moves bookstand focus to the scroll modal and shows the game-over page on the scroll.
 */
using UnityEngine;

public class BookGameOverButtonController : GenericButtonController 
{	
	private bool isPlayed=false;
	
	public bool IsPlayed{ get{ return isPlayed; } }
	
	void Awake()
	{
		BookGuiButton buttonLogic = transform.GetComponentInChildren<BookGuiButton>();
		buttonLogic.OnButtonClicked = this.OnClicked;
	}
	
	protected override void OnClicked(GameObject caller)
	{
		isPlayed = true;
		BookstandFsm.Instance.OnEvent(
			delegate(BookstandFsm.BookstandState s)
			{
				s.OnFocusChange(BookstandFsm.FocusType.ScrollModal);
			});
		
		Scroll.Instance.ShowContent(ScrollPageType.GameOverRight);
	}
}
