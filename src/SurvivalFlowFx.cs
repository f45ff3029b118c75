/*
 * Moves an effect from a source to a target transform along a timing curve. Init stores the
 * endpoints and callbacks and arms the effect. StartFollow snaps to the source, runs the attached
 * LWGfx, fires onFlowStarted and enables Update. Update lerps toward the target and fires
 * onTargetReached once it is close enough. After arrival the state resets, so Init must be called
 * again before another StartFollow works.
 */
using UnityEngine;

public class SurvivalFlowFx : MonoBehaviour {
	
	private enum SurvivalFlowFxState {
		UNDEFINED,
		WAITING,
		FOLLOWING
	}
	
	private Transform source;
	private Transform target;
	
	public float waitingTime;
	public AnimationCurve followingCurve;
	
	private System.Action onTargetReached;
	private System.Action onFlowStarted;
	
	private float timer;
	private SurvivalFlowFxState state;
	
	void Awake() {
		// Stays disabled until StartFollow turns it on.
		enabled = false;
		state = SurvivalFlowFxState.UNDEFINED;
	}

	public void Init( Transform source, Transform target, System.Action onTargetReached, System.Action onFlowStarted)
	{
		this.source = source;
		this.target = target;
		this.onTargetReached = onTargetReached;
		this.onFlowStarted = onFlowStarted;
		
		state = SurvivalFlowFxState.WAITING;
	}
	
	public void StartFollow()
	{
		// Does nothing unless Init has armed the effect since the last arrival.
		if( state == SurvivalFlowFxState.WAITING )
		{
			timer = 0;
			transform.position = source.position;
			state = SurvivalFlowFxState.FOLLOWING;
			GetComponent<LWGfx>().Execute();
			onFlowStarted();
			enabled = true;
		}	
	}
	
	void Update () 
	{
		switch(state)
		{
			case SurvivalFlowFxState.FOLLOWING:
				timer += Time.deltaTime;
				// The curve maps elapsed seconds to a blend factor; both endpoints are read again
				// each frame, so moving transforms are tracked.
				transform.position = Vector3.Lerp( source.position, target.position, followingCurve.Evaluate( timer ) );
				// A squared distance under 0.1 means within about 0.32 units of the target.
				if( ( transform.position - target.position ).sqrMagnitude < 0.1f ) // 0,1
				{ // we're at destination
					if( onTargetReached != null ) 
						onTargetReached();
					enabled = false;
					state = SurvivalFlowFxState.UNDEFINED;
				}
			break;
		}
	}
}
