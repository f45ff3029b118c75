/*
 * Shows a copy of a map full screen. The copy slides in, waits for a click, slides out and is then
 * destroyed. Awake publishes the single instance and hides the object until Show is called. Show
 * subscribes to orientation changes at once, and it subscribes Hide to page clicks only after the
 * slide-in ends. Hide removes both subscriptions, destroys the copy, deactivates the object and
 * disables PageInputBypass.
 */
using UnityEngine;
using System;

public class FullscreenMap : MonoBehaviour
{
	public Transform rootObj;
	public UniTextBox label;
	
	private static FullscreenMap instance;
	private MapMargins screenMargins;
	
	private GameObject mapClone;
	private bool rotating = false;
	
	private DeviceOrientationManager.OrientationMask maskSave;
	
	public static FullscreenMap Instance
	{
		get
		{
			return instance;
		}
	}
	
	private void Awake()
	{
		instance = this;
		screenMargins = rootObj.GetComponent<MapMargins>();
		// Deactivating right after Awake keeps the map hidden while Instance stays available to
		// callers.
		gameObject.SetActive(false);
	}
	
	private void OnDestroy()
	{
		instance = null;
	}
	
	// ---
	// Public methods
	// ---
	
	public void Show(GameObject mapObject, string locationName)
	{
		PageInputBypass.Instance.Enable();
		
		// A location such as "A/B" is shown as "A - B".
		label.text = locationName.Replace("/", " - ");
		label.FormatText(null, false);
		
		DeviceOrientationManager orientationManager = DeviceOrientationManager.Instance;
		orientationManager.OrientationChangedEventHandler += OnDeviceOrientationChanged;
		Vector3 initialPosition;
        // In landscape the map enters from 3000 units to the left. In portrait the root is turned
        // -90 degrees, scaled by 1/AspectRatio and enters from 3000 units above.
        if (orientationManager.isLandscape)
        {
            rootObj.localRotation = Quaternion.identity;
            rootObj.localScale = Vector3.one;
            initialPosition = new Vector3(-3000, 0, 0);
        }
        else
        {
            rootObj.localRotation = Quaternion.Euler(0, 0, -90);
            rootObj.localScale = Vector3.one / DeviceOrientationManager.Instance.AspectRatio;
            initialPosition = new Vector3(0, 3000, 0);
        }
		// The size never drops below 768. For example, an AspectRatio of 1.2 gives 1024 / 1.2 ≈
		// 853.
		camera.orthographicSize = Mathf.Max(768, 1024 / DeviceOrientationManager.Instance.AspectRatio);
		
		mapClone = Instantiate(mapObject) as GameObject;
		mapClone.transform.parent = rootObj;
		mapClone.transform.localPosition = new Vector3(0, 0, -15);
		mapClone.transform.localRotation = Quaternion.identity;
		
		MapMargins margins = mapClone.GetComponent<MapMargins>();
		// The copy is scaled to fit within the margins set on rootObj.
		margins.ScaleToFit(screenMargins);

		mapClone.SetLayerRecursively(LayerMask.NameToLayer("FullscreenMap"));
		
		MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
		propertyBlock.AddFloat("_BorderMask", 0.0f);
		
		// Activation comes before the GetComponentsInChildren calls, which by default skip
		// inactive objects, so the renderers, panels and splines would otherwise be missed.
		gameObject.SetActive(true);
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.SetPropertyBlock(propertyBlock);
		foreach (UIPanel r in GetComponentsInChildren<UIPanel>())
		{
			r.Refresh();
			r.SetPropertyBlock(propertyBlock);
		}
		foreach (LWSpline r in GetComponentsInChildren<LWSpline>())
			r.SetPropertyBlock(propertyBlock);
		foreach (MapLocation l in GetComponentsInChildren<MapLocation>())
			l.InitializeCloneForFullscreenMap();
			
		AudioManager.instance.PlaySound("sfx_worldmap_in");
		
		BookGuiManager.Instance.FadeToBlack();
		// Over one real-time second, t runs from 0 to 1 and moves the root from initialPosition to
		// the origin. Hide is attached to clicks only at the end, so clicks during the slide-in
		// are ignored.
		TimeManager.AnimateValueRealTime(this, 1.0f, true,
			(t) => { rootObj.localPosition = initialPosition * (1 - t); },
			() => { PageInputBypass.Instance.OnClickEventHandler += Hide; });
	}
	
	private void Hide()
	{
		PageInputBypass.Instance.OnClickEventHandler -= Hide;
		AudioManager.instance.PlaySound("sfx_worldmap_out");
		
		// The exit direction follows the current orientation, which may differ from the one used
		// when the map was shown.
		Vector3 finalPosition = DeviceOrientationManager.Instance.isLandscape ? new Vector3(-3000, 0, 0) : new Vector3(0, 3000, 0);

		BookGuiManager.Instance.FadeFromBlack();
		// The root moves from the origin to finalPosition. The copy and the subscriptions are
		// released only when the animation completes.
		TimeManager.AnimateValueRealTime(this, 1.0f, true,
			(t) => { rootObj.localPosition = finalPosition * t; },
			() =>
			{
		        Destroy(mapClone);
		        mapClone = null;
		        gameObject.SetActive(false);

				PageInputBypass.Instance.Disable();
		        DeviceOrientationManager.Instance.OrientationChangedEventHandler -= OnDeviceOrientationChanged;
			});
	}
	
	// ---
	// Event handling
	// ---
	
	private void OnDeviceOrientationChanged(ScreenOrientation sourceOrientation, ScreenOrientation targetOrientation, bool animated)
	{
		// Repeats Show's rotation and scale setup while the map is visible, so the map follows the
		// device when it is rotated.
		if (targetOrientation.IsLandscape())
		{
            rootObj.localRotation = Quaternion.identity;
			rootObj.localScale = Vector3.one;
        }
		else
		{
			rootObj.localRotation = Quaternion.Euler(0, 0, -90);
			rootObj.localScale = Vector3.one / DeviceOrientationManager.Instance.AspectRatio;
		}
	}
}
