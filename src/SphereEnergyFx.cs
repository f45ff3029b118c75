/*
 * After StartGrowing, grows the particle system's start size until it reaches maxSize, then holds
 * it there. StartExploding turns the object toward the camera and raises the particles' start
 * speed.
 */
using UnityEngine;

public class SphereEnergyFx : MonoBehaviour {
	
	private enum SphereEnergyState{
		STANDING,
		GROWING,
		EXPLODING
	}
	
	private SphereEnergyState state;
	private ParticleSystem ps;
	public float maxSize;
	public float velocity;
	
	void Start () 
	{
		ps = particleSystem;
		ps.startSize = 1f;
		state = SphereEnergyState.STANDING;
	}
	
	public void StartGrowing()
	{
		state = SphereEnergyState.GROWING;
	}
	
	public void StartExploding()
	{
		state = SphereEnergyState.EXPLODING;
		transform.LookAt( LWArenaManager.cameraManager.CurrentCamera.transform );
		ps.startSpeed = 10;
	}
	
	void Update()
	{
		switch( state )
		{
			case SphereEnergyState.GROWING:
				// Example: velocity 2 adds 2 units of size per second, so growing from 1 to a
				// maxSize of 5 takes about two seconds.
				ps.startSize += Time.deltaTime*velocity;
				if( ps.startSize > maxSize ) 
				{
					ps.startSize = maxSize;
					state = SphereEnergyState.STANDING;
				}
			break;
				
			case SphereEnergyState.EXPLODING:
			break;
		}
		
	}
}
