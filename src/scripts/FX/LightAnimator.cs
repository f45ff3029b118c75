/*
 * Animates the attached light's intensity linearly from its current value to a target over a given
 * time. It enables itself to run Update and disables itself when done. The intensity read in Awake
 * is kept as the default to restore.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class LightAnimator : MonoBehaviour 
{
	private Light lightComponent;
	
	private float defaultIntensity;
	private float startIntensity;
	private float desiredIntensity;
	private float intensityAmount = 0f;
	private float intensityAnimSpeed;
	
	private void Awake()
	{
		lightComponent = light;
		
		defaultIntensity = lightComponent.intensity;
		desiredIntensity = defaultIntensity;
		enabled = false;
	}
	
	private void Update()
	{
		intensityAmount = Mathf.Min(1.0f, intensityAmount + (Time.deltaTime * intensityAnimSpeed));
		
		lightComponent.intensity = Mathf.Lerp(startIntensity, desiredIntensity, intensityAmount);
		
		if (intensityAmount >= 1f)
		{
			enabled = false;
		}
	}
	
	public void AnimateIntensity(float desiredIntensity, float seconds)
	{
		startIntensity = lightComponent.intensity;
		this.desiredIntensity = desiredIntensity;
		// The 0.001 floor avoids dividing by zero. A zero duration also starts progress at 1, so
		// the next Update applies the target at once.
		intensityAnimSpeed = 1f / Mathf.Max(0.001f, seconds);
		if (seconds == 0)
		{
			intensityAmount = 1;
		}
		else
		{
			intensityAmount = 0;
		}
		enabled = true;
	}
	
	public void RestoreLightIntensity(float seconds)
	{
		AnimateIntensity(defaultIntensity, seconds);
	}
}
