/*
 * Copies the fog, brightness and contrast fields into global shader values on Awake, in edit mode
 * too. After changing the fields, call UpdateShader again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LWGlobalFog : MonoBehaviour
{
    public float fogStart;
    public float fogEnd;
    public Color fogColor;
    public float fogYStart;
    public float fogYScale;
    public Color fogYColor;
    public float brightness;
    public float contrast = 1.0f;
    void Awake()
    {
        UpdateShader();
    }
    public void UpdateShader()
    {
        Shader.SetGlobalColor("_FogColor", fogColor);
        Shader.SetGlobalColor("_FogYColor", fogYColor);
        // Packs the reciprocal of the fog range: start 10 and end 50 give 0.025.
        Shader.SetGlobalVector("_FogValues", new Vector4(fogStart, 1.0f / (fogEnd - fogStart), fogYStart, -fogYScale));
        Shader.SetGlobalFloat("_Brightness", brightness);        
        Shader.SetGlobalFloat("_Contrast", contrast);        
    }
}
