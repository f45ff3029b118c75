/*
 * Object that is lifted and hurled at a target. ActivateAndThrow moves it from INACTIVE to
 * FLOATING, and Update raises it along floatingCurve while shaking it. It then turns THROWN, turns
 * on physics and pushes the object toward targetPosition. Once it passes that point it snaps
 * there, notifies the thrower, spawns debris, plays cues and destroys itself. Linked throwables
 * start together. thrower and targetPosition must be set before the throw, and floatingCurve needs
 * at least one key.
 */
using System;
using UnityEngine;

public class LWTelekinesisThrowable : MonoBehaviour
{
	public bool HasLinkedThrowable(LWTelekinesisThrowable throwable)
	{
		foreach (LWTelekinesisThrowable linked in this.linkedThrowables)
		{
			if (linked == throwable)
			{
				return true;
			}
		}
		return false;
	}

	public Vector3 TargetPosition
	{
		set
		{
			this.targetPosition = value;
		}
	}

	public Transform SelectorTransform
	{
		get
		{
			return this.selectorTransform;
		}
	}

	public void ComputeSelectorTransform()
	{
		if (this.linkedThrowables.Length > 0)
		{
			GameObject selectorObject = new GameObject("TelekinesisGroupSelector");
			this.selectorTransform = selectorObject.transform;
			this.selectorTransform.position = base.transform.position;
			foreach (LWTelekinesisThrowable linked in this.linkedThrowables)
			{
				// A running midpoint rather than a mean, so later links weigh more: this object at
				// x 0 with links at 2 and 4 gives 1 and then 2.5.
				this.selectorTransform.position = (this.selectorTransform.position + linked.transform.position) * 0.5f;
			}
		}
		else
		{
			// With no links, the object's own transform serves as the selector. Until this method
			// runs, the selector is null.
			this.selectorTransform = base.transform;
		}
	}

	public BuffId Debuff
	{
		get
		{
			return this.debuff;
		}
	}

	public float DebuffProbability
	{
		get
		{
			return this.debuffProbability;
		}
	}

	private void Awake()
	{
		this.state = LWTelekinesisThrowable.LKWTelekinesisThrowableState.INACTIVE;
		this.transformComponent = base.transform;
		this.selectorTransform = null;
	}

	private void OnDestroy()
	{
		if (this.soundBank != null)
		{
			this.soundBank.RemoveFromAudioChannelAndDispose();
		}
	}

	private void Start()
	{
		// The float phase lasts until the time of the curve's last key.
		this.fadeSeconds = this.floatingCurve.keys[this.floatingCurve.keys.Length - 1].time;
		if (this.soundBankDesc != null)
		{
			this.soundBank = new SoundBank();
			this.soundBank.LoadCues(this.soundBankDesc, base.transform);
		}
	}

	private void Update()
	{
		switch (this.state)
		{
		case LWTelekinesisThrowable.LKWTelekinesisThrowableState.INACTIVE:
			break;
		case LWTelekinesisThrowable.LKWTelekinesisThrowableState.FLOATING:
			if (this.currentTime < this.fadeSeconds)
			{
				this.currentTime = Mathf.Min(this.fadeSeconds, this.currentTime + Time.deltaTime);
				// Rotate is applied every frame, so the shake accumulates. Its per-frame amount
				// swings with a sine and ramps up with float progress: halfway through, with
				// vibrationScale 0.5, it peaks at 0.25 degrees per frame.
				this.shakeAmount = this.vibrationScale * Mathf.Sin(Time.timeSinceLevelLoad * this.vibrationFrequency);
				this.shakeAmount *= this.currentTime / this.fadeSeconds;
				this.transformComponent.Rotate(this.shakeAmount, this.shakeAmount, -this.shakeAmount);
				this.transformComponent.position = Vector3.Lerp(this.startPosition, this.floatPosition, this.floatingCurve.Evaluate(this.currentTime));
			}
			else
			{
				this.state = LWTelekinesisThrowable.LKWTelekinesisThrowableState.THROWN;
				this.rigidbodyComponent.isKinematic = false;
				base.collider.enabled = false;
				// The direction is fixed from the position reached at this point, so
				// targetPosition must already be set.
				this.throwDirection = (this.targetPosition - this.transformComponent.position).normalized;
			}
			break;
		case LWTelekinesisThrowable.LKWTelekinesisThrowableState.THROWN:
			// An impulse is added every frame, so speed keeps growing. A hit is declared once the
			// vector to the target points against the throw direction, meaning the object has
			// reached or passed the target's plane.
			this.rigidbodyComponent.AddForce(this.throwDirection * this.force, ForceMode.Impulse);
			if (Vector3.Dot(this.targetPosition - this.transformComponent.position, this.throwDirection) <= 0f)
			{
				base.transform.position = this.targetPosition;
				this.state = LWTelekinesisThrowable.LKWTelekinesisThrowableState.DESTROYED;
				this.thrower.SendMessage("OnTelekinesisTargetHit", this);
				this.Explode();
			}
			break;
		case LWTelekinesisThrowable.LKWTelekinesisThrowableState.DESTROYED:
			break;
		}
	}

