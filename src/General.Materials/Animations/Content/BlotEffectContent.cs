/*
 * Pushes the public threshold as _BlotLevel onto this object's renderer through a property block
 * on every intro and exit update and finish, so the material asset itself is left unchanged.
 */
using UnityEngine;

/// <summary>
/// puts content animation state into one overall animation
/// </summary>
public class BlotEffectContent: ContentAnimation
{
    public float threshold = 0f;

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
