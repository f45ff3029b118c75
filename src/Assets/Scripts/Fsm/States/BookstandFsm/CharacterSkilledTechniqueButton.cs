/*
 * Extends the technique button with skill visuals, after the base appearance has been applied. A
 * fill bar is set to SkillPoints divided by MaxSkillPoints. The buff icon appears only at exactly
 * the maximum, and the background switches to the progressed sprite once any points are earned.
 */
using UnityEngine;

public class CharacterSheetSkilledTechniqueButton : CharacterSheetTechniqueButton
{
    public UISprite background;
    public UIAtlas backgroundAtlas;
    public string unprogrBkgSprite;
    public string progrBkgSprite;
    public GameObject buffIcon;
    public UISprite skillProgression;

    protected override void SetButtonAppearance()
    {
        base.SetButtonAppearance();

        LWItemTechnique technique = GetTechnique();

        // Update skill progress.
        float skillPercent = (float)technique.SkillPoints / (float)LWItemTechnique.MaxSkillPoints;
        skillProgression.fillAmount = skillPercent;

        // Enable buff icon if skill progress is at 100%.
        if (technique.SkillPoints == LWItemTechnique.MaxSkillPoints) {
            buffIcon.SetActive(true);
        } else {
            buffIcon.SetActive(false);
        }

        // Update button look.
        background.atlas = backgroundAtlas;
        // Zero points keeps the unprogressed background; any positive count switches it.
        if (technique.SkillPoints > 0) {
            background.spriteName = progrBkgSprite;
        } else {
            background.spriteName = unprogrBkgSprite;
        }
        background.MakePixelPerfect();
    }

    protected void OnEnable()
    {
        base.OnEnable();
    }
}