	protected void AddRigidbody()
	{
		if (this.rigidbodyComponent == null)
		{
			this.rigidbodyComponent = base.gameObject.AddComponent<Rigidbody>();
			this.rigidbodyComponent.collisionDetectionMode = CollisionDetectionMode.Continuous;
			this.rigidbodyComponent.isKinematic = true;
		}
	}

	protected void OnClick()
	{
	}

	public void OnThrowableSelected(object sender, EventArgs args)
	{
		this.thrower.SendMessage("OnTelekinesisObjectThrown", this);
		this.ActivateAndThrow();
	}

	public void ActivateAndThrow()
	{
		// Only an inactive throwable starts. The state changes before the links are visited, so
		// links that point back at each other stop instead of looping.
		if (this.state == LWTelekinesisThrowable.LKWTelekinesisThrowableState.INACTIVE)
		{
			this.state = LWTelekinesisThrowable.LKWTelekinesisThrowableState.FLOATING;
			this.currentTime = 0f;
			this.startPosition = this.transformComponent.position;
			this.floatPosition = this.startPosition;
			this.floatPosition.y = this.floatPosition.y + this.maxFloatHeight;
			// Kinematic with continuous collision detection, so the script controls the object
			// while it floats until the throw hands it to physics.
			this.AddRigidbody();
			if (this.linkedThrowables != null)
			{
				foreach (LWTelekinesisThrowable linked in this.linkedThrowables)
				{
					linked.ActivateAndThrow();
				}
			}
		}
	}

	private void Explode()
	{
		if (this.debrisExplosionPrefab != null)
		{
			LWDebrisExplosion explosion = UnityEngine.Object.Instantiate(this.debrisExplosionPrefab, base.transform.position, Quaternion.identity) as LWDebrisExplosion;
			// Negating x and z sends the debris back horizontally while keeping its vertical part.
			explosion.Fire(new Vector3(-this.throwDirection.x, this.throwDirection.y, -this.throwDirection.z));
		}
		if (this.soundBank != null)
		{
			this.soundBank.PlayCue("sfx_throwable_hit");
			if (this.debuff == BuffId.BURNING)
			{
				this.soundBank.PlayCue("sfx_throwable_burn");
			}
		}
		base.renderer.enabled = false;
		// The object is hidden at once but lives 1.5 s longer. Its sound bank, loaded on this
		// transform, is disposed in OnDestroy.
		UnityEngine.Object.Destroy(base.gameObject, 1.5f);
	}

	private LWTelekinesisThrowable.LKWTelekinesisThrowableState state;

	public AnimationCurve floatingCurve;

	public float force = 10f;

	public float damagePoints;

	public float criticProbability;

	public float heavyDamageProbability;

	public bool forceHeavyDamage;

	public float maxFloatHeight = 4f;

	public float vibrationFrequency = 5f;

	public float vibrationScale = 0.5f;

	public BuffId debuff;

	public float debuffProbability;

	public LWTelekinesisThrowable[] linkedThrowables;

	[HideInInspector]
	public GameObject thrower;

	public LWDebrisExplosion debrisExplosionPrefab;

	public SoundBankDesc soundBankDesc;

	private SoundBank soundBank;

	private Rigidbody rigidbodyComponent;

	private Transform transformComponent;

	private Transform selectorTransform;

	private Vector3 startPosition;

	private Vector3 floatPosition;

	private Vector3 throwDirection;

	private Vector3 targetPosition;

	private float currentTime;

	private float fadeSeconds;

	private float shakeAmount;

	private enum LKWTelekinesisThrowableState
	{
		INACTIVE,
		FLOATING,
		THROWN,
		DESTROYED
	}
}
