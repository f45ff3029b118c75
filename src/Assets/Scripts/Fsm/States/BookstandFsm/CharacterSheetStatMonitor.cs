/*
 * Shows one player stat, picked by statType in the inspector, as text in the UniTextBox on the
 * same object. OnEnable reads the current player state and refreshes the text. UpdateStatValue can
 * also be called later, and it only reformats the text when the string has changed.
 */
using UnityEngine;
using System;

public class CharacterSheetStatMonitor : MonoBehaviour
{
    public StatType statType;

    public enum StatType
    {
        Strength,
        Dexterity,
        Intelligence,
        Vitality,
        Endurance,
        KaiPower,
        Damage,
        CriticalHit,
        Armor,
        DodgeParry
    };

    private UniTextBox textBox;

    private PlayerState playerState;
    /// <summary>
    /// Last string written to the text box; seeding it with "invalid" in Awake ensures the first
    /// update writes the text.
    /// </summary>
    private string statValue;

    public void UpdateStatValue()
    {
        string newValue = GetStatValue();
        if (newValue != statValue) {
            statValue = newValue;
            textBox.text = statValue;
            textBox.FormatText(null, false);
        }
    }

    private void Awake()
    {
        textBox = GetComponent<UniTextBox>();
        statValue = "invalid";
    }

    private void OnEnable()
    {
        playerState = LWApplication.GetInstance().CurrentPlayerState;
        UpdateStatValue();
    }

    private string GetStatValue()
    {
        switch (statType) {
            case StatType.Strength:
                // Modifiers are rounded up before display; 4.2 shows as "5".
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.StrengthMod));
            case StatType.Dexterity:
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.DexterityMod));
            case StatType.Intelligence:
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.IntelligenceMod));
            case StatType.Vitality: //(maxHealth)
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.MaxHealthMod));
            case StatType.Endurance: //(maxEndurance)
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.MaxEnduranceMod));
            case StatType.KaiPower: //(maxKai)
                return string.Format("{0:D}", Mathf.CeilToInt(playerState.MaxKaiMod));
            case StatType.Damage:
                LWWeapon mainWeapon = playerState.Equipment.MainWeapon;
                // Truncated, not rounded, and scaled by durability. Example: DamageMod 10 plus a
                // weapon DamageMod of 8 at factor 0.5 gives 14; a CriticBonus setting of 1.5 gives
                // 21, so it shows "14-21". If the setting is missing, it shows "14-0".
                int baseDamage = (int)(playerState.DamageMod + mainWeapon.DamageMod * mainWeapon.GetDurabilityFactor());
                int critBonus = (int)(baseDamage * LWApplication.GetInstance().Settings.GetFloat("Combat/CriticBonus", 0.0f));
                return String.Format("{0:D}-{1:D}", baseDamage, critBonus);
            case StatType.Armor:
                return string.Format("{0:D}", (int)(playerState.ArmorMod + playerState.Equipment.Outfit.Armor));
            case StatType.CriticalHit:
                // Probabilities are stored as fractions; 0.125 shows as "12.5%".
                return string.Format("{0:0.0}%", playerState.CriticProbabilityMod * 100.0f);
            case StatType.DodgeParry: //(dodgeMod)
                return string.Format("{0:0.0}%", playerState.DodgeProbabilityMod * 100.0f);
        }
        // Each of the ten named StatType values returns above, so only a value outside the enum's
        // names reaches this throw.
        throw new Exception(string.Format("Unsupported stat type: {0}", statType.ToString()));
    }
}
