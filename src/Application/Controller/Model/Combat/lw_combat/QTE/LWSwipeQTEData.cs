/*
 * Swipe QTE settings: duration and direction each come from the parent chain unless the local
 * override flag is set.
 */
using UnityEngine;

public class LWSwipeQTEData : LWQTEData
{
	public bool ovrSeconds;
	public float seconds;
	public bool ovrDirection;
	public Vector3 direction;

	public float Seconds {
		get {
			CheckOverride(ovrSeconds);
			return (parent != null && !ovrSeconds ? (parent as LWSwipeQTEData).Seconds : seconds);
		}
		// This does not set ovrSeconds, so while there is a parent the stored value is not read
		// until the flag is set.
		set {
			seconds = value;
		}
	}
	
	public Vector3 Direction {
		get {
			CheckOverride(ovrDirection);
			return (parent != null && !ovrDirection ? (parent as LWSwipeQTEData).Direction : direction);
		}
		set {
			direction = value;
		}
	}
	
	public override GameObject GetQtePrefab() {
		return (GameObject)Resources.Load("Book/Prefabs/QTE/BookSwipeQTE");
	}
}
