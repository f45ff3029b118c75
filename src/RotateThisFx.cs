/*
 * Each frame, rotates the object by the given degrees per second about each axis, in local or
 * world space as chosen by local.
 */
using UnityEngine;

public class RotateThisFx : MonoBehaviour 
{
	public float rotationSpeedX;
	public float rotationSpeedY;
	public float rotationSpeedZ;
	
	public bool local = true;
	
	void Update()
	{
		transform.Rotate( new Vector3( rotationSpeedX, rotationSpeedY, rotationSpeedZ ) * Time.deltaTime, local ? Space.Self : Space.World );
	}
}
