using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blot animation of the map scroll page; the materials of the map prefab shown in the page
/// are added to the ones of the page.
/// </summary>
public class MapContentAnimation : BlotAnimationContent
{
	public void AddMaterials(Material[] newMaterials)
	{
		List<Material> allMaterials = new List<Material>(materials);
		allMaterials.AddRange(newMaterials);
		materials = allMaterials.ToArray();
	}
}
