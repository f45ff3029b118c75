/*
 * Shows a brief slash mark. Flash places it, sets a roll from the slash direction and enables the
 * component. LateUpdate then fades the tint from white to black over half a second and keeps the
 * mark facing the current camera. It optionally shrinks the mark toward a fifth of its size, and
 * disables itself once the fade is done.
 */
using UnityEngine;

public class SlashSeam : MonoBehaviour 
{
	public Renderer slashRenderer;
	public float scaleDownSpeed;
	
	private Transform objTransform;
	private Material material;
	private float fadeAmount;
	private float roll;
	private Vector3 startScale;
	private Vector3 endScale;
	private float scaleAmount;
	
	void Awake()
	{
		objTransform = transform;
		material = slashRenderer.material;
		material.SetColor("_TintColor",Color.black);
		startScale = objTransform.localScale;
		// endScale is 20% of the starting scale.
		endScale = Vector3.Scale( startScale, new Vector3(0.2f,0.2f,0.2f) );
		// Stays idle until Flash enables it.
		enabled = false;
	}
	
	void LateUpdate()
	{
		if ( fadeAmount < 1 )
		{
			// A rate of 2 per second means the fade completes in 0.5 seconds.
			fadeAmount = Mathf.Min( 1, fadeAmount + Time.deltaTime * 2 );
			material.SetColor("_TintColor", Color.white*(1-fadeAmount) );
			// LookAt resets the rotation every frame, so the roll has to be reapplied after it.
			objTransform.LookAt( LWArenaManager.cameraManager.CurrentCamera.transform.position, Vector3.up );
			objTransform.Rotate( Vector3.forward, roll );
			
			if( scaleDownSpeed != 0 )
			{
				scaleAmount = Mathf.Min( 1, scaleAmount + Time.deltaTime * scaleDownSpeed );

				objTransform.localScale = Vector3.Lerp( startScale, endScale, scaleAmount );
			}
		}
		else
			enabled = false;
	}
	
	public void Flash( Vector3 position, Vector3 startPoint, Vector3 endPoint )
	{
		objTransform.position = position;
		objTransform.localScale = startScale;
		
		Vector3 direction = Vector3.Normalize(endPoint - startPoint);
		// Forcing y upward keeps the angle within 0..90 degrees, so a slash drawn in either
		// direction gets the same roll; a horizontal slash gives 90 and a vertical one 0.
		direction.y = Mathf.Abs(direction.y);
		roll = 57.29578f * Mathf.Acos(Vector3.Dot(direction, Vector3.up));		
		fadeAmount = 0;
		scaleAmount = 0;
		enabled = true;
	}
}
