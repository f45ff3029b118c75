/*
 * Runs the combat game-over screen. It first shows a death message, then a menu of restart, reload
 * checkpoint and exit, plus an ask-for-help option everywhere except on Easy; each choice needs a
 * second press on a confirm button. Awake adapts the layout, hides everything and deactivates the
 * object; ShowDeathMessage turns it back on, and EnableMenu stores the decision callback and
 * enables the colliders once the options have animated in. ShowConfirmButton swaps the visible
 * confirm button and help message, counting running animations in animationsPending and masking
 * input until that count is back to zero. Each confirm handler hands one of three scene-loading
 * actions to the stored callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LWRegistry = global::Registry;

public class CombatGameOverMenu : MonoBehaviour
{
    public GameObject deathMessage;
    public GameObject optionsRoot;
    public GameObject kaiHelpRoot;
    public GameObject confirmRoot;
    public OptionButton restart;
    public OptionButton checkpoint;
    public OptionButton exit;
    public OptionButton kaiHelp;
    public UniTextBox kaiHelpMsgNormal;
    public UniTextBox kaiHelpMsgEasy;
    public MenuButton confirmRestart;
    public MenuButton confirmCheckpoint;
    public MenuButton confirmExit;
    public GameObject highlightRoot;
    public GameObject inputMask;

    /// <summary>
    /// UTC ticks at which the highlight finished showing; Update plays the pulse from this moment,
    /// and 0 or -1 holds the pulse at its start.
    /// </summary>
    private long animateHighlightTicks = -1;
    /// <summary>
    /// Confirm button that is open now; null when none is.
    /// </summary>
    private MenuButton currentConfirm = null;
    private bool kaiHelpMsgShown = false;
    /// <summary>
    /// Number of show/hide animations whose completion callbacks have not run yet; button presses
    /// are ignored while it is above zero.
    /// </summary>
    private int animationsPending = 0;
    private OnDecisionMadeDelegate OnDecisionMade = null;

    /// <summary>
    /// Difficulty the player drops to if they confirm a restart after the help button; it is only
    /// assigned from Hard or Normal.
    /// </summary>
    GameState.DifficultyLevel nextDifficultyLevel;
    public delegate void OnDecisionMadeDelegate(Action actionToCall);

    private void FixConfirmButton(Transform t, float scaleValue, float yOffset)
    {
        // Scales the button uniformly in x and y and moves it up by yOffset in its parent's local
        // units.
        t.localScale = new Vector3( scaleValue, scaleValue, 1.0f );
        Vector3 pos = t.localPosition;
        pos.y += yOffset;
        t.localPosition = pos;
    }

    private void Awake()
    {
        currentConfirm = null;
        OnDecisionMade = null;

        if (LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel == GameState.DifficultyLevel.Easy)
        {
            // On Easy there is no lower level to offer, so the help button is removed and the
            // other three move down 70 units to close the gap.
            GameObject.Destroy(kaiHelp.gameObject);

            Vector3 boffset = new Vector3(0, -70, 0);
            restart.transform.localPosition = restart.transform.localPosition + boffset;
            checkpoint.transform.localPosition = checkpoint.transform.localPosition + boffset;
            exit.transform.localPosition = exit.transform.localPosition + boffset;
        }

        // On aspect ratios below 1.29 the options shrink to 0.8, and the confirm buttons shrink
        // the same way and move up 97 units.
        if (DeviceOrientationManager.Instance.AspectRatio < 1.29f)
        {
            optionsRoot.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
            FixConfirmButton(confirmRestart.transform, 0.8f, 97 );
            FixConfirmButton(confirmExit.transform, 0.8f, 97);
            FixConfirmButton(confirmCheckpoint.transform, 0.8f, 97);
            
            kaiHelpRoot.transform.localScale = new Vector3(0.86f, 0.86f, 1.0f);
        }
        
        GUIAnimationTextBlot.AddComponentsToChildren(gameObject);
        GUIAnimationSpriteFade.AddComponentsToChildren(gameObject);

        // Everything starts hidden and inactive; ShowDeathMessage has to run before any of it can
        // be seen.
        GUIAnimation.Hide(gameObject);

        gameObject.SetActive(false);      
        kaiHelpMsgShown = false;
    }

    public void ShowDeathMessage()
    {
        // Activation has to come first, because Awake left the object inactive.
        gameObject.SetActive(true);
        GUIAnimation.AnimateShow(deathMessage, 0.5f);
    }

    public void EnableMenu(OnDecisionMadeDelegate onDecisionMade)
    {
        OnDecisionMade = onDecisionMade;
        // The colliders are enabled only in the completion callback, so presses during the show
        // animation do nothing; restart starts preselected with its confirm button open.
        GUIAnimation.AnimateShow(optionsRoot, 0.5f, delegate() {
            restart.ForceSelected(true);
            ShowConfirmButton(confirmRestart, false);

            restart.collider.enabled = true;
            checkpoint.collider.enabled = true;
            exit.collider.enabled = true;
            if(kaiHelp != null)
            {
                kaiHelp.collider.enabled = true;
            }

            confirmRestart.collider.enabled = true;
            confirmCheckpoint.collider.enabled = true;
            confirmExit.collider.enabled = true;
        });
    }

    public void KaiHelpMeButton_Clicked()
    {
        Log.LogInfo("KaiHelpMe button pressed!");

        // Presses that arrive while animations are still running are dropped.
        if (animationsPending == 0)
        {
            GameState.DifficultyLevel dl = LWApplication.GetInstance().CurrentGame.CurrentDifficultyLevel;

            // On Easy neither branch matches and nextDifficultyLevel is left unchanged.
            if (dl == GameState.DifficultyLevel.Hard)
                nextDifficultyLevel = GameState.DifficultyLevel.Normal;
            else if(dl == GameState.DifficultyLevel.Normal)
                nextDifficultyLevel = GameState.DifficultyLevel.Easy;

            // Opens the restart confirm together with the help message, so confirming the restart
            // also applies the lower difficulty.
            ShowConfirmButton(confirmRestart, true);
        }
    }

    public void RestartButton_Clicked()
    {
        Log.LogInfo("Restart combat button pressed!");
        if (animationsPending == 0)
        {
            // Passing false hides any help message, so a restart from here keeps the current
            // difficulty.
            ShowConfirmButton(confirmRestart, false);
        }
    }

    public void CheckpointButton_Clicked()
    {
        Log.LogInfo("Reload last checkpoint button pressed!");
        if (animationsPending == 0)
        {
            ShowConfirmButton(confirmCheckpoint, false);
        }
    }

    public void ExitButton_Clicked()
    {
        Log.LogInfo("Exit button pressed!");
        if (animationsPending == 0)
        {
            ShowConfirmButton(confirmExit, false);
        }
    }

    private void ShowConfirmButton(MenuButton button, bool showHelpMeKaiMsg)
    {
        // Input is masked before any animation starts; the coroutine at the end lifts the mask
        // again.
        SetMenuInputEnabled(false);

        // Mostramos u ocultamos los diálogos de confirmación
        if (currentConfirm != button)
        {
            // Hides the previous confirm button and the highlight; hiding the highlight sets the
            // ticks to 0, which freezes the pulse.
            if (currentConfirm != null)
            {
                animationsPending++;
                GUIAnimation.AnimateHide(highlightRoot, 0.1f, delegate()
                {
                    animateHighlightTicks = 0;
                });

                GUIAnimation.AnimateHide((currentConfirm).gameObject, 0.5f,
                    // Este delegado se ejecutará al terminar el HIDE
                    delegate()
                    {
                        animationsPending--;
                    }
                );
               
            }

            // Assigned straight away, before any hide callbacks run, so later calls compare
            // against the new button.
            currentConfirm = button;

            if (currentConfirm != null)
            {
                animationsPending++;

                UniTextBox buttonSource = (currentConfirm).GetComponent<UniTextBox>();
                // The highlight repeats the chosen button's text, using the first UniTextBox under
                // highlightRoot, inactive ones included.
                UniTextBox highlightTarget = highlightRoot.GetComponentsInChildren<UniTextBox>(true)[0];

                highlightTarget.text = buttonSource.text;
                highlightTarget.FormatText();

                // The highlight shows only after the confirm button has finished appearing, and
                // the counter drops only at the end of that chain, so one increment covers both
                // animations.
                GUIAnimation.AnimateShow(currentConfirm.gameObject, 0.5f, delegate() {
                    GUIAnimation.AnimateShow(highlightRoot, 0.1f, delegate()
                    {
                        animateHighlightTicks = DateTime.UtcNow.Ticks;
                        animationsPending--;
                    });                    
                });
            }
        }

        // Mostramos u ocultamos el mensaje de Kai
        if (showHelpMeKaiMsg != kaiHelpMsgShown)
        {
            // When the wanted message state already matches what is on screen, nothing is
            // animated.
            if (showHelpMeKaiMsg)
            {
                animationsPending++;
                GUIAnimation.AnimateShow(GetKaiHelpMeMessage(), 0.5f, delegate()
                {
                    animationsPending--;
                });
            }
            else
            {
                animationsPending++;
                GUIAnimation.AnimateHide(GetKaiHelpMeMessage(), 0.5f, delegate()
                {
                    animationsPending--;
                });
            }

            // The flag changes at once, not when the animation ends, and it decides whether a
            // restart confirm changes the difficulty.
            kaiHelpMsgShown = showHelpMeKaiMsg;
        }

        // No deberíamos poder pulsar nada en el menú hasta que no terminemos las animaciones
        StartCoroutine(WaitForPendingAnimations(delegate()
        {
            // The coroutine runs up to its first yield at once, so when no animation was started
            // the mask is lifted before ShowConfirmButton returns.
            SetMenuInputEnabled(true);
        }));
    }

    protected GameObject GetKaiHelpMeMessage()
    {
        // Any level other than Normal or Easy returns null.
        switch(nextDifficultyLevel)
        {
            case GameState.DifficultyLevel.Normal:
                return kaiHelpMsgNormal.gameObject;
            case GameState.DifficultyLevel.Easy:
                return kaiHelpMsgEasy.gameObject;
            default:
                return null;
        }
    }

    public void ConfirmRestartButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");
        Log.LogInfo("Confirm restart combat button pressed!");

        LWApplication LWP = LWApplication.GetInstance();
        // The difficulty changes only if the help message is on screen when the restart is
        // confirmed.
        if(kaiHelpMsgShown)
        {
            LWP.CurrentGame.CurrentDifficultyLevel = nextDifficultyLevel;
        }

        // Closes the open confirm button and message, then passes the action to the callback that
        // EnableMenu stored, which decides when to run it.
        ShowConfirmButton(null,false);
        OnDecisionMade(RestartCombatAction);
    }

    public void ConfirmCheckpointButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");
        Log.LogInfo("Confirm reload checkpoint button pressed!");
        ShowConfirmButton(null, false);
        OnDecisionMade(ReloadCheckpointAction);
    }

    public void ConfirmExitButton_Clicked()
    {
        AudioManager.instance.PlaySound("sfx_paper_select");
        Log.LogInfo("Confirm exit combat button pressed!");
        ShowConfirmButton(null, false);
        OnDecisionMade(ReturnToMainMenuAction);
    }

    private void RestartCombatAction()
    {
        LWApplication LWP = LWApplication.GetInstance();

        // Restore saved state before entering the restart combat state
        LWP.CurrentGame.RevertToTempCheckpoint();
        // Incremented after the revert, so it is added on top of whatever state the revert
        // restored.
        LWP.CurrentGame.GameRestartCounter = LWP.CurrentGame.GameRestartCounter + 1;

		// Un-pause the game
        Time.timeScale = 1f;
        // Game time is restored before the scene load starts.
        TimeManager.Instance.Reset();

        // The scene name comes from settings and falls back to an empty string when the key is
        // missing.
        Application.LoadLevelAsync( LWApplication.GetInstance().Settings.GetString( "Book/BookToCombatScene", string.Empty ) );
    }

    private void ReloadCheckpointAction()
    {
		LWApplication LWP = LWApplication.GetInstance();

        // Restore saved state before going back to book
        LWP.CurrentGame.RevertToCheckpoint();

        // Un-pause the game 
        Time.timeScale = 1f;
        TimeManager.Instance.Reset();
        
        // Uses the full checkpoint rather than the temporary one used by a restart, and goes to
        // the combat-to-book scene.
        Application.LoadLevelAsync( LWApplication.GetInstance().Settings.GetString( "Book/CombatToBookScene", string.Empty ) );
    }

    private void ReturnToMainMenuAction()
    {
		LWApplication LWP = LWApplication.GetInstance(); 
		// Drops the whole game instead of reverting it, then loads through the same combat-to-book
		// settings key as a checkpoint reload.
		LWP.ClearCurrentGame();

        // Un-pause the game
        Time.timeScale = 1f;
        TimeManager.Instance.Reset();

        Application.LoadLevelAsync( LWApplication.GetInstance().Settings.GetString( "Book/CombatToBookScene", string.Empty ) );
    }

    private void Update()
    {
        // Ticks are 100 ns each, so dividing by 10,000,000 gives seconds; 15,000,000 elapsed ticks
        // puts the pulse at 1.5 s.
        float time = animateHighlightTicks > 0 ? (DateTime.UtcNow.Ticks - animateHighlightTicks) / 10000000f : 0;
        highlightRoot.animation["ShopPulse"].time = time;
        // Sampling applies the pose at that time every frame, which also holds the highlight at
        // time 0 while the ticks are not set.
        highlightRoot.animation.Sample();
    }

    private IEnumerator WaitForPendingAnimations(Action onPendingAnimationsCompleted)
    {
        while (animationsPending > 0)
        {
            yield return null;
        }
        onPendingAnimationsCompleted();
    }

    private void SetMenuInputEnabled(bool flag)
    {
        // An active mask blocks input, so the flag is inverted.
        inputMask.SetActive(!flag);
    }
}
