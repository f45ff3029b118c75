/*
 * Holds a public emission value and keeps the two materials passed to Init in private fields.
 */
using UnityEngine;

public class LoneWolfFX : MonoBehaviour
{
	public float weaponSkillEmission = 1f;

	private Material bodyMaterial;
	private Material swordOfTheSunMaterial;

	/// <summary>
	/// Until Init runs, both material fields stay null.
	/// </summary>
	public void Init(Material bodyMaterial, Material swordOfTheSunMaterial)
	{
		this.bodyMaterial = bodyMaterial;
		this.swordOfTheSunMaterial = swordOfTheSunMaterial;
	}
}
