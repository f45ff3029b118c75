/*
 * Serializable asset listing key binding groups, each with a name, its allowed key codes and its
 * virtual keys; KeyBindingManager builds its groups from it. New virtual keys default to
 * rebindable.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class KeyBindingManagerConf : ScriptableObject
{
    [Serializable]
    public class VirtualKeyConf
    {
        public string name;
        public KeyCode keyCode;
        public bool isRebindable = true;
        public string localizationKey = "STEAM_OPTIONS_VK_";
    }


    [Serializable]
    public class KeyBindingGroupConf
    {
        public string name;
        public List<KeyCode> allowedKeyCodes;
        public List<VirtualKeyConf> keyBindings;
        public string localizationKey = "STEAM_OPTIONS_KBG_";
    }


    public List<KeyBindingGroupConf> keyBindingGroups;
}
