/*
 * Shows a 3D model on a page by rendering it with this object's camera into a texture placed on a
 * viewport renderer. The intro's setup instantiates the lighting globals, the content and its
 * light, positions them at the locators and starts the camera. Intro and exit updates then copy
 * blotInk and blot3D into the viewport shader's alpha values. The exit's finish tears this down:
 * camera off, render texture released, beforeContentDestroyed called, and the three spawned
 * objects destroyed.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Content3DAnimation : ContentAnimation
{
	public string contentName = "Unknown";
	public string contentLightName = "Unknown";
	
	public string contentPrefabName;
	public Transform contentLocator;
	
	public string contentLightPrefabName;
	public Transform contentLightLocator;

    public Action<GameObject, GameObject> onContentInstantiated;
    public Action<GameObject, GameObject> beforeContentDestroyed;

    GameObject contentObj;
    Transform contentTr;

    GameObject contentLightObj;
    GameObject globalsObj;

    public Renderer viewport;

    [Range(0f, 1f), DoNotSerialize]
    public float blotInk;
    [Range(0f, 1f), DoNotSerialize]
    public float blot3D;

    bool stopAnimation = false;
    /// <summary>
    /// True when the viewport shader has a second alpha, which then carries blot3D while the first
    /// carries blotInk.
    /// </summary>
    bool twoPassMaterial;

    void Awake()
    {
        // The camera stays off until the intro creates its render target.
        camera.enabled = false;
        twoPassMaterial = viewport.material.HasProperty("_Alpha2");
    }

	void PreInit_Intro()
	{
        // The globals contain the light sources for the 3D content
        GameObject globalsAsset = Resources.Load<GameObject>(BookResourceManager.Content3DGlobalsPrefab);
        globalsObj = Instantiate(globalsAsset) as GameObject;
        globalsObj.name = "_3DContentGlobals";

        GameObject content = Resources.Load<GameObject>(contentPrefabName);
        contentObj = Instantiate(content, Vector3.zero, Quaternion.identity) as GameObject;
        contentObj.name = contentName;
        contentTr = contentObj.transform;

        Animation animation = contentObj.GetComponent<Animation>();
        if (animation != null)
        {
            // An auto-playing animation would start on spawn; remembering that lets the first
            // intro update stop it and the intro finish restart it.
            stopAnimation = animation.playAutomatically;
        }

        GameObject contentLight = Resources.Load<GameObject>(contentLightPrefabName);
        contentLightObj = Instantiate(contentLight, Vector3.zero, Quaternion.identity) as GameObject;
        contentLightObj.name = contentLightName;
        Transform contentLightTr = contentLightObj.transform;

        if (onContentInstantiated != null)
        {
            onContentInstantiated(contentObj, contentLightObj);
        }

        // Needs to be last because it may override transform
        contentTr.position = contentLocator.position;
        contentTr.rotation = contentLocator.rotation;
        contentTr.localScale = contentLocator.localScale;

        contentLightTr.position = contentLightLocator.position;
        contentLightTr.rotation = contentLightLocator.rotation;

        // Create the render texture
        float scale = 0.75f;
        // The texture is three quarters of the viewport's local scale, floored; a viewport scaled
        // 800 by 600 yields a 600 by 450 texture.
        int width = Mathf.FloorToInt(viewport.transform.localScale.x * scale);
        int height = Mathf.FloorToInt(viewport.transform.localScale.y * scale);

        RenderTexture renderTexture = new RenderTexture(width, height, 16); // 16 depth bits
        camera.targetTexture = renderTexture;

        camera.enabled = true;

        // Set our render texture on top of the viewport
        viewport.material.mainTexture = renderTexture;

        // We want to come into existence initially as we're blotted out
        viewport.material.SetFloat("_Alpha", 0);
        if (twoPassMaterial)
        {
            viewport.material.SetFloat("_Alpha2", 0);
        }
	}
	
	void Update_Intro()
	{
        if (stopAnimation)
        {
            stopAnimation = false;
            // Runs only once, on the first intro update, so the model stays still while it is
            // blotted in.
            contentObj.GetComponent<Animation>().Stop();
        }

        if (twoPassMaterial)
        {
            viewport.material.SetFloat("_Alpha", blotInk);
            viewport.material.SetFloat("_Alpha2", blot3D);
        }
        else
        {
            // A single-pass shader has only _Alpha, so it follows blot3D alone.
            viewport.material.SetFloat("_Alpha", blot3D);
        }
	}
	
	void Finalize_Intro()
	{
        viewport.material.SetFloat("_Alpha", 1);
        if (twoPassMaterial)
        {
            viewport.material.SetFloat("_Alpha2", 1);
        }

        // Replays the animation that was stopped during the intro, but only if its prefab was set
        // to play automatically.
        Animation animation = contentObj.GetComponent<Animation>();
        if (animation != null && animation.playAutomatically)
        {
            animation.Play();
        }
    }
	
	void PreInit_Exit()
	{
        // If we somehow had start with these values, make sure they are set correctly
        viewport.material.SetFloat("_Alpha", 1);
        if (twoPassMaterial)
        {
            viewport.material.SetFloat("_Alpha2", 1);
        }

        // The model is held still for the whole exit.
        Animation animation = contentObj.GetComponent<Animation>();
        if (animation != null)
        {
            animation.Stop();
        }
	}
	
	void Update_Exit()
	{
        if (twoPassMaterial)
        {
            viewport.material.SetFloat("_Alpha", blotInk);
            viewport.material.SetFloat("_Alpha2", blot3D);
        }
        else
        {
            viewport.material.SetFloat("_Alpha", blot3D);
        }
	}
	
	void Finalize_Exit()
	{
		// Turn off the camera
        camera.enabled = false;

        // Remove the render texture
        RenderTexture renderTexture = camera.targetTexture;
        // The texture is detached from both camera and viewport before it is destroyed, and only
        // if one exists, so a finish with no prior intro setup skips this step.
        if (renderTexture != null)
        {
            camera.targetTexture = null;
            viewport.material.mainTexture = null;
            Destroy(renderTexture);
        }

        // Called while the content and light still exist, so listeners can read or detach from
        // them.
        if (beforeContentDestroyed != null)
        {
            beforeContentDestroyed(contentObj, contentLightObj);
        }

		// Clean up the 3D content and light
        if (contentObj != null)
        {
            Destroy(contentObj);
        }
		
        if (contentLightObj != null)
        {
            Destroy(contentLightObj);
        }

        if (globalsObj != null)
        {
            Destroy(globalsObj);
        }
	}
}
