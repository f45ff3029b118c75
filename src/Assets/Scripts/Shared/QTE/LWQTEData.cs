/*
 * Holds QTE settings as a ScriptableObject that can inherit from a parent asset. Each group of
 * values has an ovr flag. When the flag is false and a parent exists, the getter reads the
 * parent's property, which repeats the same test further up the chain; otherwise it returns this
 * asset's own field. Setters and the selection callbacks write only the local field, so a written
 * value takes effect only once its flag is set or there is no parent.
 */
using System;
using UnityEngine;

[Serializable]
public class LWQTEData : ScriptableObject
{
	/// <summary>
	/// Raised by a getter on an asset that has no parent and whose flag for that group is cleared.
	/// </summary>
	public class NoInheritableValueFoundException : Exception{}
	
    public LWQTEData parent; // reference
	
    /// <summary>
    /// One ovrIcon flag governs the atlas, sprite name and flip together, so the three are
    /// inherited or overridden as a group.
    /// </summary>
    public bool ovrIcon;		[HideInInspector] public UIAtlas qteIconAtlas;	
	                    		[HideInInspector] public string qteIconName;	
	                    		[HideInInspector] public bool flipQteIcon;

    public bool ovrSuccessIcon;		[HideInInspector] public UIAtlas successIconAtlas;	
                    			    [HideInInspector] public string successIconName;
                    			    [HideInInspector] public bool flipSuccessIcon;

    public bool ovrSuccessThreshold;
    public float successThreshold;

    public bool ovrDamageType;
    public LWBookQteDamageType damageType;

    public bool ovrDamageAmount;
    public float damageAmount;

    public bool ovrSuccessText;
    public string successText;
    public string successTextId;

    public bool ovrFailText;
    public string failText;
    public string failTextId;

    /// <summary>
    /// Every getter calls this first, so the parent chain must end at an asset whose flag for the
    /// group is set, or the read throws there.
    /// </summary>
    protected void CheckOverride(bool ovr)
	{
                //  needs parent    overriding
        if(parent == null && !ovr)
        {
            throw new NoInheritableValueFoundException();
        }
	}
	
	public UIAtlas QteIconAtlas
	{
		// Example: a child with ovrIcon false whose parent has ovrIcon true returns the parent's
		// qteIconAtlas and ignores its own field.
		get { CheckOverride(ovrIcon); return parent != null && !ovrIcon ? parent.QteIconAtlas : qteIconAtlas; }
		set { qteIconAtlas = value; }
	}
	
	public string QteIconName
	{
		get { CheckOverride(ovrIcon); return parent != null && !ovrIcon ? parent.QteIconName : qteIconName; }
		set { qteIconName = value; }
	}
	
	public bool FlipQteIcon
	{
		get { CheckOverride(ovrIcon); return parent != null && !ovrIcon ? parent.FlipQteIcon : flipQteIcon; }
		set { flipQteIcon = value; }
	}
	
	////////////////////////////////////////////////
	
	public UIAtlas SuccessIconAtlas
	{
		get { CheckOverride(ovrSuccessIcon); return parent != null && !ovrSuccessIcon ? parent.SuccessIconAtlas : successIconAtlas; }
		set { successIconAtlas = value; }
	}
	
	public string SuccessIconName
	{
		get { CheckOverride(ovrSuccessIcon); return parent != null && !ovrSuccessIcon ? parent.SuccessIconName : successIconName; }
		set { successIconName = value; }
	}
	
	public bool FlipSuccessIcon
	{
		get { CheckOverride(ovrSuccessIcon); return parent != null && !ovrSuccessIcon ? parent.FlipSuccessIcon : flipSuccessIcon; }
		set { flipSuccessIcon = value; }
	}
	
	////////////////////////////////////////////////
	
	public float SuccessThreshold
	{
		get { CheckOverride(ovrSuccessThreshold); return parent != null && !ovrSuccessThreshold ? parent.SuccessThreshold : successThreshold; }
		set { successThreshold = value; }
	}
	
	public LWBookQteDamageType DamageType
	{
		get { CheckOverride(ovrDamageType); return parent != null && !ovrDamageType ? parent.DamageType : damageType; }
		set { damageType = value; }
	}
	
	public float DamageAmount
	{
		get { CheckOverride(ovrDamageAmount); return parent != null && !ovrDamageAmount ? parent.DamageAmount : damageAmount; }
		set { damageAmount = value; }
	}
	
	////////////////////////////////////////////////

	public string SuccessText
	{
		get { CheckOverride(ovrSuccessText); return parent != null && !ovrSuccessText ? parent.SuccessText : successText; }
		set { successText = value; }
	}
	
	public string SuccessTextId
	{
		// Shares ovrSuccessText with SuccessText, so the id and the inline text are always
		// resolved from the same asset.
		get { CheckOverride(ovrSuccessText); return parent != null && !ovrSuccessText ? parent.SuccessTextId : successTextId; }
		set { successTextId = value; }
	}
	
	public string GetLocalizedSuccessText()
	{
		// An unset id skips GUILocalization and returns a fixed string; otherwise the resolved id
		// and inline text are both passed to Localize.
		if(String.IsNullOrEmpty(SuccessTextId))
		{
			return "??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ???";
		}
		else
		{
			return GUILocalization.Instance.Localize(SuccessTextId, SuccessText);
		}
	}
	
	////////////////////////////////////////////////
	
	
	public string FailText
	{
		get { CheckOverride(ovrFailText); return parent != null && !ovrFailText ? parent.FailText : failText; }
		set { failText = value; }
	}
	
	public string FailTextId
	{
		get { CheckOverride(ovrFailText); return parent != null && !ovrFailText ? parent.FailTextId : failTextId; }
		set { failTextId = value; }
	}
	
	/// <summary>
	/// Follows the same rules as GetLocalizedSuccessText, using the fail id and fail text.
	/// </summary>
	public string GetLocalizedFailText()
	{
		if(String.IsNullOrEmpty(FailTextId))
		{
			return "??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ??? ???";
		}
		else
		{
			return GUILocalization.Instance.Localize(FailTextId, FailText);
		}
	}

    /// <summary>
    /// Because these return type MonoBehaviour we need them here
    /// </summary>
    public void OnSelectAtlas(MonoBehaviour obj)
    {
        // The `as` cast stores null when the selected object is not a UIAtlas; the raw field is
        // written, so the choice is ignored while ovrIcon is false and a parent exists.
        qteIconAtlas = obj as UIAtlas;
    }

    public void SelectSprite(string spriteName)
    {
        qteIconName = spriteName;
    }

    public void OnSelectSuccessAtlas(MonoBehaviour obj)
    {
        successIconAtlas = obj as UIAtlas;
    }

    public void SelectSuccessSprite(string spriteName)
    {
        successIconName = spriteName;
    }

    /// <summary>
    /// The base data supplies no prefab and returns null.
    /// </summary>
    public virtual GameObject GetQtePrefab() { return null; }
}
