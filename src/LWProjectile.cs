/*
 * Base component for a visible shot that stays inert until it is fired. Awake caches the
 * transform, stops per-frame updates, hides the renderer and records the rotation set on the
 * object. Shoot copies the ShotDescriptor's target, success chance, delay and explosive flag, aims
 * from startPoint toward endPoint, parents the shot under the combat locator, and re-enables and
 * shows it. Subclasses move the shot and call hitCollisionCallback.
 */
using System;

public abstract class LWProjectile : UnityEngine.MonoBehaviour
{
	protected LWProjectile()
	{
	}

	public bool oneShot;

	public UnityEngine.Renderer rendererComponent;

	protected UnityEngine.Transform transformComponent;

	protected UnityEngine.Vector3 direction;

	protected UnityEngine.Vector3 startPoint;

	protected UnityEngine.Vector3 endPoint;

	protected float delay;

	protected bool isExplosive;

	protected float successPercentage;

	protected LWFighter target;

	protected ProjectileEvent hitCollisionCallback;

	private UnityEngine.Quaternion originalRotation;

	protected void Awake()
	{
		this.transformComponent = base.transform;
		base.enabled = false;
		this.Hide();
		// Kept so that each Shoot can reapply it as an offset on top of the aim direction.
		this.originalRotation = base.transform.rotation;
	}

	public virtual void Shoot(ShotDescriptor descriptor, UnityEngine.Vector3 startPoint, UnityEngine.Vector3 endPoint, ProjectileEvent hitCollisionCallback)
	{
		this.target = descriptor.target;
		this.successPercentage = descriptor.successPercentage;
		this.delay = descriptor.delay;
		this.isExplosive = descriptor.isExplosive;
		this.hitCollisionCallback = hitCollisionCallback;
		this.startPoint = startPoint;
		this.endPoint = endPoint;
		this.direction = UnityEngine.Vector3.Normalize(endPoint - startPoint);
		this.transformComponent.parent = LWArenaManager.combatManager.CombatLocator;
		// Resetting to identity first stops rotations from earlier shots from piling up. Forward
		// then points along the flight path, and the stored rotation is added in local space.
		base.transform.rotation = UnityEngine.Quaternion.identity;
		base.transform.forward = this.direction;
		base.transform.Rotate(this.originalRotation.eulerAngles);
		this.transformComponent.position = startPoint;
		base.enabled = true;
		this.Show();
	}

	public void Show()
	{
		this.rendererComponent.enabled = true;
	}

	public void Hide()
	{
		this.rendererComponent.enabled = false;
	}

	public float SuccessPercentage
	{
		get
		{
			return this.successPercentage;
		}
	}

	public bool IsExplosive
	{
		get
		{
			return this.isExplosive;
		}
	}

	public LWFighter Target
	{
		get
		{
			return this.target;
		}
	}
}
