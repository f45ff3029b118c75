/*
 * Fades a child renderer's _TintColor alpha between zero and the material's own alpha through a
 * property block. Update runs only while a fade is in progress. FadeIn and FadeOut can interrupt
 * each other, and DisableAfterFadeOut deactivates the game object once alpha reaches zero.
 */
using UnityEngine;

public class DissolverFx : MonoBehaviour {
	
	Renderer childRenderer;
	MaterialPropertyBlock block;
	
	private Color baseColor;
	public float targetAlpha = 1;

	public float fadeInTime = 2;
	public float fadeOutTime = 0.5f;
	private float timer;

	private enum DissolverState{
		IDLE,
		FADE_IN,
		FADE_OUT
	}

	private DissolverState state;

	private bool disableAfterFadeOut;

	
	void Start () {
	
		state = DissolverState.IDLE;
		enabled = false;

		childRenderer = GetComponentInChildren<Renderer>();
		// The material's tint alpha overwrites targetAlpha and becomes the fade-in target, while
		// the object itself starts fully transparent.
		baseColor = childRenderer.sharedMaterial.GetColor("_TintColor");
		targetAlpha = baseColor.a;
		baseColor.a = 0;

		block = new MaterialPropertyBlock();
		block.AddColor("_TintColor", baseColor);
		childRenderer.SetPropertyBlock(block);

		timer = 0;
		disableAfterFadeOut = false;
	}
	
	void Update() {
		
		switch(state) {
		
		case DissolverState.IDLE:
			break;
			
			case DissolverState.FADE_IN:
				timer += Time.deltaTime;
				
				// With the default 2 second fade-in, one second in gives a ratio of 0.5 and half
				// the target alpha. The clamp lets the ratio reach exactly 1, which is what ends
				// the fade.
				float ratio = Mathf.Clamp01(timer / fadeInTime);
				baseColor.a = Mathf.Lerp(0, targetAlpha, ratio);
			
				block.Clear();
				block.AddColor("_TintColor", baseColor);
				childRenderer.SetPropertyBlock(block);
				
				if (ratio == 1) {
					state = DissolverState.IDLE;
					enabled = false;
				}
				break;
				
			case DissolverState.FADE_OUT:
				timer += Time.deltaTime;
				
				ratio = Mathf.Clamp01(timer / fadeOutTime);
				baseColor.a = Mathf.Lerp(targetAlpha, 0, ratio);
				
				block.Clear();
				block.AddColor("_TintColor", baseColor);
				childRenderer.SetPropertyBlock(block);
				
				if (ratio == 1) {
					
					state = DissolverState.IDLE;
					
					if (disableAfterFadeOut) {
						gameObject.SetActive(false);
						disableAfterFadeOut = false;
					} else {
						enabled = false;
					}
					
					
				}
				break;
			}
	}
	
	public void FadeIn() {
	
		if (baseColor.a < targetAlpha) { 
			state = DissolverState.FADE_IN;
			enabled = true;
			if (baseColor.a > 0) {
				// If a fade-out was interrupted partway, the timer starts from the time left in
				// that fade rather than from zero.
				timer = fadeOutTime - timer;
			} else {
				timer = 0;
			}
		}
	}
	
	public void FadeOut() {
	
		if (baseColor.a > 0) {
			state = DissolverState.FADE_OUT;
			enabled = true;
			if (baseColor.a < targetAlpha) {
				// Likewise, an interrupted fade-in sets the timer from the fade-in time left; a
				// fully visible object starts its fade-out at zero.
				timer = fadeInTime - timer;
			} else {
				timer = 0;
			}
		}
	}
	
	public void DisableAfterFadeOut() {
	
		disableAfterFadeOut = true;
		FadeOut();
	}
}
