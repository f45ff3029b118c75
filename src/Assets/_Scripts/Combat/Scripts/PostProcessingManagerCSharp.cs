/*
 * Turns Bloom and ContrastEnhance on or off on every camera found now, following the
 * VideoSettings/Bloom setting, which defaults to on.
 */
using UnityEngine;

public class PostProcessingManagerCSharp
{
	public static void ApplyPostEffects()
	{
		bool useRenderFX = LWApplication.GetInstance().Settings.GetBool("VideoSettings/Bloom", true);

		foreach (Camera camera in Object.FindObjectsOfType(typeof(Camera)))
		{
			Bloom bloom = camera.GetComponent<Bloom>();
			if (bloom != null)
			{
				bloom.enabled = useRenderFX;
			}

			ContrastEnhance contrast = camera.GetComponent<ContrastEnhance>();
			if (contrast != null)
			{
				contrast.enabled = useRenderFX;
			}
		}
	}
}
