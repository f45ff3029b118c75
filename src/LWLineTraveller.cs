/*
 * Moves a projectile in a straight line once its delay has passed, and reports a hit when it comes
 * within hitDistance of the end point or passes it.
 */
using UnityEngine;

public class LWLineTraveller : LWProjectile 
{
	public float speed;
	public float hitDistance;

	private float hitDistanceSq;
	private float timer;

	void Awake()
	{
		base.Awake();

		// Squared once so Update can compare without a square root.
		hitDistanceSq = hitDistance * hitDistance;
	}
	
	void Update() 
	{
		timer += Time.deltaTime;

		if (timer >= delay)
		{
			transformComponent.position += direction * speed * Time.deltaTime;

			// The dot product becomes non-positive once the end point is passed, so an overshoot
			// still hits.
			if (Vector3.SqrMagnitude(endPoint - transformComponent.position) < hitDistanceSq || 
			    Vector3.Dot(endPoint - transformComponent.position, direction) <= 0)
			{
				Hit();
			}
		}
	}
	
	private void Hit()
	{
		timer = 0;
		hitCollisionCallback(this);
			
		if (oneShot)
		{
			Destroy(gameObject);
		}
		else
		{
			transform.parent = target.transform;
			enabled = false;
			Hide();
		}
	}
}
