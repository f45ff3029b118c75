/*
 * A pause popup. Show records where the pause came from and an onEnd callback, refreshes the
 * options, and pushes an Android Back handler that acts as Resume. Hide pops that handler, applies
 * the options and fades the popup out. The shown flag pairs each push with exactly one pop. The
 * resume, hints and exit buttons branch on startedFrom. Combat hands resuming and hints to the
 * arena, while the lockpicking pause hides itself, restores Time.timeScale and builds its own
 * hints popup.
 */
using System;
using UnityEngine;

/// <summary>
/// Pause menu of the combat and of the lockpicking minigame: resume, options, hints,
/// and exit to the main menu.
/// </summary>
public class PausePopup : MonoBehaviour
{
    public enum StartedFrom
    {
        Combat,
        Lockpicking
    }

    /// <summary>
    /// Options shown in the popup (music, sfx, damage); none in some popups.
    /// </summary>
    public CombatOptionsMenu optionsMenu;

    /// <summary>
    /// Hints popup opened from a minigame pause.
    /// </summary>
    public GameObject hintsPopupPrefab;

    /// <summary>
    /// The length in seconds of the unscaled hide fade.
    /// </summary>
    public float animationDuration = 0.3f;

    private StartedFrom startedFrom;
    private Action onEndDelegate;
    private AndroidBackManager.Token backHandler;
    /// <summary>
    /// Guards against double Show or Hide: a second Show pushes no extra Back handler, and a Hide
    /// while hidden pops nothing.
    /// </summary>
    private bool shown;

    private void Awake()
    {
        shown = false;
        onEndDelegate = null;
    }

    public void Show(StartedFrom from, Action onEnd)
    {
        startedFrom = from;
        // A second Show replaces the earlier callback without calling it.
        onEndDelegate = onEnd;

        if (optionsMenu != null)
        {
            optionsMenu.InitializeOptions();
        }

        if (!shown)
        {
            shown = true;
            backHandler = AndroidBackManager.PushHandler(ResumeButton_Clicked, 50);
        }

        // Showing is instant, and it takes the elements back from any hide fade still running.
        GUIAnimation.Show(gameObject);
    }

    public void Hide()
    {
        if (!shown)
        {
            return;
        }
        shown = false;
        backHandler.Pop();

        if (optionsMenu != null)
        {
            optionsMenu.ApplyOptions();
        }

        // The object is deactivated when the fade ends, unless a Show supersedes it.
        GUIAnimation.AnimateHide(gameObject, animationDuration);
    }

    public void ResumeButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        // The callback is cleared before the pause is left, so it runs at most once per Show.
        Action onEnd = onEndDelegate;
        onEndDelegate = null;

        switch (startedFrom)
        {
            case StartedFrom.Combat:
                // Leaving the pause state hides this popup.
                LWArenaManager.Instance.OnUnpause();
                break;
            case StartedFrom.Lockpicking:
                // The lockpicking pause has no arena to unpause, so it hides itself and restores
                // normal time here.
                Hide();
                Time.timeScale = 1.0f;
                break;
        }

        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void HintsButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        switch (startedFrom)
        {
            case StartedFrom.Combat:
                LWArenaManager.guiManager.ShowHintsPopup();
                break;
            case StartedFrom.Lockpicking:
            {
                // The hints popup is placed beside this popup under the same parent, one unit
                // along local -z, with identity rotation and unit scale.
                GameObject popupInstance = Instantiate(hintsPopupPrefab) as GameObject;
                Radical.SetParent(popupInstance, transform.parent.gameObject);
                popupInstance.transform.localPosition = Vector3.back;
                popupInstance.transform.localRotation = Quaternion.identity;
                popupInstance.transform.localScale = Vector3.one;

                HintsPopupController controller = popupInstance.GetComponent<HintsPopupController>();
                controller.SetHintsSection(HintsPopupController.HintsSection.Lockpicking);
                controller.SetAllHints();
                // The delegate returns true for every button press and ignores every other
                // notification.
                controller.Show(new HintsPopupDelegate(), null);
                break;
            }
        }
    }

    public void ExitButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        // Hiding first pops the Back handler and applies the options before the scene changes.
        Hide();

        LWApplication app = LWApplication.GetInstance();
        app.ClearCurrentGame();

        // Un-pause the game
        Time.timeScale = 1.0f;
        TimeManager.Instance.Reset();

        // The setting read under this key names the scene to load, and it falls back to an empty
        // string when absent.
        string scene = startedFrom == StartedFrom.Combat ? "Book/CombatToBookScene" : "Book/MinigameToBookScene";
        Application.LoadLevelAsync(app.Settings.GetString(scene, string.Empty));
    }

    private class HintsPopupDelegate : IPopupControllerDelegate
    {
        public void PopupControllerWillAppear(PopupController controller) {}
        public void PopupControllerDidAppear(PopupController controller) {}
        public bool PopupControllerButtonPressed(PopupController controller, PopupController.StandardButton button) { return true; }
        public void PopupControllerWillDisappear(PopupController controller) {}
        public void PopupControllerDismissed(PopupController controller, PopupController.StandardButton button, object extraInfo) {}
    }
}
