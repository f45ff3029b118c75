using UnityEngine;

/// <summary>
/// Content animation of a full page image: its blot level is animated on the renderer's material.
/// When introShouldStartBeforeBlot is set, the page's full page animations start without waiting for this blot to end.
/// </summary>
public class FullPageImageContent : ContentAnimation
{
    public float threshold = 0f;
    public bool introShouldStartBeforeBlot = false;

    MaterialPropertyBlock block;

    void UpdateRenderer()
    {
        block = block.AllocateOrClear();
        block.AddFloat("_BlotLevel", threshold);
        renderer.SetPropertyBlock(block);
    }

    #region Intro cycle
    void Update_Intro()
    {
        UpdateRenderer();
    }

    void Finalize_Intro()
    {
        threshold = 1f;
        UpdateRenderer();
    }
    #endregion

    #region ExitNOW cycle
    void Update_Exit()
    {
        UpdateRenderer();
    }

    void Finalize_Exit()
    {
        threshold = 0f;
        UpdateRenderer();
    }
    #endregion
}
