using UnityEngine;

/// <summary>
/// Text box content animation with an "Enhance" cycle: the animated enhance level is passed to the text's material.
/// </summary>
public class EnhanceEffectTextContent : ContentAnimation
{
    public float enhance = 0f;

    UniTextBox textBox;
    MaterialPropertyBlock propertyBlock;

    protected override void DoInitComponent()
    {
        base.DoInitComponent();
        textBox = GetComponent<UniTextBox>();
    }

    void UpdateEnhance()
    {
        propertyBlock = propertyBlock.AllocateOrClear();
        propertyBlock.AddFloat("_EnhanceLevel", enhance);
        textBox.SetPropertyBlock(propertyBlock);
    }

    #region Enhance cycle
    void PostInit_Enhance()
    {
        UpdateEnhance();
    }

    void Update_Enhance()
    {
        UpdateEnhance();
    }

    void Finalize_Enhance()
    {
        enhance = 0f;
        UpdateEnhance();
    }
    #endregion
}
