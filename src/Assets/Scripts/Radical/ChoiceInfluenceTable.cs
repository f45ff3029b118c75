/*
 * Stores, for each choice icon type, how much the choice raises strength, dexterity and
 * intelligence, plus one maximum influence value, as integer registry entries under keys like
 * "ChoiceInfluenceTable/<icon name>/Strength". The static getters read single values straight from
 * a Registry and return 0 for absent keys. LoadInfluenceTable decodes the inherited entryList into
 * a dictionary keyed by icon name. SaveInfluenceTable rebuilds entryList from such a dictionary,
 * using the same key layout that the getters and the loader read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChoiceInfluenceTable : RegistryDefaults
{
    /// <summary>
    /// Plain holder for one icon type's three stat values; a new instance has all three at 0.
    /// </summary>
    public class InfluenceData
    {
        public int strength;
        public int dexterity;
        public int intelligence;
    }

    public ChoiceInfluenceTable()
    {
    }

    public static int GetMaxInfluenceValue(Registry registry)
    {
        return registry.GetInt("ChoiceInfluenceTable/MaxInfluenceValue", 0);
    }

    /// <summary>
    /// The icon is formatted by its enum name, so a stat missing from the registry comes back as 0
    /// rather than failing.
    /// </summary>
    public static InfluenceData GetInfluenceData(Registry registry, StorySchema.Icon choiceType)
    {
        InfluenceData data = new InfluenceData();

        string key = string.Format("ChoiceInfluenceTable/{0}/Strength", choiceType);
        data.strength = registry.GetInt(key, 0);

        key = string.Format("ChoiceInfluenceTable/{0}/Dexterity", choiceType);
        data.dexterity = registry.GetInt(key, 0);

        key = string.Format("ChoiceInfluenceTable/{0}/Intelligence", choiceType);
        data.intelligence = registry.GetInt(key, 0);

        return data;
    }

    // Load / Save

    public void LoadInfluenceTable(
        out int maxInfluenceValue,
        Dictionary<string, InfluenceData> table)
    {
        // The out value must be assigned on every path, so it stays 0 when no MaxInfluenceValue
        // entry exists.
        maxInfluenceValue = 0;

        // The caller's dictionary is emptied first, so entries from an earlier load never survive.
        table.Clear();

        foreach (string entryKey in entryList)
        {
            EntryFields entryFields = GetEntryFields(entryKey);
            if (entryFields.valueType != RegistryDefaults.EntryType.INTEGER)
                continue;

            // For example, "ChoiceInfluenceTable/X/Strength" splits into three parts: model, icon
            // name and stat.
            string[] parts = entryFields.key.Split('/');
            if (parts.Length < 2)
                continue;

            string modelName = parts[0];
            if (modelName != "ChoiceInfluenceTable")
                continue;

            string choiceTypeName = parts[1];
            // Only MaxInfluenceValue is read from a two-part key; any other two-part key is
            // skipped.
            if (parts.Length == 2)
            {
                if (choiceTypeName == "MaxInfluenceValue")
                    maxInfluenceValue = DecodeInt(entryFields.valueStr);

                continue;
            }

            // Parts after the stat are ignored, and an unrecognised stat name still creates the
            // icon's entry but sets no value.
            string stat = parts[2];
            int value = DecodeInt(entryFields.valueStr);

            if (!table.ContainsKey(choiceTypeName))
            {
                // Sanity check.
                try
                {
                    // Enum.Parse throws for a name that is not an icon, so the catch skips that
                    // entry instead of adding it to the table.
                    Enum.Parse(typeof(StorySchema.Icon), choiceTypeName);
                    table.Add(choiceTypeName, new InfluenceData());
                }
                catch
                {
                    continue;
                }
            }

            if (stat == "Strength")
                table[choiceTypeName].strength = value;
            else if (stat == "Dexterity")
                table[choiceTypeName].dexterity = value;
            else if (stat == "Intelligence")
                table[choiceTypeName].intelligence = value;
        }

        // Every icon name missing from the registry gets a zeroed entry, so callers can index the
        // table by any icon.
        string[] names = Enum.GetNames(typeof(StorySchema.Icon));
        foreach (string name in names)
        {
            if (!table.ContainsKey(name))
                table.Add(name, new InfluenceData());
        }
    }

    public void SaveInfluenceTable(
        int maxInfluenceValue,
        Dictionary<string, InfluenceData> table)
    {
        // All entries are dropped, not only table ones, so the list afterwards holds exactly what
        // is written below.
        entryList.Clear();

        // The maximum value is written first, followed by three entries per dictionary key in the
        // order Strength, Dexterity, Intelligence.
        string key = EncodeInt("ChoiceInfluenceTable/MaxInfluenceValue", maxInfluenceValue);
        entryList.Add(key);

        foreach (string choiceTypeName in table.Keys)
        {
            InfluenceData data = table[choiceTypeName];
            key = EncodeInt(string.Format("ChoiceInfluenceTable/{0}/Strength", choiceTypeName), data.strength);
            entryList.Add(key);

            key = EncodeInt(string.Format("ChoiceInfluenceTable/{0}/Dexterity", choiceTypeName), data.dexterity);
            entryList.Add(key);

            key = EncodeInt(string.Format("ChoiceInfluenceTable/{0}/Intelligence", choiceTypeName), data.intelligence);
            entryList.Add(key);
        }
    }
}
