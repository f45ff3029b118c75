/*
 * Button for a story minigame that starts the minigame or, once played, shows a won or failed
 * marker in place of its pressable object.
 */
using UnityEngine;

public class MinigameButtonController : GenericButtonController
{
    public StorySchema.MinigameType minigameType;
    public GameObject playedWonObject;
    public GameObject playedFailedObject;
    [HideInInspector]
    public StorySchema.OutcomeMinigame minigameOutcome;

    bool isPlayed;
    bool isWon;

    public bool IsPlayed
    {
        get { return isPlayed; }
    }

    public bool IsWon
    {
        get { return isWon; }
    }

    public void ShowUnplayed()
    {
        isPlayed = false;
    }

    /// <summary>
    /// Swaps the pressable object for the marker matching won and records both flags.
    /// </summary>
    public void ShowPlayed(bool won)
	{
		isPlayed = true;
		isWon = won;
		
		pressableObject.SetActive(false);
		if (isWon)
		{
			playedWonObject.SetActive(true);
		}
		else
		{
			playedFailedObject.SetActive(true);
		}

	    GetComponent<UIPanel>().enabled = false;
	    GetComponent<UIPanel>().enabled = true;
	}

    /// <summary>
    /// Returns the pressable object while active, otherwise the marker picked by isWon.
    /// </summary>
    public override GameObject GetActiveObject() {
        if (pressableObject.activeSelf)
        {
            return pressableObject;
        }

        if (isWon)
        {
            return playedWonObject;
        }

        return playedFailedObject;
    }

    /// <summary>
    /// The minigame is configured before the picklock check, so a lockpicking attempt with no
    /// picklocks leaves the session marked lost, shows an info popup and, once it closes, returns
    /// to the book as a failure instead of starting the minigame.
    /// </summary>
    protected override void OnClicked(GameObject sender)
    {
        LWApplication app = LWApplication.GetInstance();
        app.ConfigureMinigameFromButton(minigameOutcome);

        if (minigameType == StorySchema.MinigameType.Lockpicking &&
            app.CurrentPlayerState.Equipment.GetItemCount(ItemTag.Picklock) < 1)
        {
            string title = GUILocalization.Instance.Localize("NO_PICKLOCKS_POPUP_TITLE", "Lockpicking failed");
            string body = GUILocalization.Instance.Localize("NO_PICKLOCKS_POPUP_MSG", "You don't have any picklocks to use");
            BookstandFsm.Instance.ShowSimplePopup(PopupType.InfoPopup, title, body, null, null, OnPopupClosed);
            app.CurrentGame.CurrentMinigameSession.isWon = false;
            return;
        }

        BookstandFsm.Instance.StartMinigame();
    }

    private void OnPopupClosed()
    {
        Book.Instance.OnReturnFromMinigame(false);
    }
}
