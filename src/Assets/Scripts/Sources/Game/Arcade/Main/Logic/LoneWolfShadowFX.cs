/*
 * Spawns one dark-aura effect from Resources under each locator and then plays or stops them all
 * together. Creation runs only once, because later calls return early.
 */
using System.Collections.Generic;
using UnityEngine;

public class LoneWolfShadowFX : MonoBehaviour
{
    public string darkAuraGfxPath = "Combat/Gfx/DarkAura_fx";

    public Transform[] darkAuraLocators;

    private List<LWGfx> darkAuraGfxs;

    public void CreateDarkAuraGfxs()
    {
        if (darkAuraGfxs != null)
        {
            return;
        }

        darkAuraGfxs = new List<LWGfx>();
        foreach (Transform locator in darkAuraLocators)
        {
            // Each instance sits at zero offset and rotation under its locator so it follows that
            // locator. The prefab needs an LWGfx component.
            GameObject gfxObject = (GameObject)Instantiate(Resources.Load(darkAuraGfxPath));
            gfxObject.transform.parent = locator;
            gfxObject.transform.localPosition = Vector3.zero;
            gfxObject.transform.localRotation = Quaternion.identity;
            darkAuraGfxs.Add(gfxObject.GetComponent<LWGfx>());
        }
    }

    /// <summary>
    /// Needs CreateDarkAuraGfxs first, because the list is null until then.
    /// </summary>
    public void PlayDarkAuraGfxs()
    {
        foreach (LWGfx gfx in darkAuraGfxs)
        {
            gfx.Execute();
        }
    }

    public void StopDarkAuraGfxs()
    {
        foreach (LWGfx gfx in darkAuraGfxs)
        {
            gfx.StopAll();
        }
    }
}
