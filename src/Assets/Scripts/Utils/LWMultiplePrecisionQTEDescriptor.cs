using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Descriptor for LWMultiplePrecisionQTE - enables being data driven.
/// </summary>
public class LWMultiplePrecisionQTEDescriptor : LWQTEDescriptor
{
    [SerializeField]
    private List<float> delays;
	
	/// <summary>
	/// Whether or not to use a custom list of delays.
	/// </summary>
	public bool ovrDelays;
	
	/// <summary>
	/// The individual QTE descriptors.
	/// </summary>
    [SerializeField]
    private List<LWPrecisionQTEDescriptor> descriptors;
	
	/// <summary>
	/// Whether or not to use a specific override of descriptors.
	/// </summary>
	public bool ovrDescriptors;

    public List<float> Delays
    {
        get
        {
            // Inherits the parent's list unless ovrDelays is set; the parent must be an
            // LWMultiplePrecisionQTEDescriptor or this cast yields null.
            return (this.parent != null && !this.ovrDelays)
                ? (this.parent as LWMultiplePrecisionQTEDescriptor).Delays
                : this.delays;
        }
        set
        {
            // Writes the local list, which the getter ignores while a parent exists and ovrDelays
            // is false.
            this.delays = value;
        }
    }

    public List<LWPrecisionQTEDescriptor> Descriptors
    {
        get
        {
            return (this.parent != null && !this.ovrDescriptors)
                ? (this.parent as LWMultiplePrecisionQTEDescriptor).Descriptors
                : this.descriptors;
        }
        set
        {
            this.descriptors = value;
        }
    }
	
	/// <summary>
	/// Computes the total qte duration, from the delays and each individual qte's duration.
	/// </summary>
	public float GetTotalQTEDuration(int disabledIndex = -1)
	{
		float result = 0.0f;
		
		// Delays needs at least as many entries as Descriptors. The default -1 skips no entry.
		for (int i = 0; i < this.Descriptors.Count; ++i)
		{
			if (i == disabledIndex)
				continue;
			
			float currentTotal = this.Delays[i] + this.Descriptors[i].Seconds;
			// The result is the latest finish, not a sum: delays 0,1 with seconds 2,0.5 give 2. An
			// empty list gives 0.
			if (currentTotal > result)
			{
				result = currentTotal;
			}
		}
		
		return (result);
	}
}
