/*
 * Makes this object trail the active combat camera each frame, snapping to it on the first
 * LateUpdate and smoothing both position and a look-at point with a 0.25 second damping time
 * afterwards.
 */
using UnityEngine;

public class LWCombatListener : MonoBehaviour
{
	#region static
	private static LWCombatListener instance;

	public static LWCombatListener Instance { get { return instance; } }
	#endregion

	bool isInializated = false;
	Vector3 posVelocity = Vector3.zero;
	Vector3 latVelocity = Vector3.zero;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		instance = null;
	}

	private void LateUpdate()
	{
		Transform activeCamera = LWArenaManager.cameraManager.CurrentCamera.transform;
		Vector3 targetPos = activeCamera.position;
		// Aiming at a point 2 units ahead lets the direction be damped with SmoothDamp just like a
		// position.
		Vector3 targetLat = targetPos + activeCamera.forward * 2.0f;
		Transform listenerTransform = transform;
		Vector3 listenerPos = listenerTransform.position;
		Vector3 listenerLat = listenerPos + listenerTransform.forward * 2.0f;

		// The first frame snaps to the camera so the damping does not sweep in from wherever this
		// object started.
		if( isInializated )
		{
			listenerTransform.position = Vector3.SmoothDamp( listenerPos, targetPos, ref posVelocity, 0.25f );
			Vector3 lat = Vector3.SmoothDamp( listenerLat, targetLat, ref latVelocity, 0.25f );
			// Builds an up vector from the damped point and world up so that LookAt has a
			// consistent roll.
			Vector3 right = Vector3.Cross( lat, Vector3.up );
			Vector3 up = Vector3.Cross( right, lat );
			listenerTransform.LookAt( lat, up );
		}
		else
		{
			listenerTransform.position = activeCamera.position;
			listenerTransform.rotation = activeCamera.rotation;
			isInializated = true;
		}
	}
}
