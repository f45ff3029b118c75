/*
 * Drives a character's colour and screen effects. Init caches the material of each body and weapon
 * renderer with its colour at that moment. The fade, weapon-skill and death methods then tint
 * those materials toward a given colour, or back to the cached ones. FadeColors is the shared
 * coroutine; it reads the colours when it starts, so a new fade begins wherever the last one
 * stopped. The full-screen, freeze and environment methods instead change the LWShaderGlobals
 * brightness and the GUI's slow-motion sprite. Init must run before any material method.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoneWolfFxManager : MonoBehaviour
{
    public SurvivalFlowFx[] survivalFlowFxs;

    public Renderer[] bodyRenderers;

    public Renderer[] weaponRenderers;

    /// <summary>
    /// Brightness that StartFreezeEffect animates to over 0.5 s.
    /// </summary>
    public float freezeBrightness = 0.5f;

    public float fullScreenFxBrightness = 0.6f;

    /// <summary>
    /// Set when a camouflage fade starts and cleared only after the fade back to the cached colours
    /// ends, so it stays true for the whole return fade.
    /// </summary>
    [HideInInspector]
    public bool camouflageFxStarted = false;

    /// <summary>
    /// Index i of each material list and its colour list belongs to the same renderer; SetColors
    /// and FadeColors rely on that pairing.
    /// </summary>
    private List<Material> bodyMaterials;
    private List<Material> weaponMaterials;
    private List<Color> bodyColors;
    private List<Color> weaponColors;
    /// <summary>
    /// Copies of the body materials made by CreateDarkMaterials.
    /// </summary>
    private List<Material> darkMaterials;
    /// <summary>
    /// Lets TurnOffWeaponSkill restore the weapon colours only after TurnOnWeaponSkill has tinted
    /// them.
    /// </summary>
    private bool weaponSkillOn = false;

    public void Init()
    {
        bodyMaterials = new List<Material>();
        bodyColors = new List<Color>();
        foreach (Renderer r in bodyRenderers)
        {
            // Renderer.material gives this renderer its own material instance, so tinting it
            // leaves other users of the shared material unchanged.
            bodyMaterials.Add(r.material);
            bodyColors.Add(r.material.color);
        }

        weaponMaterials = new List<Material>();
        weaponColors = new List<Color>();
        foreach (Renderer r in weaponRenderers)
        {
            weaponMaterials.Add(r.material);
            weaponColors.Add(r.material.color);
        }
    }

    /// <summary>
    /// Sets each material to from[i] lerped toward to by t: t 1 gives to, and t 0 gives back
    /// from[i]. from needs at least as many entries as materials.
    /// </summary>
    private void SetColors(List<Material> materials, List<Color> from, Color to, float t)
    {
        for (int i = 0; i < materials.Count; i++)
        {
            materials[i].color = Color.Lerp(from[i], to, t);
        }
    }

    /// <summary>
    /// Fades every cached material from its current colour to the given colour over seconds, or to
    /// its Init colour when toBase is true.
    /// </summary>
    private IEnumerator FadeColors(float seconds, Color bodyColor, Color weaponColor, bool toBase)
    {
        List<Color> bodyStart = new List<Color>();
        foreach (Material m in bodyMaterials)
        {
            bodyStart.Add(m.color);
        }
        List<Color> weaponStart = new List<Color>();
        foreach (Material m in weaponMaterials)
        {
            weaponStart.Add(m.color);
        }

        float timer = 0f;
        // t reaches 1 and is clamped on the frame the timer passes seconds; for example, 0.5 s
        // with 0.2 s frames gives t 0.4, 0.8 and 1. With seconds 0 or less the loop never runs and
        // no colour changes.
        while (timer < seconds)
        {
            timer += Time.deltaTime;
            float t = Mathf.Clamp01(timer / seconds);
            for (int i = 0; i < bodyMaterials.Count; i++)
            {
                bodyMaterials[i].color = Color.Lerp(bodyStart[i], toBase ? bodyColors[i] : bodyColor, t);
            }
            for (int i = 0; i < weaponMaterials.Count; i++)
            {
                weaponMaterials[i].color = Color.Lerp(weaponStart[i], toBase ? weaponColors[i] : weaponColor, t);
            }
            yield return null;
        }
    }

    public IEnumerator StartCamouflageFx(float seconds, Color bodyColor, Color weaponColor)
    {
        camouflageFxStarted = true;
        // Waiting on the inner coroutine makes this coroutine end when the fade ends.
        yield return StartCoroutine(FadeColors(seconds, bodyColor, weaponColor, false));
    }

    public IEnumerator EndCamouflageFx(float seconds)
    {
        // The white arguments are ignored, because toBase picks the Init colours.
        yield return StartCoroutine(FadeColors(seconds, Color.white, Color.white, true));
        camouflageFxStarted = false;
    }

    public void CreateDarkMaterials()
    {
        darkMaterials = new List<Material>();
        foreach (Material m in bodyMaterials)
        {
            darkMaterials.Add(new Material(m));
        }
    }

    /// <summary>
    /// Starts the fade without waiting for it and leaves camouflageFxStarted unchanged; PlayDeathFx
    /// does the same.
    /// </summary>
    public void StartShadowTransition(float seconds, Color bodyColor, Color weaponColor)
    {
        StartCoroutine(FadeColors(seconds, bodyColor, weaponColor, false));
    }

    public void PlayDeathFx(float seconds, Color bodyColor, Color weaponColor)
    {
        StartCoroutine(FadeColors(seconds, bodyColor, weaponColor, false));
    }

    public void TurnOnWeaponSkill(Color color)
    {
        weaponSkillOn = true;
        // t 1 sets every weapon material straight to color.
        SetColors(weaponMaterials, weaponColors, color, 1f);
    }

    public void TurnOffWeaponSkill()
    {
        if (weaponSkillOn)
        {
            weaponSkillOn = false;
            // t 0 gives the Init weapon colours back; Color.white has no effect.
            SetColors(weaponMaterials, weaponColors, Color.white, 0f);
        }
    }

    public void TurnFullScreenFxOn()
    {
        // Fades the slow-motion overlay to opaque white while the global brightness animates, both
        // over 0.5 s.
        LWArenaManager.guiManager.slowMotionSprite.FadeToColor(new Color(1f, 1f, 1f, 1f), 0.5f);
        LWShaderGlobals.singleton.AnimateBrightness(fullScreenFxBrightness, 0.5f);
    }

    public void TurnFullScreenFxOff()
    {
        LWArenaManager.guiManager.slowMotionSprite.FadeToColor(new Color(1f, 1f, 1f, 0f), 0.5f);
        LWShaderGlobals.singleton.RestoreBrightness(0.5f);
    }

    public void StartFreezeEffect()
    {
        LWShaderGlobals.singleton.AnimateBrightness(freezeBrightness, 0.5f);
    }

    public void StopFreezeEffect()
    {
        LWShaderGlobals.singleton.RestoreBrightness(0.5f);
    }

    /// <summary>
    /// The same brightness restore as StopFreezeEffect, but over a duration the caller chooses.
    /// </summary>
    public void RestoreEnvironmentColor(float seconds)
    {
        LWShaderGlobals.singleton.RestoreBrightness(seconds);
    }
}
