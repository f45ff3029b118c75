/*
 * Shifts this object's material render queue by queueModifier once in Awake, on its own instance
 * of the material.
 */
using UnityEngine;

public class RenderQueueModifier : MonoBehaviour 
{
	public int queueModifier;
	
	void Awake()
	{
		renderer.material.renderQueue += queueModifier;
	}
}
