/*
 * Pushes scene-wide look settings into global shader properties: fog, brightness and contrast with
 * an optional flash, the shading and rim ramp textures, and a projector camera's matrix and
 * panning texture offset. Awake registers the instance as singleton. Start runs Initialize, which
 * finds the projector, sizes its viewport and sends every value once. After that, Update re-sends
 * the projector matrix, the texture pan and the brightness tweens while their flags are set. Each
 * Update method can be called alone after its public fields change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LWShaderGlobals : MonoBehaviour
{
	public LWShaderGlobals()
	{
		this.contrast = 1f;
		this.flashContrast = 1f;
		this.shadingRampWidth = 64;
		this.rimRampWidth = 64;
		this.projectorTexPanSpeed = Vector2.zero;
	}

	private void Awake()
	{
		LWShaderGlobals.singleton = this;
		// A zero Y scale would make the 1 / fogYScale term sent by UpdateShaderFog infinite, so it
		// falls back to 1 with a fully transparent height-fog colour.
		if (this.fogYScale == 0f)
		{
			this.fogYScale = 1f;
			this.fogYColor = new Color(0f, 0f, 0f, 0f);
		}
	}

	private void OnDestroy()
	{
		LWShaderGlobals.singleton = null;
	}

	private void Start()
	{
		this.Initialize();
	}

	public void Initialize()
	{
		if (this.projector == null)
		{
			this.projector = base.transform.FindChild("Projector").camera;
		}
		// Captured here so that RestoreBrightness returns to the value held before any tween.
		this.defaultBrightness = this.brightness;
		this.ComputeProjectorRect();
		// The pan starts at the middle of the texture, and Update keeps it wrapped inside 0 to 1.
		this.projectorTexOffset = new Vector4(0.5f, 0.5f, 0f, 0f);
		this.UpdateShader();
	}

	public void UpdateShader()
	{
		this.UpdateShaderFog();
		this.UpdateShaderBrightnessContrast();
		this.UpdateShaderRamps();
		this.UpdateShaderProjector();
	}

	public void UpdateShaderFog()
	{
		Shader.SetGlobalColor("_FogColor", this.fogColor);
		Shader.SetGlobalColor("_FogYColor", this.fogYColor);
		// The spans are sent as reciprocals so the shader can multiply: fogStart 10 and fogEnd 50
		// give y = 0.025.
		Shader.SetGlobalVector("_FogValues", new Vector4(this.fogStart, 1f / (this.fogEnd - this.fogStart), this.fogYStart, 1f / this.fogYScale));
	}

	public void UpdateShaderBrightnessContrast()
	{
		// Flash brightness adds to the base and flash contrast multiplies it. With no flash, the
		// flash terms are sent as 0 and 1, which leave the result unchanged.
		if (this.flashActive)
		{
			Shader.SetGlobalFloat("_Brightness", this.flashBrightness + this.brightness);
			Shader.SetGlobalFloat("_Contrast", this.flashContrast * this.contrast);
			Shader.SetGlobalFloat("_FlashBrightness", this.flashBrightness);
			Shader.SetGlobalFloat("_FlashContrast", this.flashContrast);
		}
		else
		{
			Shader.SetGlobalFloat("_Brightness", this.brightness);
			Shader.SetGlobalFloat("_Contrast", this.contrast);
			Shader.SetGlobalFloat("_FlashBrightness", 0f);
			Shader.SetGlobalFloat("_FlashContrast", 1f);
		}
	}

	public void UpdateShaderRamps()
	{
		if (this.shadingRampTex != null)
		{
			Shader.SetGlobalTexture("_Ramp", this.shadingRampTex);
		}
		if (this.rimRampTex != null)
		{
			Shader.SetGlobalTexture("_RimRamp", this.rimRampTex);
		}
	}

	public void UpdateShaderProjector()
	{
		this.UpdateProjectorTexture();
		this.UpdateProjectorMatrix();
		this.UpdateProjectorTexOffset();
	}

	public void UpdateProjectorTexture()
	{
		if (this.projectorTexture != null)
		{
			Shader.SetGlobalTexture("_ProjectorTex", this.projectorTexture);
		}
	}

	public void UpdateProjectorMatrix()
	{
		// Projection times world-to-camera maps world positions into the projector's clip space.
		// It must be re-sent whenever the projector camera moves, which Update does while
		// animateProjector is set.
		Shader.SetGlobalMatrix("_ProjMatrix", this.projector.projectionMatrix * this.projector.worldToCameraMatrix);
	}

	public void UpdateProjectorTexOffset()
	{
		Shader.SetGlobalVector("_ProjectorTexOffset", this.projectorTexOffset);
	}

	public void ComputeProjectorRect()
	{
		LWApplication instance = LWApplication.GetInstance();
		// Both sides are held at 1 or more, so a zero-sized screen never divides by zero.
		float aspect = Mathf.Max(1f, (float)instance.ScreenWidth) / Mathf.Max(1f, (float)instance.ScreenHeight);
		float rectHeight = 0.5f;
		// The rect takes half the viewport height and a width shrunk by the aspect ratio, pinned
		// to the top-right corner, so it is square in pixels. At 1920x1080 the aspect is about
		// 1.78 and the width 0.28125, giving 540 by 540 pixels.
		float rectWidth = rectHeight / aspect;
		this.projector.rect = new Rect(1f - rectWidth, 0.5f, rectWidth, rectHeight);
	}

	public void AnimateBrightness(float desiredBrightness, float seconds)
	{
		this.startBrightness = this.brightness;
		this.desiredBrightness = desiredBrightness;
		// The speed is progress per second, with seconds floored at 0.01 to avoid dividing by
		// zero. A zero duration starts progress at 1, so the next Update applies desiredBrightness
		// at once and ends the tween. With seconds 2, progress grows by 0.5 per second.
		this.brightnessAnimSpeed = 1f / Mathf.Max(0.01f, seconds);
		if (seconds == 0f)
		{
			this.brightnessAmount = 1f;
		}
		else
		{
			this.brightnessAmount = 0f;
		}
		this.animateBrightness = true;
	}

	public void RestoreBrightness(float seconds)
	{
		this.AnimateBrightness(this.defaultBrightness, seconds);
	}

	private void Update()
	{
		if (this.animateProjector)
		{
			this.UpdateProjectorMatrix();
		}
		if (this.animateProjectorTexture)
		{
			this.projectorTexOffset.x = this.projectorTexOffset.x + this.projectorTexPanSpeed.x * Time.deltaTime;
			this.projectorTexOffset.y = this.projectorTexOffset.y + this.projectorTexPanSpeed.y * Time.deltaTime;
			// Each axis is wrapped by a single step per frame: 1.02 becomes 0.02, and -0.01
			// becomes 0.99.
			if (this.projectorTexOffset.x >= 1f)
			{
				this.projectorTexOffset.x = this.projectorTexOffset.x - 1f;
			}
			else if (this.projectorTexOffset.x <= 0f)
			{
				this.projectorTexOffset.x = this.projectorTexOffset.x + 1f;
			}
			if (this.projectorTexOffset.y >= 1f)
			{
				this.projectorTexOffset.y = this.projectorTexOffset.y - 1f;
			}
			else if (this.projectorTexOffset.y <= 0f)
			{
				this.projectorTexOffset.y = this.projectorTexOffset.y + 1f;
			}
			this.UpdateProjectorTexOffset();
		}
		if (this.animateBrightness)
		{
			this.brightnessAmount = Mathf.Min(1f, this.brightnessAmount + Time.deltaTime * this.brightnessAnimSpeed);
			// Interpolates from the brightness captured when the tween began. The final value is
			// still sent on the frame progress reaches 1, before the tween stops.
			this.brightness = Mathf.Lerp(this.startBrightness, this.desiredBrightness, this.brightnessAmount);
			this.UpdateShaderBrightnessContrast();
			if (this.brightnessAmount >= 1f)
			{
				this.animateBrightness = false;
			}
		}
	}

	private void TextureFunc(Texture2D tex, params Gradient[] gradients)
	{
		Color[] pixels = new Color[tex.width];
		for (int i = 0; i < pixels.Length; i++)
		{
			// Maps the column to 0..1 across the full width, so the first pixel samples the
			// gradients at 0 and the last at 1. Every gradient is multiplied in, starting from
			// white.
			float t = (float)i / (float)(tex.width - 1);
			pixels[i] = Color.white;
			for (int j = 0; j < gradients.Length; j++)
			{
				pixels[i] *= gradients[j].Evaluate(t);
			}
		}
		tex.SetPixels(pixels);
	}

	private Texture2D GenerateGradientTexture(int width, int height, Gradient gradient)
	{
		// Built as RGB without mipmaps. Apply uploads the pixels, and clamping keeps samples near
		// either end from wrapping to the opposite end of the ramp.
		Texture2D texture = new Texture2D(width, height, TextureFormat.RGB24, false);
		this.TextureFunc(texture, new Gradient[]
		{
			gradient
		});
		texture.Apply();
		texture.wrapMode = TextureWrapMode.Clamp;
		return texture;
	}

	private void GenerateRamps()
	{
		this.shadingRampTex = this.GenerateGradientTexture(this.shadingRampWidth, 1, this.shadingRamp);
		this.rimRampTex = this.GenerateGradientTexture(this.rimRampWidth, 1, this.rimRamp);
	}

	public void BakeRamps()
	{
		this.GenerateRamps();
		this.UpdateShaderRamps();
	}

	/// <summary>
	/// Set by Awake and cleared by OnDestroy.
	/// </summary>
	public static LWShaderGlobals singleton;

	public float fogStart;

	public float fogEnd;

	public Color fogColor;

	public float fogYStart;

	public float fogYScale;

	public Color fogYColor;

	public float contrast;

	public float brightness;

	public float flashContrast;

	public float flashBrightness;

	public bool flashActive;

	private float defaultBrightness;

	public float kaiBrightness;

	private bool animateBrightness;

	private float startBrightness;

	private float desiredBrightness;

	private float brightnessAmount;

	private float brightnessAnimSpeed;

	public Texture2D shadingRampTex;

	public Texture2D rimRampTex;

	public int shadingRampWidth;

	public int rimRampWidth;

	public Gradient shadingRamp;

	public Gradient rimRamp;

	public Texture2D projectorTexture;

	public Camera projector;

	/// <summary>
	/// x and y carry the pan offset. Initialize sets z and w to 0, and nothing here changes them.
	/// </summary>
	public Vector4 projectorTexOffset;

	public bool animateProjector;

	public bool animateProjectorTexture;

	public bool emitBreath;

	public Vector2 projectorTexPanSpeed;

	public LWGfx[] footstepsPrefabs;

	public LWGfx groundImpactPrefab;

	public LightAnimator dynamicLightAnimator;
}
