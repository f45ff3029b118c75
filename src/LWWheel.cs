/*
 * Shows the experience ring of a wheel widget, a buff icon matching the main weapon's type, and an
 * optional Kai background. SetExperience switches the experience parts on, sets the fill and then
 * lets the upgraded flag decide whether the buff icon shows.
 */
using System;
using UnityEngine;

public class LWWheel : MonoBehaviour
{
    public float maxFill;
    public GameObject experienceBackground;
    public GameObject experienceBuffIcon;
    public GameObject experienceBuffIconSprite;
    public GameObject experienceForeground;
    public GameObject kaiBackground;
    public UISprite expFill;

    void Start()
    {
        
    }

    /// <summary>
    /// Mathf.Lerp clamps its third argument, so a value of 1.3 fills to 1 and -0.2 fills to 0.
    /// SetExperienceEnabled runs first because it shows the buff icon, and the upgraded flag then
    /// overrides that.
    /// </summary>
    public void SetExperience(float value, bool upgraded = false)
    {	
        SetExperienceEnabled(true);
        if(expFill != null)
        {
            expFill.fillAmount = Mathf.Lerp(0f, 1f, value);
            expFill.MarkAsChanged();
        }
        if (experienceBuffIcon != null)
        {
            experienceBuffIcon.SetActive(upgraded);
        }	

        if(experienceBuffIconSprite != null)
        {
            string spriteName = string.Empty;
            LWWeapon mainWeapon = LWApplication.GetInstance().CurrentPlayerState.Equipment.MainWeapon;
            // Every tag is checked, so when several match, the last one in ItemTags order names
            // the sprite; with no match the sprite object is left untouched.
            foreach( ItemTag tag in mainWeapon.ItemTags() )
            {
                switch (tag)
                {
                    case ItemTag.Sword:
                    {
                        spriteName = "exp_weap_buff_sword";
                        break;
                    }
                    case ItemTag.Axe:
                    {
                        spriteName = "exp_weap_buff_axe";
                        break;
                    }
                    case ItemTag.Mace:
                    {
                        spriteName = "exp_weap_buff_mace";
                        break;
                    }
                }

            }
            if (!String.IsNullOrEmpty(spriteName))
            {
                experienceBuffIconSprite.SetActive(upgraded);
                UISprite buffSprite = experienceBuffIconSprite.GetComponent<UISprite>();
                buffSprite.spriteName = spriteName;
                buffSprite.MakePixelPerfect();
                buffSprite.MarkAsChanged();
            }
        }
    }

    public void SetBarColor(Color color)
    {
    }

    /// <summary>
    /// The background and foreground are dereferenced directly, while the fill and buff icon are
    /// null-checked.
    /// </summary>
    public void SetExperienceEnabled(bool value)
    {
        experienceBackground.SetActive(value);
        experienceForeground.SetActive(value);

        if (expFill != null)
        {
            expFill.gameObject.SetActive(value);
        }

        if (experienceBuffIcon != null)
        {
            experienceBuffIcon.SetActive(value);
        }
    }

    public void SetKaiBackgroundEnabled(bool value)
    {
        if (kaiBackground != null)
        {
            kaiBackground.SetActive(value);
        }
    }
}
