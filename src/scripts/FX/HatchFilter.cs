/*
 * Post-processing filter that blits each camera image through a private copy of the hatch
 * material, with coroutines that fade the material's _Alpha between 0 and 1 using
 * TimeManager.AnimateValueRealTime. Fading to paper also lowers Time.timeScale toward zero as
 * alpha rises. Fading to 3D disables the filter after the yielded animation returns.
 */
using System;
using System.Collections;
using UnityEngine;

public class HatchFilter : MonoBehaviour {

	public Material hatchMaterial;
	
	private Material _hatchMaterial;
	
	void OnRenderImage (RenderTexture source, RenderTexture destination) {
		Graphics.Blit(source, destination, _hatchMaterial);
	}
	
	void Awake()
	{
		enabled = true;
	}
	
	void Start ()
	{
		// A copy is made so property changes leave the shared asset untouched, and OnDestroy
		// destroys this copy.
		_hatchMaterial = new Material(hatchMaterial);
		_hatchMaterial.SetFloat("_Alpha", 1f);

		IntroOutroDescriptor introDesc = IntroOutroDescriptor.instance;
		if (introDesc != null)
		{
			_hatchMaterial.SetColor("_GrayscaleWeights", introDesc.introWeights);
		}
	}
	
	void OnDestroy()
	{
		Destroy(_hatchMaterial);		
	}
	
	public IEnumerator FadeTo3D(float duration, Action onCompletion = null, Func<bool> paused = null)
	{
		yield return TimeManager.AnimateValueRealTime(this,duration, false,
			delegate(float t) { _hatchMaterial.SetFloat("_Alpha", 1f-t); },
			onCompletion,
			paused);
		enabled = false;
	}

	public IEnumerator FadeToPaper(float duration, Color weights, Action onCompletion = null, Func<bool> paused = null)
	{
		_hatchMaterial.SetColor("_GrayscaleWeights", weights);
		return FadeToPaper(duration, onCompletion, paused);
	}
	
	public IEnumerator FadeToPaper(float duration, Action onCompletion = null, Func<bool> paused = null)
	{
		enabled = true;
		yield return TimeManager.AnimateValueRealTime(this,duration, false,
			delegate(float t) { Time.timeScale = (1f-t); _hatchMaterial.SetFloat("_Alpha", t); },
			onCompletion,
			paused);
	}
	
	public void SetHorizontalOffset(float offset)
	{
		_hatchMaterial.SetTextureOffset("_MainTex", new Vector2(offset, 0f));
	}
}
