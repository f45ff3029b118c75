/*
 * Animates the _RimFactor of the owning enemy's materials along a looping curve while a frenzy
 * ramp texture is applied. When asked to end, it finishes the current loop, then restores each
 * material's original rim factor and clears the ramp.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrenzyFx : MonoBehaviour {

	public Texture2D[] frenzyRamps;
	
	public float animationTime = 2;
	public AnimationCurve animationCurve;

	List<Material> materials;
	List<float> baseRimFactor;

	private float timer;

	private bool disableAfterThisIteration;
	
	

	void Start () {
	
		materials = new List<Material>();
		baseRimFactor = new List<float>();
		
		foreach(Renderer renderer in GetComponent<LWEnemy>().Renderers) {
			
			// Reading renderer.material gives each renderer its own material instance, so these
			// changes do not reach other objects that share the material.
			Material material = renderer.material;
			if (material.HasProperty("_RimFactor")) {
				materials.Add(material);
				baseRimFactor.Add(material.GetFloat("_RimFactor"));
			}
		}
		
		enabled = false;
		disableAfterThisIteration = false;
		timer = 0;
		
	}
	
	void Update () {
	
		// timer / animationTime feeds the curve values from 0 to 1 on each loop; for example, with
		// a 2 second loop, 1.5 seconds in reads the curve at 0.75.
		float value = animationCurve.Evaluate(timer / animationTime);
		
		foreach(Material material in materials) {
			material.SetFloat("_RimFactor", value);
		}
		timer += Time.deltaTime;
		
		if (timer >= animationTime) {
			if (disableAfterThisIteration) {
				enabled = false;
				
				//Reset shader parameters
				int index = 0;
				foreach(Material material in materials) {
					material.SetTexture("_RimRamp", null);
					material.SetFloat("_RimFactor", baseRimFactor[index++]);
				}
				
			} else {
				// Subtracting instead of zeroing keeps the overshoot, so successive loops do not
				// drift.
				timer -= animationTime;
			}
			
		}
	}
	
	public void StartFrenzyFx(int index = 0) {
	
		enabled = true;
		disableAfterThisIteration = false;
		
		timer = 0;
		float value = animationCurve.Evaluate(0);
		
		foreach(Material material in materials) {
			material.SetTexture("_RimRamp", frenzyRamps[index]);
			material.SetFloat("_RimFactor", value);
		}
	}
	
	public void EndFrenzyFx() {
	
		// Only sets a flag; Update stops the effect and restores the materials at the end of the
		// current loop.
		disableAfterThisIteration = true;
		
	}
}
