/*
 * Dissolves a set of renderers out and back in, using a colour fade and a cutoff fade that are
 * each timed by an animation curve. SetRenderers must be called before FadeOut or FadeIn. FadeOut
 * shifts the tint toward transitionColor, swaps in the replacement material, starts the particles,
 * then drives _Cutoff along its curve. FadeIn runs the same phases backwards and then restores the
 * saved shared materials. The state property goes to Done when a coroutine finishes; the component
 * itself stays disabled, since only coroutines drive it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class DissolveAnimator : MonoBehaviour {

	public enum State
	{
		NotStarted,
		Playing,
		Done
	}

	private State _state;
	private List<Renderer> renderers;
	public Material replacementMaterial;
	/// <summary>
	/// Built on the first fade that needs it and never rebuilt. It maps each renderer to the shared
	/// material it had before any swap, so FadeIn can put that material back.
	/// </summary>
	private Dictionary<Renderer, Material> originalMaterials;
	public Color transitionColor;
	public ParticleSystem dissolveParticles;
	public AnimationCurve ColorFadeCurve;
	public AnimationCurve fadeOutCurve;
	/// <summary>
	/// Phase durations, read from each curve's last key time whenever a fade starts.
	/// </summary>
	private float _colorFadeTime;
	private float _fadeOutTime;

	public State state
	{
		get
		{
			return this._state;
		}
	}

	public float fadeOutTime
	{
		get 
		{
			return this._fadeOutTime;
		}
	}

	public void SetRenderers(List<Renderer> enemyRenderers)
	{
		this.renderers = enemyRenderers;
	}

	// Use this for initialization
	void Awake ()
	{
		enabled = false;
		this._state = State.NotStarted;
		this.originalMaterials = null;
	}

	void OnDestory()
	{
		renderers = null;
	}

	public void FadeOut()
	{
		this._state = State.Playing;
		this.ColorFadeCurve.keys[0].value = 0;
		this.ColorFadeCurve.keys[ColorFadeCurve.keys.Length - 1].value = 1;
		// Each phase lasts as long as its curve's last key time; for example, a colour curve
		// ending at 1.5 gives a 1.5 second colour phase.
		this._colorFadeTime = this.ColorFadeCurve.keys[ColorFadeCurve.keys.Length - 1].time;
		this.fadeOutCurve.keys[0].value = 0;
		this.fadeOutCurve.keys[fadeOutCurve.keys.Length - 1].value = 1;
		this._fadeOutTime = this.fadeOutCurve.keys[fadeOutCurve.keys.Length - 1].time;

		// Captured only once, so repeated fades keep the materials from before the first
		// replacement, and those are what FadeIn restores.
		if (this.originalMaterials == null) {
			this.originalMaterials = new Dictionary<Renderer, Material>();

			foreach (Renderer renderer in this.renderers) {
				this.originalMaterials.Add(renderer, renderer.sharedMaterial);
			}
		}

		StartCoroutine(this.CoFadeOut());
	}

	IEnumerator CoFadeOut()
	{
		Color baseColor = this.transitionColor;
		if (this.renderers.Count > 0) {
			// baseColor is transitionColor with the first renderer's material alpha, so the lerp
			// below changes only alpha, moving it from that value to transitionColor's alpha. With
			// no renderers the starting alpha is 0.
			baseColor.a = this.renderers[0].sharedMaterial.color.a;
		} else {
			baseColor.a = 0;
		}

		float timer = 0f;
		MaterialPropertyBlock block = new MaterialPropertyBlock();

		// Without a replacement material the colour phase is skipped entirely, and the cutoff
		// phase acts on the current materials.
		if (this.replacementMaterial != null) {
			while (timer < this._colorFadeTime) {
				block.Clear();
				block.AddColor("_Color", Color.Lerp(baseColor, this.transitionColor, this.ColorFadeCurve.Evaluate(timer)));
				foreach (Renderer renderer in this.renderers) {
					renderer.SetPropertyBlock(block);
				}
				// Yielding before adding deltaTime means the first frame samples the curve at time
				// 0.
				yield return null;

				timer += Time.deltaTime;
			}

			foreach (Renderer renderer in this.renderers) {
				// Assigning .material gives each renderer its own instance of the replacement
				// material.
				renderer.material = this.replacementMaterial;
			}
		}

		if (this.dissolveParticles != null) {
			this.dissolveParticles.enableEmission = true;
			this.dissolveParticles.Play();
		}

		timer = 0f;
		while (timer < this._fadeOutTime) {
			block.Clear();
			block.AddColor("_Color", this.transitionColor);
			// _Cutoff follows fadeOutCurve from its first key to its last over _fadeOutTime, while
			// the colour is held at transitionColor.
			block.AddFloat("_Cutoff", this.fadeOutCurve.Evaluate(timer));
			foreach (Renderer renderer in this.renderers) {
				renderer.SetPropertyBlock(block);
			}
			yield return null;

			timer += Time.deltaTime;
		}

		this._state = State.Done;
	}

	public void FadeIn()
	{
		this._state = State.Playing;
		this.ColorFadeCurve.keys[0].value = 0;
		this.ColorFadeCurve.keys[ColorFadeCurve.keys.Length - 1].value = 1;
		this._colorFadeTime = this.ColorFadeCurve.keys[ColorFadeCurve.keys.Length - 1].time;
		this.fadeOutCurve.keys[0].value = 0;
		this.fadeOutCurve.keys[fadeOutCurve.keys.Length - 1].value = 1;
		this._fadeOutTime = this.fadeOutCurve.keys[fadeOutCurve.keys.Length - 1].time;

		// Materials are swapped before the coroutine starts, so the reversed cutoff fade runs on
		// the replacement material.
		if (this.replacementMaterial != null) {
			if (this.originalMaterials == null) {
				this.originalMaterials = new Dictionary<Renderer, Material>();
				foreach (Renderer renderer in this.renderers) {
					this.originalMaterials.Add(renderer, renderer.sharedMaterial);
				}
			}

			foreach (Renderer renderer in this.renderers) {
				renderer.material = this.replacementMaterial;
			}
		}

		StartCoroutine(this.CoFadeIn());
	}

	IEnumerator CoFadeIn()
	{
		float timer = 0f;
		MaterialPropertyBlock block = new MaterialPropertyBlock();
		while (timer < this._fadeOutTime) {
			block.Clear();
			block.AddColor("_Color", this.transitionColor);
			// Sampling at _fadeOutTime - timer plays the cutoff curve backwards; for example, with
			// a 2 second curve, 0.5 seconds in reads the curve at 1.5.
			block.AddFloat("_Cutoff", this.fadeOutCurve.Evaluate(this._fadeOutTime - timer));
			foreach (Renderer renderer in this.renderers) {
				renderer.SetPropertyBlock(block);
			}
			yield return null;

			timer += Time.deltaTime;
		}

		//Set all originals materials again
		if (this.originalMaterials != null)
		foreach (Renderer renderer in this.renderers) {
			// Restores each renderer's shared material saved by the first fade, looked up by
			// renderer.
			renderer.sharedMaterial = this.originalMaterials[renderer];
		}
		// Holds one base colour per renderer (transitionColor with that material's alpha), so the
		// colour phase can index it by renderer position. The black entry for an empty list is
		// never read, because the loop below runs over the renderers.
		List<Color> baseColors = new List<Color>();
		if (this.renderers.Count > 0) {
			foreach (Renderer renderer in this.renderers) {
				Color baseColor = this.transitionColor;
				if (renderer.sharedMaterial.HasProperty("_Color")) {
					baseColor.a = renderer.sharedMaterial.color.a;
				}

				baseColors.Add(baseColor);
			}
		} else {
			baseColors.Add(Color.black);
		}

		timer = 0f;
		while (timer < this._colorFadeTime) {
			for (int i = 0; i < this.renderers.Count; i++) {
				if (this.renderers[i].sharedMaterial.HasProperty("_Color")) {
					block.Clear();
					// The colour curve is also sampled backwards, so each renderer's alpha moves
					// from transitionColor's alpha back to its own material's alpha.
					block.AddColor("_Color", Color.Lerp(baseColors[i], this.transitionColor, this.ColorFadeCurve.Evaluate(this._colorFadeTime - timer)));
					this.renderers[i].SetPropertyBlock(block);
				}
			}
			yield return null;

			timer += Time.deltaTime;
		}

		this._state = State.Done;

		
		// Clears the property block only on renderers whose material has _Color, dropping the
		// overrides so the restored material's own values show.
		for (int i = 0; i < renderers.Count; i++) {
			if (this.renderers[i].sharedMaterial.HasProperty("_Color")) {
				this.renderers[i].SetPropertyBlock(null);
			}
		}

	}
}
