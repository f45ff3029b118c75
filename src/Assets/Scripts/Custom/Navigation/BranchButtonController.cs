using UnityEngine;

/// <summary>
/// Branch button placed on a book page: undecided until a choice is made in the choice scroll,
/// then shows the chosen action's icon and whether it succeeded.
/// </summary>
public class BranchButtonController : GenericButtonController
{
    [HideInInspector]
    public StorySchema.OutcomeBranch branchToShow;

    public UISprite actionIcon;
    public UISprite successIcon;
    public UISprite failureIcon;

    private bool isDecided;
    private bool successStatus;

    public bool IsDecided
    {
        get { return isDecided; }
    }

    public bool SuccessStatus
    {
        get { return successStatus; }
    }

    public void ShowUndecided()
    {
        isDecided = false;
        successStatus = false;

        pressableObject.SetActive(true);
        unpressableObject.SetActive(false);
    }

    public void ShowDecided(StorySchema.Icon action, bool success, bool animate)
    {
        isDecided = true;
        successStatus = success;

        actionIcon.spriteName = action.ToString();
        successIcon.gameObject.SetActive(success);
        failureIcon.gameObject.SetActive(!success);

        pressableObject.SetActive(false);
        unpressableObject.SetActive(true);

        ContentAnimationPlayer player = new ContentAnimationPlayer(unpressableObject, "Intro");
        if (!animate) {
            player.SkipAnimation();
        }
    }

    protected override void OnClicked(GameObject sender)
    {
        // Change focus to scroll.
        BookstandFsm.Instance.OnEvent(s => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));

        // Remember the branch being decided.
        LWApplication.GetInstance().CurrentGame.SetCurrentBranch(branchToShow);

        // Show the choices.
        Scroll.Instance.ShowContent(ScrollPageType.ScrollBranch, branchToShow, Book.Instance.OnChoicePageExit);
    }
}
