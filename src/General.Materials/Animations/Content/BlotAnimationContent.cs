/*
 * Copies the public threshold into a named float on each listed material while intro and exit
 * update, then pins it at 1 when the intro finishes and at 0 when the exit finishes.
 */
using UnityEngine;

public class BlotAnimationContent : ContentAnimation
{
	public float threshold;
	public Material[] materials;
	public string propertyName = "_BlotLevel";
	
	#region Intro cycle
	void Update_Intro()
	{
		foreach(Material material in materials)
		{
			material.SetFloat(propertyName, threshold);
		}
	}
	
	void Finalize_Intro()
	{
		foreach(Material material in materials)
		{
			material.SetFloat(propertyName, 1f);
		}
	}
	#endregion
	
	#region ExitNOW cycle
	void Update_Exit()
	{
		foreach(Material material in materials)
		{
			material.SetFloat(propertyName, threshold);
		}
	}
	
	void Finalize_Exit()
	{
		foreach(Material material in materials)
		{
			material.SetFloat(propertyName, 0f);
		}
	}
	#endregion
}
