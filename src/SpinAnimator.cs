using UnityEngine;

public class SpinAnimator : MonoBehaviour {
	
	public Vector3 axis;
	public float speed;
	private Transform objTransform;

	void Awake() {
		objTransform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		// Turns about axis in local space by speed times deltaTime each frame.
		objTransform.RotateAroundLocal( axis, speed * Time.deltaTime );
	}
}
