/*
 * Holds a serializable list of tooltip descriptors, each pairing a collider with a tooltip type,
 * localization key, fallback text and alignment.
 */
using UnityEngine;
using System.Collections.Generic;

public class LWTooltipManager : MonoBehaviour {

    [System.Serializable]
    public class TooltipDescriptor
    {
        public LWTooltipType type;
        public Collider collider;
        public string localizationKey;
        public string defaultText;
        public LWTooltipAlignment alignment;

        public TooltipDescriptor()
        {
            // New descriptors start as simple tooltips with no collider and the key "UNKNOWN".
            type = LWTooltipType.SimpleTooltip;
            collider = null;
            localizationKey = "UNKNOWN";
            defaultText = string.Empty;
            alignment = LWTooltipAlignment.TopLeft;
        }
    }

    public List<TooltipDescriptor> descriptors;
}
