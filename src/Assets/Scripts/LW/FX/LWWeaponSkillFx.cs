/*
 * Fades a renderer's material between its own shader values and the assigned weapon-skill set.
 * Initialize reads the material's values as the default and disables the component. Each fade call
 * fills the start and target sets, resets progress and enables it. Update then blends and applies
 * them each frame until progress reaches one, and then disables itself.
 */
using UnityEngine;

public class LWWeaponSkillFx : MonoBehaviour 
{
	public Renderer rendererComponent;
	
	[SerializeField]
	public WeaponShaderSettings weaponskillSettings;
	private WeaponShaderSettings defaultShaderSettings;
	private WeaponShaderSettings startShaderSettings;
	private WeaponShaderSettings desiredShaderSettings;
	
	private float shaderAnimAmount = 0;
	private float shaderAnimSpeed = 0;
	
	protected virtual void Start()
	{
		Initialize();
	}
	
	public void Initialize()
	{
		// Sets are created only when missing, so a repeat call reuses them and just rereads the
		// material.
		if (defaultShaderSettings == null)
		{
			defaultShaderSettings = new WeaponShaderSettings();
		}
		if (startShaderSettings == null)
		{
			startShaderSettings = new WeaponShaderSettings();
		}
		if (desiredShaderSettings == null)
		{
			desiredShaderSettings = new WeaponShaderSettings();
		}
		
		defaultShaderSettings.GetValuesFromMaterial(rendererComponent.material);
		
		WeaponShaderSettings.Copy(defaultShaderSettings, startShaderSettings);
		enabled = false;
	}
	
	private void Update()
	{
		// Progress grows by deltaTime divided by the fade length. For a 0.5 s fade at 60 fps it
		// rises about 0.033 per frame and is clamped at 1.
		shaderAnimAmount = Mathf.Min(1.0f, shaderAnimAmount + (Time.deltaTime * shaderAnimSpeed));
		
		WeaponShaderSettings.LerpAndApply(startShaderSettings, desiredShaderSettings, shaderAnimAmount, rendererComponent.material);
		
		if (shaderAnimAmount >= 1.0f)
		{
			enabled = false;
		}
	}
	
	public void FadeToWeaponskillSettings(float seconds)
	{
		WeaponShaderSettings.Copy(weaponskillSettings, desiredShaderSettings);
		WeaponShaderSettings.Copy(defaultShaderSettings, startShaderSettings);

		shaderAnimSpeed = 1f / seconds;
		shaderAnimAmount = 0;
		enabled = true;
	}
	
	public void FadeToDefaultShaderSettings(float seconds)
	{
		WeaponShaderSettings.Copy(weaponskillSettings, startShaderSettings);
		WeaponShaderSettings.Copy(defaultShaderSettings, desiredShaderSettings);
		
		shaderAnimSpeed = 1f / seconds;
		shaderAnimAmount = 0;
		
		enabled = true;
	}

}
