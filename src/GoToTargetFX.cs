/*
 * Flies this object from the cast locator's position toward a target over `time` seconds, using
 * curves to shape both its progress and its sideways and vertical drift, then stops the graphics
 * and disables itself. Start must run before Play, because Play reads the castLocator that Start
 * caches.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoToTargetFX : MonoBehaviour
{
	public float time;
	public AnimationCurve velocity;
	public AnimationCurve horizontalOffset;
	public AnimationCurve verticalOffset;
	public string targetLocator;
	
	private List<ParticleSystem> particleSystems;
	private Vector3 startPosition;
	private Transform target;
	private Transform castLocator;
	private float t = 0;
	private float alpha = 0;
	
	public Transform gfxTransform;
	
	private void Start()
	{
		particleSystems = new List<ParticleSystem>();
		particleSystems.AddRange(GetComponents<ParticleSystem>());
		particleSystems.AddRange(GetComponentsInChildren<ParticleSystem>());
        // The original parent is kept as the launch point, since Play detaches gfxTransform.
        castLocator = gfxTransform.parent;
		enabled = false;	
	}
	
	public void Play(Transform target)
	{
        gfxTransform.parent = null;
		this.target = target;
		
        startPosition = castLocator.position;
        transform.position = startPosition;

        transform.LookAt(target);
		
		t = 0;
		enabled = true;
	}
	
	private void Update()
	{
		if (enabled)
		{
			// For example, with time 2 and t 1 the curves get 0.5.
			alpha = t/time;
            // The target's position is read every frame, so a moving target is followed.
            transform.position = Vector3.Lerp(startPosition, target.position, velocity.Evaluate(alpha));
	       
	        float xOffset = horizontalOffset.Evaluate(alpha);
	        float yOffset = verticalOffset.Evaluate(alpha);
			// These offsets are along world x and y, not relative to the flight direction.
			transform.position += new Vector3(xOffset, yOffset, 0f);
			t += Time.deltaTime;
	        if (t > time)
	        {
				gfxTransform.GetComponent<LWGfx>().StopAll();
	            enabled = false;
	        }
		}
	}
}
