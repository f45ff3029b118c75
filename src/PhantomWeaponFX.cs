/*
 * Gives a weapon a phantom look by swapping the shader of its first non-particle material on
 * Start. RemoveEffect animates the color alpha, then restores the original shader and color and
 * removes this component.
 */
using UnityEngine;

public class PhantomWeaponFX : MonoBehaviour
{
	private Material weaponMaterial;
	private Shader originalShader;
	private Color originalColor;
	
	void Start () 
	{
		Renderer[] renderers = GetComponentsInChildren<Renderer>();
		foreach( Renderer rend in renderers )
		{
			// Only the first renderer without a ParticleSystem is used, and the loop breaks right
			// after it.
			if (rend.GetComponent<ParticleSystem>() == null)
			{
				weaponMaterial = rend.material;
				// A material lacking _Color falls back to white, which is the color restored
				// later.
				if (rend.material.HasProperty( "_Color" )) 
				{
					originalColor = rend.material.color;
				}
				else
				{
					originalColor = Color.white;
				}
				break;
			}
		}
		
		originalShader = weaponMaterial.shader;
		weaponMaterial.shader = Resources.Load<Shader>("Combat/ItemRampShaderPhantom");
	}

	public void RemoveEffect()
	{
		// On an inactive object, no animation is started and the effect stays in place.
		if(!gameObject.activeSelf)
		{			
			return;
		}
		
		TimeManager.AnimateValueRealTime(this,0.5f,true, t => {
			weaponMaterial.color = new Color(1,1,1,t);
		},
		()=> {
			weaponMaterial.shader = originalShader;
			TimeManager.AnimateValueRealTime(this,0.5f,true, t => {
				weaponMaterial.color = new Color(originalColor.r,originalColor.g,originalColor.b,originalColor.a);
			},
			()=> {
				Destroy(this);
			}, null);			
		}, null);
	}

}
