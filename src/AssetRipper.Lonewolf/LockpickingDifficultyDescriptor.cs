using UnityEngine;

/// <summary>
/// How the lock of one difficulty level is generated.
/// Zone sizes are in percent of the lockpick rotation range.
/// </summary>
[System.Serializable]
public class LockpickingDifficultyDescriptor {

	public float greenZoneMin;			// smallest size of the green zone, where the lock opens
	public float greenZoneMax;			// largest size of the green zone
	public float yellowZoneMin;			// smallest size of a yellow zone, beside the green zone, where the keyhole turns partially
	public float yellowZoneMax;			// largest size of a yellow zone
	public bool simmetricYellowZone;	// if true, the yellow zones on both sides of the green zone have the same size

	public float greenZoneSoundHintProb;	// probability to hear a sound when the lockpick enters the green zone

	public float damagePerSecondYellow;	// lockpick durability lost per second forcing the keyhole in the yellow zone
	public float damagePerSecondRed;	// lockpick durability lost per second forcing the keyhole in the red zone
}
