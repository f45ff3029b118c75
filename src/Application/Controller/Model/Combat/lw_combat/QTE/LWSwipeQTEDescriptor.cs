/*
 * Swipe quick-time-event settings, each inherited from the parent descriptor unless its override
 * flag is set.
 */
using UnityEngine;

public class LWSwipeQTEDescriptor : LWQTEDescriptor
{
	[SerializeField]
	protected Vector2 swipeDirection;
	public bool ovrSwipeDirection;
	[SerializeField]
	protected bool canBeFlipped;
	public bool ovrCanBeFlipped;
		
	public Vector2 SwipeDirection {
		get {
			return (parent != null && !ovrSwipeDirection ? (parent as LWSwipeQTEDescriptor).SwipeDirection : swipeDirection);
		}
		set {
			// Stored locally only; reads ignore it while a parent exists and ovrSwipeDirection is
			// false.
			swipeDirection = value;
		}
	}

	public bool CanBeFlipped {
		get {
			return (parent != null && !ovrCanBeFlipped ? (parent as LWSwipeQTEDescriptor).CanBeFlipped : canBeFlipped);
		}
		set {
			canBeFlipped = value;
		}
	}
}
