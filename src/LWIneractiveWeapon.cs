/*
 * Holds per-weapon shader values and animates a weapon's material between a captured default look
 * and an inspector-set weapon-skill look. Initialize sets the material's _Color to transparent
 * white, records the resulting values as the default, and disables the component so Update only
 * runs while a fade is in progress. Each Fade method loads start and target settings, sets a
 * per-second rate and re-enables the component, and Update advances the blend until it reaches 1
 * and turns itself off. The class also keeps a string tag list, derives a role from it, forwards
 * commands to technique cooldowns and wraps an optional sound bank.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class WeaponShaderSettings
{
	public float specularFactor;
	public float specularPower;
	public Color color;

	/// <summary>
	/// Reads the three shader properties this class mirrors, so the material's shader must expose
	/// those names.
	/// </summary>
	public void GetValuesFromMaterial(Material material)
	{
		specularFactor = material.GetFloat("_SpecularFactor");
		specularPower = material.GetFloat("_SpecularPower");
		color = material.GetColor("_Color");		
	}
	
	public void ApplyValuesToMaterial(Material material)
	{
		material.SetFloat("_SpecularFactor", specularFactor);
		material.SetFloat("_SpecularPower", specularPower);
		material.SetColor("_Color", color);
	}
	
	/// <summary>
	/// Copies field by field into an existing instance, so dest keeps its identity and anyone
	/// holding it sees the new values.
	/// </summary>
	public static void Copy(WeaponShaderSettings source, WeaponShaderSettings dest)
	{
		dest.specularFactor = source.specularFactor;
		dest.specularPower = source.specularPower;
		dest.color = source.color;
	}
	
	/// <summary>
	/// Writes the blend into result without allocating; amount 0 gives settings1, 1 gives settings2
	/// and 0.5 the midpoint of each value.
	/// </summary>
	public static void Lerp(WeaponShaderSettings settings1, WeaponShaderSettings settings2, float amount, WeaponShaderSettings result)
	{
		result.specularFactor = Mathf.Lerp(settings1.specularFactor, settings2.specularFactor, amount);
		result.specularPower = Mathf.Lerp(settings1.specularPower, settings2.specularPower, amount);
		result.color = Color.Lerp(settings1.color, settings2.color, amount);
	}
	
	/// <summary>
	/// Same blend as Lerp, but written straight to the material with no intermediate settings
	/// object.
	/// </summary>
	public static void LerpAndApply(WeaponShaderSettings settings1, WeaponShaderSettings settings2, float amount, Material material)
	{
		material.SetFloat("_SpecularFactor", Mathf.Lerp(settings1.specularFactor, settings2.specularFactor, amount));
		material.SetFloat("_SpecularPower", Mathf.Lerp(settings1.specularPower, settings2.specularPower, amount));
		material.SetColor("_Color", Color.Lerp(settings1.color, settings2.color, amount));
	}
}

public class LWInteractiveWeapon : MonoBehaviour
{
	/// <summary>
	/// HasTag matches these strings and Role returns them; they are static and writable, so
	/// changing one affects every weapon.
	/// </summary>
	public static string mainWeaponTag = "MainWeapon";
	public static string secondaryWeaponTag = "SecondaryWeapon";
	public static string rangedWeaponTag = "RangedWeapon";
	public static string swordOfTheSunTag = "SwordOfTheSun";
	
	public Transform parryGfxLocator;
	[HideInInspector] public LWWeapon weaponData;
	[HideInInspector] public LWTacticalCooldown[] techniquesCooldown;
	
	private SoundBank soundBank;
	
	protected List<string> tags;
	public SlashSeam slashSeamPrefab;
	public Renderer rendererComponent;

	/// <summary>
	/// Target look for weapon-skill fades, set in the inspector; both fade methods read it.
	/// </summary>
	[SerializeField]
	public WeaponShaderSettings weaponskillSettings;
	private WeaponShaderSettings defaultShaderSettings;
	private WeaponShaderSettings startShaderSettings;
	private WeaponShaderSettings desiredShaderSettings;
	/// <summary>
	/// Blend position from 0 to 1 used by Update; shaderAnimSpeed is how much it grows per second.
	/// </summary>
	private float shaderAnimAmount;
	private float shaderAnimSpeed;

	protected virtual void Awake() 
	{
		// Created in Awake so AddTag works before Start; HasTag tolerates a null list but AddTag
		// does not.
		tags = new List<string>(5);

		if (slashSeamPrefab != null)
		{
			// Replaces the prefab reference with a spawned instance, so after Awake the field
			// points at a scene object.
			slashSeamPrefab = Instantiate(slashSeamPrefab) as SlashSeam;
		}
	}
		
	protected virtual void Start()
	{
		Initialize();		
	}
	
	/// <summary>
	/// Call this function at Start
	/// </summary>
	public void Initialize()
	{
		// Settings objects are created only once, so calling Initialize again re-reads the
		// material without replacing references.
		if (defaultShaderSettings == null) { defaultShaderSettings = new WeaponShaderSettings(); }
		if (startShaderSettings == null) { startShaderSettings = new WeaponShaderSettings(); }
		if (desiredShaderSettings == null) { desiredShaderSettings = new WeaponShaderSettings(); }
		
		// Alpha is forced to 0 before capture, so the default settings record transparent white.
		rendererComponent.material.SetColor("_Color", new Color(1, 1, 1, 0));
		defaultShaderSettings.GetValuesFromMaterial(rendererComponent.material);
		WeaponShaderSettings.Copy(defaultShaderSettings, startShaderSettings);
		
		// Update stays off until a fade starts.
		enabled = false;
	}

	void Update() 
	{
		// Example: seconds 0.5 gives speed 2, so at 60 fps the amount grows by about 0.033 per
		// frame and reaches 1 after about 30 frames; Min clamps the last step.
		shaderAnimAmount = Mathf.Min(1, shaderAnimAmount + Time.deltaTime * shaderAnimSpeed);
		
		WeaponShaderSettings.LerpAndApply(startShaderSettings, desiredShaderSettings, shaderAnimAmount, rendererComponent.material);
		// Stopping only at 1 leaves the full target values on the material.
		if (shaderAnimAmount >= 1)
		{
			enabled = false;
		}
	}
	
	public void FadeToWeaponskillSettings(float seconds)
	{
		WeaponShaderSettings.Copy(weaponskillSettings, desiredShaderSettings);
		// A fade starts from a stored settings object, not from the material's current values, so
		// a fade begun partway jumps to that start first.
		WeaponShaderSettings.Copy(defaultShaderSettings, startShaderSettings);
		// A seconds value of 0 gives an infinite speed, so the first Update with a positive
		// deltaTime completes the fade.
		shaderAnimSpeed = 1.0f / seconds;
		shaderAnimAmount = 0;
		enabled = true;
	}

	public void FadeToDefaultShaderSettings(float seconds)
	{
		WeaponShaderSettings.Copy(weaponskillSettings, startShaderSettings);
		WeaponShaderSettings.Copy(defaultShaderSettings, desiredShaderSettings);
		shaderAnimSpeed = 1.0f / seconds;
		shaderAnimAmount = 0;
		enabled = true;
	}
	
	public void AddTag(string tag)
	{
		tags.Add(tag);
	}
	
	/// <summary>
	/// Linear scan using string equality, returning false when tags is null, as before Awake.
	/// </summary>
	public bool HasTag(string tag)
	{
		if (tags != null)
		{
			for (int i = 0; i < tags.Count; i++)
			{
				if (tags[i] == tag)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	public LWTacticalCooldown GetTechniqueCooldown(LWItemTechnique techniqueData)
	{
		// Returns the first cooldown whose technique matches, or null if none does.
		foreach (LWTacticalCooldown technique in techniquesCooldown)
		{
			if (technique.technique == techniqueData) { return technique; }
		}
		
		return null;
	}
	
	public void RestartTechniquesCooldown()
	{
		foreach (LWTacticalCooldown tech in techniquesCooldown) { tech.Restart(); }
	}
	
	public void PauseTechniquesCooldown()
	{
		foreach (LWTacticalCooldown tech in techniquesCooldown) { tech.Pause(); }
	}
	
	public void FreezeTechniquesCooldown()
	{
		foreach (LWTacticalCooldown tech in techniquesCooldown) { tech.Freeze(); }
	}
	
	public void UnFreezeTechniquesCooldown()
	{
		foreach (LWTacticalCooldown tech in techniquesCooldown) { tech.UnFreeze(); }
	}
	
	/// <summary>
	/// Checks in a fixed priority order, so a weapon tagged both main and secondary reports main;
	/// null when none of the four tags is present.
	/// </summary>
	public string Role()
	{
		if (HasTag(mainWeaponTag)) { return mainWeaponTag; }
		else if (HasTag(secondaryWeaponTag)) { return secondaryWeaponTag; }
		else if (HasTag(swordOfTheSunTag)) { return swordOfTheSunTag; }
		else if (HasTag(rangedWeaponTag)) { return rangedWeaponTag; }
		
		return null;
	}
	
	public void SetSoundBank(SoundBankDesc desc)
	{
		// Each call builds a fresh bank, and the field stops referencing the previous one.
		soundBank = new SoundBank();
		soundBank.LoadCues(desc, transform);
	}
	
	public bool PlaySound(string key)
	{
		// The null check returns false without touching the bank when SetSoundBank has not been
		// called.
		bool result = soundBank != null && soundBank.PlayCue(key);
		
		return result;
	}
	
	public bool StopSound(string key)
	{
		bool result = soundBank != null && soundBank.StopCue(key);
		
		return result;
	}

	public string Description(bool ranged = false)
	{
		return weaponData.Description(ranged);
	}
}
