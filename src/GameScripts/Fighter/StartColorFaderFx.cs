/*
 * Fades a tint on every child renderer. Each enable restarts alpha at 0 with 1 as its target.
 * Update moves alpha toward the target, and Apply writes the colour with that alpha into a shared
 * property block. FadeOut only changes the target.
 */
using UnityEngine;

///
/// Fades the colour of an effect's renderers in when the effect starts, and out on request
///
public class StartColorFaderFx : MonoBehaviour {

	public Color color = Color.white;
	public string colorProperty = "_TintColor";
	public float fadeInTime = 0.5f;
	public float fadeOutTime = 0.5f;

	private Renderer[] renderers;
	private MaterialPropertyBlock block;
	private float alpha;
	private float targetAlpha;

	void Awake() {
		// The true argument also collects renderers on inactive children.
		renderers = GetComponentsInChildren<Renderer>(true);
		block = new MaterialPropertyBlock();
	}

	void OnEnable() {
		alpha = 0f;
		targetAlpha = 1f;
		Apply();
	}

	void Update() {
		if (alpha == targetAlpha) {
			return;
		}
		float time = targetAlpha > alpha ? fadeInTime : fadeOutTime;
		// With fadeInTime 0.5 each step is deltaTime / 0.5, so 0 to 1 takes half a second; a time
		// of 0 or less jumps straight to the target.
		alpha = Mathf.MoveTowards(alpha, targetAlpha, time > 0f ? Time.deltaTime / time : 1f);
		Apply();
	}

	void Apply() {
		Color c = color;
		c.a = color.a * alpha;
		block.Clear();
		block.AddColor(colorProperty, c);
		foreach (Renderer r in renderers) {
			// Renderers destroyed since Awake are skipped.
			if (r != null) {
				r.SetPropertyBlock(block);
			}
		}
	}

	public void FadeOut() {
		targetAlpha = 0f;
	}
}
