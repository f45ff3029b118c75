/*
 * Holds the tuning values for a quick-time event that has a precision phase followed by a swipe.
 * Each value resolves through the inherited parent descriptor unless its matching ovr flag is set,
 * so a child can override single settings and inherit the rest.
 */
using UnityEngine;

public class LWPrecisionSwipeQTEDescriptor : LWQTEDescriptor
{
	// INHERIT
	[SerializeField]		private float precisionDuration;	public bool ovrPrecisionDuration;
	public float PrecisionDuration
	{
		// When parent is set and the flag is false, the getter recurses up the chain until it
		// reaches a descriptor with no parent or with the flag set.
		get { return parent != null && !ovrPrecisionDuration ? (parent as LWPrecisionSwipeQTEDescriptor).PrecisionDuration : precisionDuration; }
		// Writes only the local field; without ovrPrecisionDuration set, reads still come from the
		// parent.
		set { precisionDuration = value; }
	}
	
	[SerializeField]		private float swipePerfectDuration;	public bool ovrSwipePerfectDuration;
	public float SwipePerfectDuration
	{
		get { return parent != null && !ovrSwipePerfectDuration ? (parent as LWPrecisionSwipeQTEDescriptor).SwipePerfectDuration : swipePerfectDuration; }
		set { swipePerfectDuration = value; }
	}
	
	[SerializeField]		private float swipeDuration;	public bool ovrSwipeDuration;
	public float SwipeDuration
	{
		get { return parent != null && !ovrSwipeDuration ? (parent as LWPrecisionSwipeQTEDescriptor).SwipeDuration : swipeDuration; }
		set { swipeDuration = value; }
	}
	
	[SerializeField]		private AnimationCurve precisionScaleCurve;	public bool ovrPrecisionScaleCurve;
	public AnimationCurve PrecisionScaleCurve
	{
		get { return parent != null && !ovrPrecisionScaleCurve ? (parent as LWPrecisionSwipeQTEDescriptor).PrecisionScaleCurve : precisionScaleCurve; }
		set { precisionScaleCurve = value; }
	}
	
	// LOCAL
    [SerializeField]	protected Vector2 swipeDirection;	public bool ovrSwipeDirection;
	public Vector2 SwipeDirection
	{
		get { return parent != null && !ovrSwipeDirection ? (parent as LWPrecisionSwipeQTEDescriptor).SwipeDirection : swipeDirection; }
		set { swipeDirection = value; }
	}
	        	
    [SerializeField]	protected bool canBeFlipped;	public bool ovrCanBeFlipped;
	public bool CanBeFlipped
	{
		get { return parent != null && !ovrCanBeFlipped ? (parent as LWPrecisionSwipeQTEDescriptor).CanBeFlipped : canBeFlipped; }
		set { canBeFlipped = value; }
	}
	
	public float TotalDuration()
	{
		// SwipePerfectDuration is not added; for example, precision 1.5 plus swipe 0.5 gives 2.0.
		return PrecisionDuration + SwipeDuration;
	}
}
