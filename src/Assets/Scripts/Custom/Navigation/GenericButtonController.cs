using UnityEngine;

/// <summary>
/// Base of the buttons placed on the book pages (branch, combat, loot, minigame, map, story end...).
/// The pressable object holds the clickable button; the unpressable object is shown once the button has been used.
/// </summary>
public class GenericButtonController : MonoBehaviour
{
    public GameObject pressableObject;
    public GameObject unpressableObject;

    /// <summary>
    /// The object currently representing the button on the page.
    /// </summary>
    public virtual GameObject GetActiveObject()
    {
        if (pressableObject.activeSelf)
        {
            return pressableObject;
        }

        return unpressableObject;
    }

    /// <summary>
    /// The content animation that shows or hides the button with the page content.
    /// </summary>
    public ContentAnimation GetContentAnimation()
    {
        return GetComponentInChildren<ContentAnimation>();
    }

    /// <summary>
    /// Shows the button in its final state, without playing its intro animation.
    /// </summary>
    public void AppearImmediately()
    {
        ContentAnimationPlayer player = new ContentAnimationPlayer(gameObject, "Intro");
        player.SkipAnimation();
    }

    protected void Awake()
    {
        // Start listening to the click of the pressable button.
        GameObject button = pressableObject.GetComponentsInChildren<BookGuiButton>(true)[0].gameObject;
        UIEventListener.Get(button).onClick = OnClicked;
    }

    /// <summary>
    /// Called when the pressable button is clicked.
    /// </summary>
    /// <param name="sender">Sender.</param>
    protected virtual void OnClicked(GameObject sender)
    {
    }
}
