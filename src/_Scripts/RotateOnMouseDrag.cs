using UnityEngine;

public class RotateOnMouseDrag : MonoBehaviour
{
    private const float ROTATION_FACTOR = -3f;

    // Core rotation point
    public Transform rotationPoint;

    // The transform to be rotated
    public Transform target;

    public Vector2 dragDirection = Vector2.right;

    public Vector3 rotationAxis = Vector2.up;

    // Auto rotation while idle
    public bool autoRotateOnIdle = false;

    // Time in seconds to consider to be idle
    public float idleTimeout = 0f;

    // Rotation speed in degrees per second while idle
    public float autoRotationSpeed = 0f;

    /* ------- Private members ---------*/

    private bool isPressed = false;
    private float idleTimer = 0f;

    public void SetTarget(Transform t)
    {
        target = t;
    }

    public void ResetIdleTimeout()
    {
        idleTimer = 0f;
    }

    void Start()
    {
        idleTimer = -1;
    }

    void OnPress(bool isPressed)
    {
        idleTimer = 0f;
        this.isPressed = isPressed;
    }

    void OnDrag(Vector2 delta)
    {
        idleTimer = 0f;
        float rotationAngle = ROTATION_FACTOR * Vector2.Dot(delta, dragDirection);
        target.RotateAround(rotationPoint.position, rotationAxis, rotationAngle);
    }

    // Used for idle timeout
    void Update()
    {
        if (idleTimer >= idleTimeout)
        {
            if (autoRotateOnIdle && !isPressed)
            {
                float rotationAngle = autoRotationSpeed * Time.deltaTime;
                target.RotateAround(rotationPoint.position, rotationAxis, rotationAngle);
            }
        }
        else if (idleTimer >= 0)
            idleTimer += Time.deltaTime;

    }
}
