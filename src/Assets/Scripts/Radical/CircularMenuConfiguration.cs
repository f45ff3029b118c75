/*
 * An asset that holds one option configuration for each icon type, looked up by using the enum
 * value as an array index. Each public field starts as an instance, so none is null on a new
 * asset, and the Inspector edits them as serialized fields. OnEnable packs the fields into the
 * private array in enum order, and GetConfiguration indexes that array. Adding an icon therefore
 * means adding a field here and also putting it at the matching position in that array.
 */
using UnityEngine;

public class CircularMenuConfiguration : ScriptableObject
{
    // config for all possible options
    public CircularMenuOptionConfiguration generic = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration goForward = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration goLeft = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration goRight = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration goBack = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration actReckless = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration actSkillful = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration actCalculating = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiSurvival = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiSixthSense = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiCamouflage = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiWeaponSkill = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiMindOverMatter = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiMindPower = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiAnimalKinship = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration kaiHealing = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration otherSpeak = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration otherDestiny = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration otherTrade = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration gameLockpicking = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration gameShantiCube = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration otherStayHere = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration otherGoAway = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration sword = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration mace = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration axe = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration swordChoice = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration maceChoice = new CircularMenuOptionConfiguration();
    public CircularMenuOptionConfiguration axeChoice = new CircularMenuOptionConfiguration();

    // used to return a config based on the query
    private CircularMenuOptionConfiguration[] options;

    /// <summary>
    /// OnEnable runs when the asset loads, so the array exists before any lookup. It holds 29
    /// entries, one per field, and is rebuilt on each enable rather than serialized.
    /// </summary>
    void OnEnable()
    {
        // Must be listed in the order of the StorySchema.Icon enum.
        options = new CircularMenuOptionConfiguration[] { generic, goForward, goLeft, goRight, goBack, actReckless, actSkillful, actCalculating, kaiSurvival, kaiSixthSense, kaiCamouflage, kaiWeaponSkill, kaiMindOverMatter, kaiMindPower, kaiAnimalKinship, kaiHealing, otherSpeak, otherDestiny, otherTrade, gameLockpicking, gameShantiCube, otherStayHere, otherGoAway, sword, mace, axe, swordChoice, maceChoice, axeChoice };
    }

    public CircularMenuOptionConfiguration GetConfiguration(StorySchema.Icon optionType)
    {
        // The enum's integer value is used directly as the index: a value of 2 returns goLeft, the
        // third element. A value outside 0 to 28 throws IndexOutOfRangeException.
        return options[(int)optionType];
    }
}
