/*
 * Tooltip component holding a localization key, fallback text and alignment.
 */
using UnityEngine;

public class LWTooltip : MonoBehaviour
{
    public string localizationKey;
    public string defaultText;
    public LWTooltipAlignment alignment;
    
    private bool isShowingTooltip;
}
