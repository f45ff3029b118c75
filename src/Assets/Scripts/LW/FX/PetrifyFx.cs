/*
 * Fades the alpha of a color property on every child renderer through one MaterialPropertyBlock.
 * Show and Hide set the target and wake Update, which steps toward it and disables itself on
 * arrival.
 */
using UnityEngine;

public class PetrifyFx : MonoBehaviour {

	public float fadeInTime = 0.5f;
	public float fadeOutTime = 0.5f;
	public string colorProperty = "_Color";

	private Renderer[] renderers;
	private MaterialPropertyBlock block;
	private Color color = Color.white;
	private float alpha;
	private float targetAlpha;

	void Awake() {
		renderers = GetComponentsInChildren<Renderer>();
		block = new MaterialPropertyBlock();
		alpha = 0f;
		targetAlpha = 0f;
		Apply();
		enabled = false;
	}

	void Update() {
		float time = targetAlpha > alpha ? fadeInTime : fadeOutTime;
		// Example: a fadeInTime of 0.5 at 60 fps gives steps of about 0.033, so alpha reaches 1 in
		// 30 frames; a zero time jumps straight there.
		alpha = Mathf.MoveTowards(alpha, targetAlpha, time > 0f ? Time.deltaTime / time : 1f);
		Apply();
		if (alpha == targetAlpha) {
			enabled = false;
		}
	}

	void Apply() {
		color.a = alpha;
		block.Clear();
		block.AddColor(colorProperty, color);
		foreach (Renderer r in renderers) {
			r.SetPropertyBlock(block);
		}
	}

	public void Show() {
		targetAlpha = 1f;
		enabled = true;
	}

	public void Hide() {
		targetAlpha = 0f;
		enabled = true;
	}
}
