using UnityEngine;

/// <summary>
/// Moves a Vector3 smoothly towards a target (Mathf.SmoothDamp on each component), keeping the velocity between steps.
/// </summary>
public class SmoothDampVector3
{
	private readonly float threshold;
	private readonly float smoothTime;
	private readonly float maxSpeed;
	private readonly bool isAngle;

	private Vector3 current;
	private Vector3 target;
	private Vector3 velocity;

	/// <param name="threshold">Distance from the target under which the damping is finished.</param>
	/// <param name="smoothTime">Approximate time to reach the target.</param>
	/// <param name="maxSpeed">Maximum speed.</param>
	/// <param name="isAngle">The components are angles in degrees (Euler angles), damped along the shortest way.</param>
	public SmoothDampVector3(float threshold, float smoothTime, float maxSpeed, bool isAngle)
	{
		this.threshold = threshold;
		this.smoothTime = smoothTime;
		this.maxSpeed = maxSpeed;
		this.isAngle = isAngle;
	}

	public void SetTarget(Vector3 target)
	{
		this.target = target;
	}

	public void SetCurrent(Vector3 current)
	{
		this.current = current;
	}

	public bool IsFinished()
	{
		Vector3 delta = isAngle
			? new Vector3(Mathf.DeltaAngle(current.x, target.x), Mathf.DeltaAngle(current.y, target.y), Mathf.DeltaAngle(current.z, target.z))
			: target - current;
		return delta.magnitude <= threshold;
	}

	/// <summary>
	/// Advances the value by deltaTime seconds (by Time.deltaTime when negative) and returns it.
	/// </summary>
	public Vector3 Step(float deltaTime = -1)
	{
		if (deltaTime < 0)
		{
			deltaTime = Time.deltaTime;
		}

		current.x = Damp(current.x, target.x, ref velocity.x, deltaTime);
		current.y = Damp(current.y, target.y, ref velocity.y, deltaTime);
		current.z = Damp(current.z, target.z, ref velocity.z, deltaTime);
		return current;
	}

	private float Damp(float from, float to, ref float speed, float deltaTime)
	{
		if (isAngle)
		{
			return Mathf.SmoothDampAngle(from, to, ref speed, smoothTime, maxSpeed, deltaTime);
		}
		return Mathf.SmoothDamp(from, to, ref speed, smoothTime, maxSpeed, deltaTime);
	}
}
