using UnityEngine;

/// <summary>
/// Moves a Vector2 smoothly towards a target (Mathf.SmoothDamp on each component), keeping the velocity between steps.
/// </summary>
public class SmoothDampVector2
{
	private readonly float threshold;
	private readonly float smoothTime;
	private readonly float maxSpeed;
	private readonly bool isAngle;

	private Vector2 current;
	private Vector2 target;
	private Vector2 velocity;

	/// <param name="threshold">Distance from the target under which the damping is finished.</param>
	/// <param name="smoothTime">Approximate time to reach the target.</param>
	/// <param name="maxSpeed">Maximum speed.</param>
	/// <param name="isAngle">The components are angles in degrees, damped along the shortest way.</param>
	public SmoothDampVector2(float threshold, float smoothTime, float maxSpeed, bool isAngle)
	{
		this.threshold = threshold;
		this.smoothTime = smoothTime;
		this.maxSpeed = maxSpeed;
		this.isAngle = isAngle;
	}

	public void SetTarget(Vector2 target)
	{
		this.target = target;
	}

	public void SetCurrent(Vector2 current)
	{
		this.current = current;
	}

	public void ResetVelocity()
	{
		velocity = Vector2.zero;
	}

	public bool IsFinished()
	{
		Vector2 delta = isAngle
			? new Vector2(Mathf.DeltaAngle(current.x, target.x), Mathf.DeltaAngle(current.y, target.y))
			: target - current;
		return delta.magnitude <= threshold;
	}

	/// <summary>
	/// Advances the value by deltaTime seconds (by Time.deltaTime when negative) and returns it.
	/// </summary>
	public Vector2 Step(float deltaTime = -1)
	{
		if (deltaTime < 0)
		{
			deltaTime = Time.deltaTime;
		}

		current.x = Damp(current.x, target.x, ref velocity.x, deltaTime);
		current.y = Damp(current.y, target.y, ref velocity.y, deltaTime);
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
