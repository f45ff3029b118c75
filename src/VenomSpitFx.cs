/*
 * Flies a projectile from the attacking enemy's head toward the player over the given seconds. The
 * trajectory curve shapes its height, while x and z move in straight lines. Shoot sets it up and
 * enables it, and Update calls OnHit once the hit is due.
 */
using UnityEngine;

public class VenomSpitFx : MonoBehaviour {
	
	public AnimationCurve trajectory;
	private Vector3 startPosition;
	private Vector3 endPosition;
	
	public float offset = -0.5f;
	public float seconds = 2f;
	private float timer;
	
	[HideInInspector]
	public System.Action OnHit;
	
	// Use this for initialization
	void Awake() {
		enabled = false;
	}
		
	public void Shoot()
	{
		startPosition = LWArenaManager.combatManager.GetAttackingEnemy().headTransform.position;
		endPosition = LWArenaManager.combatManager.GetPlayer().transform.position;
		// With the default offset of -0.5, the end point sits half a unit behind the player along
		// their facing direction.
		endPosition = endPosition + LWArenaManager.combatManager.GetPlayer().transform.forward*offset;
		
		timer = 0;
		enabled = true;
		transform.position = startPosition;
		transform.localRotation = Quaternion.identity;
	}

	private void Hit()
	{		
		timer = 0;
		enabled = false;
		OnHit();
	}
	
	// Update is called once per frame
	void Update () 
	{
		timer += Time.deltaTime;
		// Clamping lets timer equal seconds exactly, which the end check below relies on.
		timer = Mathf.Min( timer, seconds );
		
		float factor = timer / seconds;
		
		float x = Mathf.Lerp( startPosition.x, endPosition.x, factor );
		float y = Mathf.Lerp( startPosition.y, endPosition.y, trajectory.Evaluate(factor) );
		float z = Mathf.Lerp( startPosition.z, endPosition.z, factor );
		
		transform.position = new Vector3(x,y,z);
		
		// Example: with seconds 2, a player who is not dodging is hit at 1.2 seconds; Hit disables
		// the component, so the end check is reached only when the player dodges.
		if( timer >= ( seconds * 0.6f ) )
		{
			if( LWArenaManager.combatManager.GetPlayer().skirmishData.defenseData.responseType != AttackResponseType.DODGE )
			{
				Hit();
			}
		}
		if( timer == seconds ) // this means we're at the target
		{
			Hit();
		}
	}
}
