/*
 * A modifier set tied to a buff id, with its effects, apply sound, icon, and persistent and
 * ambient flags; ToString returns the id.
 */
using UnityEngine;

public class LWBuff : LWModifierSet
{
	public BuffId id;
	
	public GfxDescriptor[] gfxDescriptors;
	public string soundOnApply;
	
	public UIAtlas  iconAtlas;
	public string   iconName;
	public bool persistent;
	public bool ambient;

	public string ToString()
	{
		return id.ToString();
	}

  /// <summary>
  /// Hides the base method with new but only forwards to it.
  /// </summary>
  public new float ApplyValueModifiersInStandardOrder(float value, LWTargetAttribute attribute)
  {
    return base.ApplyValueModifiersInStandardOrder(value, attribute);
   
  }

}
