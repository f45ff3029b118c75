using UnityEngine;

/// <summary>
/// References to the objects of the lockpicking scene, read by the LockpickingController on the same object.
/// </summary>
public class LockpickingGameobjectCache : MonoBehaviour {

	// lock and tools
	public GameObject keyhole;
	public GameObject keyholePivot;
	public GameObject lockpick;
	public GameObject lockpickIntact;
	public GameObject lockpickBroken;
	public GameObject lockpickBrokenHead;
	public GameObject lockpickBrokenTail;
	public GameObject lockpickShakePivot;
	public GameObject lockPickInsertPoint;
	public GameObject knife;

	// markers
	public GameObject startKnifeMarker;
	public GameObject resetKnifeMarker;
	public GameObject slideOutKnifeMarker;
	public GameObject startLockpickMarker;
	public GameObject resetLockpickMarker;
	public GameObject brokenLockpickFallMarker;

	// popups
	public GameObject popUpGiveUpPrefab;
	public GameObject popUpRoot;

	// gui
	public GameObject lockpickNumberLabel;
	public GameObject guiLockpick;
	public GameObject guiPause;
	public GameObject guiExit;
}
