/*
 * Bakes two gradients into one-pixel-high ramp textures and assigns them as _Ramp and _RimRamp.
 * They go on the shared materials of the listed renderers, or of this object's own renderer when
 * none are listed. Awake gathers the materials and bakes only when a texture is missing; Bake
 * regenerates both textures and reapplies them. ApplyRamps reads the gathered materials, so
 * Initialize must have run first. Because shared materials are changed, every object using the
 * same material sees the new ramps, in the editor as well.
 */
using UnityEngine;

[AddComponentMenu("LoneWolf/FX/Ramp shader textures")]
[ExecuteInEditMode]
public class RampShaderTextures : MonoBehaviour {
	
    [HideInInspector] public Texture2D shadingRampTex;
    [HideInInspector] public Texture2D rimRampTex;
	
	public Gradient shadingRamp;
	public Gradient rimRamp;

	public string rampAssetName;
	public string rimAssetName;
	
	public Renderer[] renderers;
	
	private Material[] rampsMaterials;
	public bool bakeOnAwake = true;
	public int shadingRampWidth = 32;
	public int rimRampWidth = 32;
	
	void Awake()
	{
		Initialize();
		if( bakeOnAwake )
		{
			if( !shadingRampTex || !rimRampTex )
				Bake();
		}
	}
	
	public void Initialize()
	{
		if( renderers == null || renderers.Length == 0  )
		{
			rampsMaterials = new Material[1];
			rampsMaterials[0] = renderer.sharedMaterial;
		}
		else
		{
			rampsMaterials = new Material[renderers.Length];
			for( int i=0; i<renderers.Length; ++i )
				rampsMaterials[i] = renderers[i].sharedMaterial;
		}
	}
	
	void OnDestroy()
	{
		rampsMaterials = null;
	}
	
	private void TextureFunc(Texture2D tex, params Gradient[] gradients)
	{
		Color[] colors = new Color[tex.width];
		
		for (int i = 0; i < colors.Length; i++)
		{
			// Maps the pixel index onto 0..1 across the width; with width 32, pixel 0 samples 0
			// and pixel 31 samples 1.
			float pixelPos = (float)i / (float)(tex.width - 1);
			
			colors[i] = Color.white;
			
			for(int j=0; j<gradients.Length; ++j )
			{
				// Several gradients are multiplied channel by channel; with one gradient, the
				// result is just that gradient's color.
				colors[i] *= gradients[j].Evaluate( pixelPos );
			}
		}
		
		tex.SetPixels(colors);
		
	}
	
	private Texture2D GenerateGradientTexture(int width, int height, Gradient gradient)
	{
		// RGB24 stores no alpha, so gradient alpha is dropped.
		Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);
		
		TextureFunc(tex,gradient);

		tex.Apply();
		// Clamp keeps samples at the ends from wrapping around to the opposite end's color.
		tex.wrapMode = TextureWrapMode.Clamp;
		
		return tex;
	}
	
    private void GenerateRamps()
    {
        shadingRampTex = GenerateGradientTexture (shadingRampWidth, 1, shadingRamp);
        rimRampTex = GenerateGradientTexture (rimRampWidth, 1, rimRamp);
    }
	
	public void Bake()
	{
		GenerateRamps ();
		ApplyRamps ();
	}
	
	public void ApplyRamps()
	{
		for( int i=0; i<rampsMaterials.Length; ++i) {
			rampsMaterials[i].SetTexture ("_Ramp", shadingRampTex);
			rampsMaterials[i].SetTexture ("_RimRamp", rimRampTex);
		}
	}
}
