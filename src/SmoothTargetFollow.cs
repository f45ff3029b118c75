/*
 * Each frame, moves the object a fraction of the remaining distance toward target. This gives an
 * eased follow whose pace depends on frame time and followSpeed.
 */
using UnityEngine;

public class SmoothTargetFollow : MonoBehaviour {
	
	public Transform target;
	private Transform objTransform;
	
	public float followSpeed = 1;
	
	void Awake() {
		objTransform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = Vector3.Lerp( objTransform.position, target.position, Time.deltaTime * followSpeed );
	}
}
