/*
 * Maps named virtual keys, sorted into named groups, to Unity key codes and answers per-frame key
 * queries for them. The singleton Instance finds or creates the component, builds one
 * KeyBindingGroup for each group in the KeyBindingManagerConf resource, and enables itself. Each
 * KeyBindingGroup owns a dictionary of VirtualKey objects and a set of allowed key codes. A
 * VirtualKey returns its user-set code if it has one and its configured default otherwise. The
 * public methods forward to the group by name, so an unknown group or virtual key name throws
 * KeyNotFoundException, and key queries return false while the manager or the asked group is
 * disabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;


public class KeyBindingManager : MonoBehaviour
{
    /// <summary>
    /// Chooses which Input query GetVirtualKeyStatus makes; Unknown matches no case and yields
    /// false.
    /// </summary>
    private enum KeyStatusType
    {
        Unknown,
        Down,
        Hold,
        Up
    }


    private class KeyBindingGroup
    {
        private Dictionary<string, VirtualKey> keyBindings;
        private HashSet<KeyCode> allowedKeyCodes;
        private bool isEnabled;

        private readonly string localizationKey;


        /// <summary>
        /// Builds the group from its configuration. A repeated virtual key name makes
        /// Dictionary.Add throw, while repeated allowed codes collapse into one entry of the set.
        /// Groups start enabled.
        /// </summary>
        public KeyBindingGroup(KeyBindingManagerConf.KeyBindingGroupConf gConf)
        {
            isEnabled = true;

            keyBindings = new Dictionary<string, VirtualKey>(gConf.keyBindings.Count);
            foreach (var kConf in gConf.keyBindings)
                keyBindings.Add(kConf.name, new VirtualKey(kConf));

            allowedKeyCodes = new HashSet<KeyCode>(gConf.allowedKeyCodes);

            localizationKey = gConf.localizationKey;
        }


        //// ---------------------- ////
        ////    Public Interface    ////
        //// ---------------------- ////

        public void SetEnabled(bool flag)
        {
            isEnabled = flag;
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }


        public KeyCode GetKeyCode(string virtualKeyName)
        {
            return keyBindings[virtualKeyName].GetKeyCode();
        }

        public string GetLocalizedName(string virtualKeyName)
        {
            return keyBindings[virtualKeyName].GetLocalizedName();
        }

        public string GetLocalizedName()
        {
            return GUILocalization.Instance.Localize(localizationKey, string.Empty);
        }

        /// <summary>
        /// Only codes in the group's allowed set may be bound, and a code may be held by only one
        /// virtual key of the group at a time. The search includes the key being rebound, so giving
        /// a key the code it already has also throws. A non-rebindable key is left unchanged,
        /// because SetKeyCode logs instead of throwing.
        /// </summary>
        public void Rebind(string virtualKeyName, KeyCode userDefinedKeyCode)
        {
            if (!allowedKeyCodes.Contains(userDefinedKeyCode))
                throw new Exception($"Key code not allowed: {userDefinedKeyCode.ToString()}");

            string vk = GetVirtualKeyNameBound(userDefinedKeyCode);
            if (vk != null)
                throw new Exception($"Key code {userDefinedKeyCode.ToString()} already used by virtual key '{vk}'");

            keyBindings[virtualKeyName].SetKeyCode(userDefinedKeyCode);
        }

        public void ResetToDefaultKeyCodes()
        {
            foreach (var v in keyBindings.Values)
                v.ResetToDefaultKeycode();
        }

        /// <summary>
        /// Linear search over the group's keys by their effective code, default or user-defined;
        /// returns the first match in dictionary order, or null.
        /// </summary>
        public string GetVirtualKeyNameBound(KeyCode keyCode)
        {
            foreach (string vKeyName in keyBindings.Keys)
                if (keyBindings[vKeyName].GetKeyCode() == keyCode)
                    return vKeyName;
            return null;
        }

        /// <summary>
        /// Exchanges the effective codes of two keys without checking the allowed set. Each side
        /// goes through SetKeyCode, so a non-rebindable side keeps its code while the other side
        /// still takes the new one.
        /// </summary>
        public void SwapKeyCode(string virtualKeyAName, string virtualKeyBName)
        {
            var vKeyA = keyBindings[virtualKeyAName];
            var vKeyB = keyBindings[virtualKeyBName];

            var kc = vKeyA.GetKeyCode();
            var kc2 = vKeyB.GetKeyCode();
            vKeyA.SetKeyCode(kc2);
            vKeyB.SetKeyCode(kc);
        }


        public bool IsAllowedKey(KeyCode keyCode)
        {
            return allowedKeyCodes.Contains(keyCode);
        }

        public bool IsRebound(string virtualKeyName)
        {
            return keyBindings[virtualKeyName].IsRebound();
        }

        public bool IsRebindable(string virtualKeyName)
        {
            return keyBindings[virtualKeyName].IsRebindable();
        }

        public IEnumerable<string> GetVirtualKeys()
        {
            return keyBindings.Keys;
        }
    }

    private class VirtualKey
    {
        /// <summary>
        /// Null means there is no user binding, so GetKeyCode falls back to defaultKeycode;
        /// ResetToDefaultKeycode restores that state by clearing this field.
        /// </summary>
        private KeyCode? userDefinedKeyCode;
        private readonly KeyCode defaultKeycode;
        private readonly bool isRebindable;

        private readonly string localizationKey;


        public VirtualKey(KeyBindingManagerConf.VirtualKeyConf vConf)
        {
            userDefinedKeyCode = null;
            defaultKeycode = vConf.keyCode;
            isRebindable = vConf.isRebindable;
            localizationKey = vConf.localizationKey;
        }


        //// ---------------------- ////
        ////    Public Interface    ////
        //// ---------------------- ////

        public KeyCode GetKeyCode()
        {
            return userDefinedKeyCode ?? defaultKeycode;
        }

        public string GetLocalizedName()
        {
            return GUILocalization.Instance.Localize(localizationKey, string.Empty);
        }

        public void SetKeyCode(KeyCode keyCode)
        {
            if (isRebindable)
                userDefinedKeyCode = keyCode;
            else
                Log.LogException(new Exception("Cannot rebind a not rebindable key!"));
        }

        public void ResetToDefaultKeycode()
        {
            userDefinedKeyCode = null;
        }


        /// <summary>
        /// True whenever a user code is stored, even one equal to the default.
        /// </summary>
        public bool IsRebound()
        {
            return userDefinedKeyCode.HasValue;
        }

        public bool IsRebindable()
        {
            return isRebindable;
        }
    }


    private static KeyBindingManager _instance;


    public static KeyBindingManager Instance
    {
        get
        {
            // Unity's overloaded null check also treats a destroyed component as null, which sends
            // the getter back through lookup and configuration.
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(KeyBindingManager)) as KeyBindingManager;
                if (_instance == null)
                {
                    GameObject obj = new GameObject("_KeyBindingManager", typeof(KeyBindingManager));
                    _instance = obj.GetComponent<KeyBindingManager>();
                }

                // Configure is private and called only here, so a component found in the scene is
                // configured at this point as well.
                _instance.Configure();
                _instance.SetEnabled(true);

                // Keeps the manager alive across scene loads so the bindings persist.
                DontDestroyOnLoad(_instance.gameObject);
            }

            return _instance;
        }
    }


    /// <summary>
    /// Master switch, checked before any group's own flag in GetVirtualKeyStatus.
    /// </summary>
    private bool isEnabled;
    private Dictionary<string, KeyBindingGroup> bindingGroups;


    public void SetEnabled(bool flag)
    {
        isEnabled = flag;
    }


    //// ---------------------- ////
    ////    Public Interface    ////
    //// ---------------------- ////
    
    public void SetGroupEnabled(string groupName, bool flag)
    {
        bindingGroups[groupName].SetEnabled(flag);
    }


    /// <summary>
    /// Hold, Down and Up map to Input.GetKey, GetKeyDown and GetKeyUp, so this returns true on
    /// every frame the bound key is held.
    /// </summary>
    public bool GetVirtualKey(string groupName, string virtualKeyName)
    {
        return GetVirtualKeyStatus(groupName, virtualKeyName, KeyStatusType.Hold);
    }

    public bool GetVirtualKeyDown(string groupName, string virtualKeyName)
    {
        return GetVirtualKeyStatus(groupName, virtualKeyName, KeyStatusType.Down);
    }

    public bool GetVirtualKeyUp(string groupName, string virtualKeyName)
    {
        return GetVirtualKeyStatus(groupName, virtualKeyName, KeyStatusType.Up);
    }


    public void Rebind(string groupName, string virtualKeyName, KeyCode userDefinedKeyCode)
    {
        bindingGroups[groupName].Rebind(virtualKeyName, userDefinedKeyCode);
    }

    public void ResetToDefaultKeyCodes(string groupName)
    {
        bindingGroups[groupName].ResetToDefaultKeyCodes();
    }


    public string GetVirtualKeyNameBound(string groupName, KeyCode keyCode)
    {
        return bindingGroups[groupName].GetVirtualKeyNameBound(keyCode);
    }

    public void SwapKeyCode(string groupName, string virtualKeyAName, string virtualKeyBName)
    {
        bindingGroups[groupName].SwapKeyCode(virtualKeyAName, virtualKeyBName);
    }


    public bool IsAllowedKey(string groupName, KeyCode keyCode)
    {
        return bindingGroups[groupName].IsAllowedKey(keyCode);
    }


    public KeyCode GetKeyCode(string groupName, string virtualKeyName)
    {
        return bindingGroups[groupName].GetKeyCode(virtualKeyName);
    }

    public string GetLocalizedName(string groupName, string virtualKeyName)
    {
        return bindingGroups[groupName].GetLocalizedName(virtualKeyName);
    }

    public string GetLocalizedName(string groupName)
    {
        return bindingGroups[groupName].GetLocalizedName();
    }

    public bool IsRebound(string groupName, string virtualKeyName)
    {
        return bindingGroups[groupName].IsRebound(virtualKeyName);
    }

    public bool IsRebindable(string groupName, string virtualKeyName)
    {
        return bindingGroups[groupName].IsRebindable(virtualKeyName);
    }


    public IEnumerable<string> GetGroupNames()
    {
        return bindingGroups.Keys;
    }


    public IEnumerable<string> GetVirtualKeys(string groupName)
    {
        return bindingGroups[groupName].GetVirtualKeys();
    }


    private void Configure()
    {
        // Loads the asset at Settings/KeyBindingManagerConf from Resources and keys the groups by
        // name. Two groups with the same name make ToDictionary throw, and a missing asset causes
        // a NullReferenceException.
        bindingGroups = Resources.Load<KeyBindingManagerConf>("Settings/KeyBindingManagerConf").keyBindingGroups.ToDictionary(g => g.name, g => new KeyBindingGroup(g));
    }

    /// <summary>
    /// Checks run in order: manager flag, then group lookup and group flag, then key lookup, so a
    /// disabled manager returns false even for unknown names.
    /// </summary>
    private bool GetVirtualKeyStatus(string groupName, string virtualKeyName, KeyStatusType type)
    {
        if (!isEnabled)
            return false;

        KeyBindingGroup group = bindingGroups[groupName];
        if (!group.IsEnabled())
            return false;

        KeyCode keyCode = group.GetKeyCode(virtualKeyName);

        switch (type)
        {
            case KeyStatusType.Down:
                return Input.GetKeyDown(keyCode);

            case KeyStatusType.Hold:
                return Input.GetKey(keyCode);

            case KeyStatusType.Up:
                return Input.GetKeyUp(keyCode);
        }

        return false;
    }
}
