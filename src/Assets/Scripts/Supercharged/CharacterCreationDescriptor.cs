/*
 * A ScriptableObject asset that turns a list of StorySchema.Icon choices into game data: a stat
 * profile, a main weapon prototype and Kai technique prototypes. Stat and weapon lookups test for
 * a fixed set of icons in priority order and return one field. The technique lookup maps each
 * chosen icon through a switch. Lookups return null, or skip the icon, when nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterCreationDescriptor : ScriptableObject
{
    #region Stat Profiles
    /// <summary>
    /// Plain serialized numbers with no range checks; each of the three profiles below is one
    /// preset.
    /// </summary>
    [System.Serializable]
    public class StatProfile
    {
        public int strength;
        public int dexterity;
        public int intelligence;
    }

    public StatProfile strengthProfile;
    public StatProfile dexterityProfile;
    public StatProfile intelligenceProfile;

    #endregion


    #region Weapons
    public LWWeaponPrototype sword;
    public LWWeaponPrototype axe;
    public LWWeaponPrototype mace;

    #endregion

    #region Techniques

    public LWItemTechniquePrototype healingTechnique;
    public LWItemTechniquePrototype survivalTechnique;
    public LWItemTechniquePrototype mindMasteryTechnique;
    public LWItemTechniquePrototype mindOverMatterTechnique;
    public LWItemTechniquePrototype animalKinshipTechnique;
    public LWItemTechniquePrototype weaponskillTechnique;
    public LWItemTechniquePrototype camouflageTechnique;
    public LWItemTechniquePrototype sixthSenseTechnique;

    #endregion




    #region Lookup
    /// <summary>
    /// The first match wins, in the order Calculating, Reckless, Skillful. For example, a list
    /// holding both ActReckless and ActSkillful returns strengthProfile. The result is null if none
    /// of the three is present.
    /// </summary>
    public StatProfile GetStatProfile(List<StorySchema.Icon> selectedChoices)
    {
        if(selectedChoices.Contains(StorySchema.Icon.ActCalculating))
            return intelligenceProfile;              
        else if(selectedChoices.Contains(StorySchema.Icon.ActReckless))
            return strengthProfile;              
        else if(selectedChoices.Contains(StorySchema.Icon.ActSkillful))
            return dexterityProfile;

        return null;
    }

    /// <summary>
    /// Output order follows selectedChoices. Icons that are not Kai icons, and Kai icons whose
    /// field is unassigned, are skipped. A repeated icon adds its technique twice.
    /// </summary>
    public List<LWItemTechniquePrototype> GetKaiTechniques(List<StorySchema.Icon> selectedChoices)
    {
        List<LWItemTechniquePrototype> techniques = new List<LWItemTechniquePrototype>();

        foreach(StorySchema.Icon i in selectedChoices)
        {
            LWItemTechniquePrototype t = GetKaiTechnique(i);
            if(t != null)
                techniques.Add(GetKaiTechnique(i));
        }

        return techniques;
    }

    /// <summary>
    /// Same first-match rule as GetStatProfile: Sword is checked before Axe, and Axe before Mace.
    /// The result is null when no weapon icon is chosen.
    /// </summary>
    public LWWeaponPrototype GetMainWeapon(List<StorySchema.Icon> selectedChoices)
    {
        if(selectedChoices.Contains(StorySchema.Icon.Sword))
            return sword;               
        else if(selectedChoices.Contains(StorySchema.Icon.Axe))
            return axe;              
        else if(selectedChoices.Contains(StorySchema.Icon.Mace))
            return mace;

        return null;
    }

    public LWItemTechniquePrototype GetKaiTechnique(StorySchema.Icon icon)
    {
        switch(icon)
        {
            case StorySchema.Icon.KaiAnimalKinship:
                return animalKinshipTechnique;

            case StorySchema.Icon.KaiCamouflage:
                return camouflageTechnique;

            case StorySchema.Icon.KaiHealing:
                return healingTechnique;

            case StorySchema.Icon.KaiMindOverMatter:
                return mindOverMatterTechnique;

            // The KaiMindPower icon resolves to the mindMasteryTechnique field.
            case StorySchema.Icon.KaiMindPower:
                return mindMasteryTechnique;

            case StorySchema.Icon.KaiSixthSense:
                return sixthSenseTechnique;

            case StorySchema.Icon.KaiSurvival:
                return survivalTechnique;

            case StorySchema.Icon.KaiWeaponSkill:
                return weaponskillTechnique;
        }

        return null;
    }

    #endregion

}
