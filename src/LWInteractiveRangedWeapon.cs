/*
 * Extends the interactive weapon to fire a batch of shots. Start creates one projectile instance
 * and one reusable descriptor per shoot point. Callers queue shots with AddShotDescriptor and can
 * call PrepareShoot to show the weapon or start its shooting clip. Shoot then fires each queued
 * shot from the matching shoot point and resets the count. Non-shooting weapons keep their
 * renderer hidden except between PrepareShoot and Shoot.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ShotDescriptor
{
	public LWFighter target;
	public float successPercentage;
	public float delay;
	public bool isExplosive;
}

[RequireComponent(typeof(Animation))]
public class LWInteractiveRangedWeapon : LWInteractiveWeapon 
{
	public Transform[] shootPoints;
	public LWProjectile projectilePrefab;
	public AnimationClip idleClip;
	public AnimationClip shootingClip;
	public bool shootingWeapon = false;
	public Vector3 scaleOnIdle = Vector3.one;

	/// <summary>
	/// Static, so subscribers hear every ranged weapon; each call passes only the projectiles fired
	/// in that volley.
	/// </summary>
	public static event ShootEvent OnShoot;

	private int numShots;
	private ShotDescriptor[] shotDescriptors;
	private LWProjectile[] projectiles;
	
	protected override void Awake()
	{
		base.Awake();
		
		// Clips are registered under their own names, which Play looks up later.
		if (idleClip != null) { animation.AddClip(idleClip, idleClip.name); }
		if (shootingClip != null) { animation.AddClip(shootingClip, shootingClip.name); }
		
		// Let's hide the arrow for now
		if (!shootingWeapon)
		{
			rendererComponent.enabled = false;	
		}
	}
	
	protected override void Start()
	{
		base.Start();
		
		if (shootingWeapon && idleClip != null)
		{
			PlayIdle();
		}
		
		// The array's element type is LWLineTraveller, so every instantiated projectile must be of
		// that type to be stored.
		projectiles = new LWLineTraveller[shootPoints.Length];
		shotDescriptors = new ShotDescriptor[shootPoints.Length];

		for (int i = 0; i < projectiles.Length; i++)
		{
			projectiles[i] = Instantiate(projectilePrefab) as LWProjectile;
		}
		
		for (int i = 0; i < shotDescriptors.Length; i++)
		{
			shotDescriptors[i] = new ShotDescriptor();	
		}
	}
	
	/// <summary>
	/// Shots fill slots in call order; more calls than shoot points before Shoot run past the end
	/// of the descriptor array and throw.
	/// </summary>
	public void AddShotDescriptor(LWFighter target, float successPercentage, float delay, bool isExplosive)
	{
		numShots++;
		int shotIndex = numShots - 1;
		shotDescriptors[shotIndex].target = target;
		shotDescriptors[shotIndex].successPercentage = successPercentage;
		shotDescriptors[shotIndex].delay = delay;
		shotDescriptors[shotIndex].isExplosive = isExplosive;
	}
	
	public void PrepareShoot()
	{
		if (shootingWeapon) 
		{ 
			transform.localScale = new Vector3(1, 1, 1);
			if (shootingClip != null) { animation.Play(shootingClip.name); }
		}
		else
		{
			rendererComponent.enabled = true;
		}
	}
	
	public void Shoot(ProjectileEvent hitCollisionCallback)
	{
		// Let's hide the arrow for now
		if (!shootingWeapon)
		{
			rendererComponent.enabled = false;	
		}

		for (int i = 0; i < numShots; i++)
		{
			ShotDescriptor shotDescriptor = shotDescriptors[i];
			
			Vector3 targetPosition = shotDescriptor.target.headTransform.position;
			// Only a success percentage of exactly 0 scatters the aim, offsetting the head
			// position by 0 to 0.5 units on both x and y.
			if (shotDescriptor.successPercentage == 0)
			{
				targetPosition += new Vector3(Random.value, Random.value, 0) * 0.5f;
			}

			
			// Shot i always uses projectile i and shoot point i.
			projectiles[i].Shoot(shotDescriptor, shootPoints[i].position, targetPosition, hitCollisionCallback);
		}

		if (OnShoot != null)
		{
			// A trimmed copy is passed so listeners see only this volley, not unused slots.
			LWProjectile[] projectilesCopy = new LWProjectile[numShots];
			for (int i = 0; i < numShots; i++)
			{
				projectilesCopy[i] = projectiles[i];
			}

			OnShoot(projectilesCopy);
		}

		// The next volley starts filling from slot 0; descriptors are reused and overwritten, not
		// cleared.
		numShots = 0;
	}

	private void PlayIdle()
	{
		transform.localScale = scaleOnIdle;
		animation.Play(idleClip.name);
		// Sample then Stop applies the idle clip's pose once and leaves the clip not playing.
		animation.Sample();
		animation.Stop();
	}
	
	public void Unset()
	{
		if (shootingWeapon)
		{
			if (idleClip != null) { PlayIdle(); }
		}
		else
		{
			// Let's hide the arrow for now
			rendererComponent.enabled = false;	
		}
	}
}
