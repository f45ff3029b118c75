using System;
using UnityEngine;

/// <summary>
/// The bookmark hanging from the book: its button opens and closes the book GUI panels.
/// It is disabled while the pages flip or play their intro, and carries the Facebook share button.
/// </summary>
public class BookmarkController : MonoBehaviour
{
    private static BookmarkController instance;
    public static BookmarkController Instance
    {
        get { return instance; }
    }

    public FacebookButton facebookButton;

    private GameObject button;
    private bool shown;

    void Awake()
    {
        if (instance != null)
        {
            throw new Exception(string.Format("An object of type {0} already exists: {1}", GetType().ToString(), instance.name));
        }
        instance = this;

        button = transform.FindChild("BookmarkRotation/ButtonRoot").gameObject;
        button.GetComponent<BookGuiButton>().OnButtonClicked = OnBookmarkClicked;

        // hidden until the book enables it
        button.collider.enabled = false;
        ContentAnimationPlayer preHide = new ContentAnimationPlayer(gameObject, "Hide");
        preHide.SkipAnimation();
        shown = false;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public void Enable()
    {
        button.collider.enabled = true;
        if (!shown)
        {
            shown = true;
            new ContentAnimationPlayer(gameObject, "Show");
        }
    }

    public void Disable()
    {
        button.collider.enabled = false;
        if (shown)
        {
            shown = false;
            new ContentAnimationPlayer(gameObject, "Hide");
        }
    }

    public void ShowFacebookButton(Action onClicked)
    {
        facebookButton.Show(onClicked);
    }

    public void HideFacebookButton()
    {
        facebookButton.Hide();
    }

    private void OnBookmarkClicked(GameObject sender)
    {
        BookGuiManager.Instance.Trigger();
    }
}
