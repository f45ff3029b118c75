/*
 * Applies the public threshold as _BlotLevel to every UIFreeSprite renderer beneath this object
 * through one shared property block, on each intro and exit update and finish.
 */
using UnityEngine;

/// <summary>
/// puts content animation state into one overall animation
/// </summary>
public class BlotEffectFrameContent : ContentAnimation
{
    public float threshold = 0f;

    MaterialPropertyBlock block;

    void UpdateRenderer()
    {
        block = block.AllocateOrClear();
        block.AddFloat("_BlotLevel", threshold);

        // Children are looked up on each call, so sprites added later are covered; inactive
        // children are skipped by this overload.
        UIFreeSprite[] sprites = GetComponentsInChildren<UIFreeSprite>();
        foreach (UIFreeSprite sprite in sprites)
        {
            sprite.renderer.SetPropertyBlock(block);
        }
    }

    void Awake()
    {
        threshold = 0.0f;
        UpdateRenderer();
    }

    protected override void DoInitComponent()
    {
        base.DoInitComponent();
    }

    #region Intro cycle
    void Update_Intro()
    {
        UpdateRenderer();
    }

    void Finalize_Intro()
    {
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
        UpdateRenderer();
    }
    #endregion
}
