using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Radial menu of technique buttons, opened for the main weapon, the Kai powers,
/// the ranged weapon or the Sword of the Sun.
/// </summary>
public class LWPowersWheel : MonoBehaviour
{
    /// <summary>
    /// Root of the wheel background; shown while the wheel is open.
    /// </summary>
    public GameObject wheelRoot;

    /// <summary>
    /// Technique buttons, in wheel order. They stay active, shown only while on the open wheel.
    /// </summary>
    public LWTechniqueButton[] buttons;

    /// <summary>
    /// Skill points of the main weapon and its upgrade mark.
    /// </summary>
    public GameObject skillRoot;
    public UISprite skillPointsFill;
    public GameObject weaponUpgradeIcon;

    public float openDuration = 0.2f;
    public float closeDuration = 0.2f;

    [HideInInspector]
    public LWConsumablePower endurance;
    [HideInInspector]
    public LWConsumablePower kai;

    private List<LWTechniqueButton> usedButtons;
    private bool isOpen;
    private bool isCompletelyOpen;

    private void Awake()
    {
        usedButtons = new List<LWTechniqueButton>();
        isOpen = false;
        isCompletelyOpen = false;

        foreach (LWTechniqueButton button in buttons)
        {
            button.Hide();
        }
        GUIAnimation.Hide(wheelRoot);
    }

    /// <summary>
    /// Gets the button at the index and puts it on the wheel that opens next.
    /// </summary>
    public LWTechniqueButton GetButton(int index)
    {
        LWTechniqueButton button = buttons[index];
        if (!usedButtons.Contains(button))
        {
            usedButtons.Add(button);
        }
        button.TechniqueLocked = false;
        return button;
    }

    public void OpenMainWeapon(float skillPointsPercentage, bool weaponUpgraded)
    {
        skillRoot.SetActive(true);
        skillPointsFill.fillAmount = skillPointsPercentage;
        skillPointsFill.MarkAsChanged();
        weaponUpgradeIcon.SetActive(weaponUpgraded);

        Open();
    }

    public void OpenKai(List<LWItemTechniqueTags> blockedTechniqueTags)
    {
        skillRoot.SetActive(false);

        if (blockedTechniqueTags != null)
        {
            foreach (LWTechniqueButton button in usedButtons)
            {
                foreach (LWItemTechniqueTags tag in blockedTechniqueTags)
                {
                    if (button.Technique.HasTag(tag))
                    {
                        button.TechniqueLocked = true;
                        button.Disable();
                    }
                }
            }
        }

        Open();
    }

    public void OpenRangedWeapon()
    {
        skillRoot.SetActive(false);

        Open();
    }

    public void OpenSwordOfTheSun(int numUnlockedTechniques)
    {
        skillRoot.SetActive(false);

        for (int i = 0; i < buttons.Length; i++)
        {
            LWTechniqueButton button = buttons[i];
            if (!usedButtons.Contains(button))
            {
                continue;
            }
            if (i >= numUnlockedTechniques)
            {
                button.TechniqueLocked = true;
                button.Disable();
            }
        }

        Open();
    }

    private void Open()
    {
        isOpen = true;
        isCompletelyOpen = false;

        foreach (LWTechniqueButton button in usedButtons)
        {
            button.UpdatePersistentState();
            button.Show();
        }

        GUIAnimation.AnimateShow(wheelRoot, openDuration, delegate()
        {
            if (isOpen)
            {
                isCompletelyOpen = true;
            }
        });
    }

    /// <summary>
    /// Closes the wheel; action is the technique chosen, or why it was closed.
    /// </summary>
    public void Close(string action)
    {
        if (!isOpen)
        {
            return;
        }

        if (action != null)
        {
            Flurry.LogEvent("COMBAT_POWERS_WHEEL", "action", action);
        }

        isOpen = false;
        isCompletelyOpen = false;

        // The buttons keep their techniques (the one chosen is read after the wheel closes) until the wheel is hidden.
        foreach (LWTechniqueButton button in usedButtons)
        {
            button.Hide();
        }
        GUIAnimation.AnimateHide(wheelRoot, closeDuration, delegate()
        {
            if (!isOpen)
            {
                ReleaseButtons();
            }
        });
    }

    public void CloseImmediate()
    {
        isOpen = false;
        isCompletelyOpen = false;

        ReleaseButtons();
        GUIAnimation.Hide(wheelRoot);
    }

    private void ReleaseButtons()
    {
        foreach (LWTechniqueButton button in usedButtons)
        {
            button.TechniqueLocked = false;
            button.ResetButton();
            button.Hide();
        }
        usedButtons.Clear();
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    public bool IsCompletelyOpen()
    {
        return isCompletelyOpen;
    }
}
