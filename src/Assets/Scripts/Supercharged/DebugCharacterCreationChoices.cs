/*
 * Asset holding preset icon choices: one stat, one weapon and four Kai abilities.
 */
using UnityEngine;

public class DebugCharacterCreationChoices : ScriptableObject 
{
    public StorySchema.Icon mainStat;
    public StorySchema.Icon mainWeapon;
    public StorySchema.Icon kaiAbility1;
    public StorySchema.Icon kaiAbility2;
    public StorySchema.Icon kaiAbility3;
    public StorySchema.Icon kaiAbility4;
}
