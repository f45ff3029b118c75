/*
 * Sets the start color of every particle system under this object, as gathered once in Awake.
 */
using UnityEngine;

public class LWColorizeDrinkGfx : MonoBehaviour
{
	ParticleSystem[] particleSystems;
	// Use this for initialization
	void Awake ()
	{
		particleSystems = transform.GetComponentsInChildren<ParticleSystem>();
	}
	
	public void SetColor(Color color)
	{
		foreach (ParticleSystem particleSystem in particleSystems )
		{
			particleSystem.startColor = color;
		}
	}
}
