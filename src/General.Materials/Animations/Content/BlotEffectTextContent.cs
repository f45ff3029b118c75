/*
 * Sends the public threshold as _BlotLevel to the text box's property block across three cycles:
 * intro, immediate exit and delayed exit. Each cycle turns off deferred rendering before it
 * starts, then rewrites the level after setup, on every update and when it finishes.
 */
using UnityEngine;

/// <summary>
/// puts content animation state into one overall animation
/// </summary>
public class BlotEffectTextContent : ContentAnimation
{
    public float threshold = 0f;

    UniTextBox textBox;
    MaterialPropertyBlock propertyBlock;


    protected override void DoInitComponent()
    {
        base.DoInitComponent();
        textBox = GetComponent<UniTextBox>();
    }

    void UpdateThreshold()
    {
        propertyBlock = propertyBlock.AllocateOrClear();
        propertyBlock.AddFloat("_BlotLevel", threshold);
        // The level goes through the text box rather than a renderer, because UniTextBox takes the
        // block itself.
        textBox.SetPropertyBlock(propertyBlock);
    }

    #region Intro cycle
    void PreInit_Intro()
    {
        textBox.deferRender = false;
    }

    void PostInit_Intro()
    {
        UpdateThreshold();
    }

    void Update_Intro()
    {
        UpdateThreshold();
    }

    void Finalize_Intro()
    {
        UpdateThreshold();
    }
    #endregion

    #region ExitNOW cycle
    void PreInit_Exit()
    {
        textBox.deferRender = false;
    }

    void PostInit_Exit()
    {
        UpdateThreshold();
    }

    void Update_Exit()
    {
        UpdateThreshold();
    }

    void Finalize_Exit()
    {
        UpdateThreshold();
    }
    #endregion

    #region ExitDelayed cycle
    void PreInit_ExitDelayed()
    {
        textBox.deferRender = false;
    }

    void PostInit_ExitDelayed()
    {
        UpdateThreshold();
    }

    void Update_ExitDelayed()
    {
        UpdateThreshold();
    }

    void Finalize_ExitDelayed()
    {
        UpdateThreshold();
    }
    #endregion
}
