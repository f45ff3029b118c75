/*
 * Unity asset that holds a serialized list of RegistryDefaults entries.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DefaultsList : ScriptableObject
{
    public List<RegistryDefaults> defaultsList;
}
