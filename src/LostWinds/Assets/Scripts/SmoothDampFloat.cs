using UnityEngine;

/// <summary>
/// Moves a value smoothly towards a target (Mathf.SmoothDamp), keeping the velocity between steps.
/// </summary>
public class SmoothDampFloat
{
	private readonly float threshold;
	private readonly float smoothTime;
	private readonly float maxSpeed;
	private readonly bool isAngle;

	private float current;
	private float target;
	private float velocity;

	/// <param name="threshold">Distance from the target under which the damping is finished.</param>
	/// <param name="smoothTime">Approximate time to reach the target.</param>
	/// <param name="maxSpeed">Maximum speed.</param>
	/// <param name="isAngle">The value is an angle in degrees, damped along the shortest way.</param>
	public SmoothDampFloat(float threshold, float smoothTime, float maxSpeed, bool isAngle)
	{
		this.threshold = threshold;
		this.smoothTime = smoothTime;
		this.maxSpeed = maxSpeed;
		this.isAngle = isAngle;
	}

	public void SetTarget(float target)
	{
		this.target = target;
	}

	public void SetCurrent(float current)
	{
		this.current = current;
	}

	public bool IsFinished()
	{
		float delta = isAngle ? Mathf.DeltaAngle(current, target) : target - current;
		return Mathf.Abs(delta) <= threshold;
	}

	/// <summary>
	/// Advances the value by deltaTime seconds (by Time.deltaTime when negative) and returns it.
	/// </summary>
	public float Step(float deltaTime = -1)
	{
		if (deltaTime < 0)
		{
			deltaTime = Time.deltaTime;
		}

		if (isAngle)
		{
			current = Mathf.SmoothDampAngle(current, target, ref velocity, smoothTime, maxSpeed, deltaTime);
		}
		else
		{
			current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime, maxSpeed, deltaTime);
		}
		return current;
	}
}
