/*
 * Loads a material from a Resources path onto this object's renderer when asked, and clears the
 * renderer's shared material on destroy.
 */
using UnityEngine;

public class LWArmorMaterialLoader : MonoBehaviour {
	public string materialPath;
	
	public void LoadMaterial()
	{
		renderer.sharedMaterial = Resources.Load<Material>(materialPath);
	}
	
	public void OnDestroy()
	{
		if (renderer.sharedMaterial != null)
		{
			renderer.sharedMaterial = null;
		}
	}
}
