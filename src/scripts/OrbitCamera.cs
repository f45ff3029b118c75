/*
 * Orbits the camera around target at a fixed distance, driven by touch drags or by mouse drags
 * with the left button held. Each Update adds to the yaw x and pitch y, clamps the pitch, rotates
 * the direction behind the target by them, places the camera along it and looks at the target.
 * Nothing moves while target is null.
 */
using UnityEngine;

public class OrbitCamera : MonoBehaviour
{
	public float maxVerticalAngle = 80;
	public float minVerticalAngle = 0;
	public float xSpeed = 5.0f;
    public float ySpeed = 5.0f;
	public float distance = 5.0f;
    [HideInInspector]public Camera cameraObject;
    public Transform target;


    // Internal fields
	private Transform cameraTransform;
	private float x;
	private float y;
	private Quaternion rotation;
	private Vector3 position;
    private Vector3 backward;
		
	// Use this for initialization
	void Awake ()
    {
		cameraObject = camera;
        cameraTransform = transform;
	}

    void Start()
    {
        x = 0;
        y = 0;
    }
	
	// Update is called once per frame
	void Update ()
    {
        if (target != null)
        {
            // Movement
            if (Input.touchCount > 0)
            {
                x += Input.GetTouch(0).deltaPosition.x * xSpeed;
                y -= Input.GetTouch(0).deltaPosition.y * ySpeed;
            }
            else if (Input.GetMouseButton(0))
            {
                x += Input.GetAxis("Mouse X") * xSpeed;
                y -= Input.GetAxis("Mouse Y") * ySpeed;
            }
            // Only the pitch is limited; the yaw can grow without bound, and AngleAxis treats it
            // modulo 360.
            y = Mathf.Clamp(y, minVerticalAngle, maxVerticalAngle);

            // Calculate rotation
            rotation = Quaternion.AngleAxis(x, Vector3.up) * Quaternion.AngleAxis(y, Vector3.right);
            // Starts from behind the target, so the orbit turns along with the target's facing.
            backward = rotation * -target.forward;
            backward.Normalize();

            // Calculate position
            position = target.position + backward * distance;

            // Set formal position and look at
            cameraTransform.position = position;
            cameraTransform.LookAt(target.position);
        }
	}
}
