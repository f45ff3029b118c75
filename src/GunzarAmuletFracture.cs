/*
 * Plays a one-shot crack effect. StartAnimation turns on a dedicated camera and drives the shader
 * value _Crack from a curve on every child renderer. When the animation finishes, it turns the
 * camera off again.
 */
using UnityEngine;

public class GunzarAmuletFracture : MonoBehaviour {
	
	public float duration;
	public AnimationCurve crackCurve;
	public Camera fractureCamera;
	
	void Awake () {
		fractureCamera.enabled = false;
	}
	
	public void StartAnimation()
	{
		fractureCamera.enabled = true;
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		TimeManager.AnimateValueRealTime( this, duration, false , t =>{
			// The one block is reused on every step, and Clear drops the previous value so only
			// the current crack amount is sent.
			block.Clear();
			block.AddFloat( "_Crack",  crackCurve.Evaluate(t) );
			foreach(Renderer rend in GetComponentsInChildren<Renderer>() )
			{
				rend.SetPropertyBlock( block );
			}
		},
		()=>{
			fractureCamera.enabled = false;
		}, null);
	}
}
