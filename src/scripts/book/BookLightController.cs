/*
 * Places this light once on Awake in the upper-left corner (negative x, positive y), using the
 * landscape bookstand size from settings and the device aspect ratio.
 */
using UnityEngine;

public class BookLightController : MonoBehaviour 
{
	private float screenAspectRatio;
	private float landscapeTargetSize;
	private float portraitTargetSize;
	
	// Use this for initialization
	void Awake()
    {
        UpdatePosition();
	}
	
	// Update is called once per frame
	void Update() {
	}
	
	private void UpdatePosition()
    {
        screenAspectRatio = DeviceOrientationManager.Instance.AspectRatio;
        
        // Fits by height first, and by width if the width falls short. For example, size (20, 10)
        // at aspect 1.5 gives width 15, which is under 20, so 20 over 1.5 is about 13.33. Halved,
        // that gives x = -10 and y ≈ 6.67.
        float dimension = LandscapeSize.y;
        float width = dimension * screenAspectRatio;
        if (width < LandscapeSize.x) {
            dimension = LandscapeSize.x / screenAspectRatio;
        }
        dimension *= 0.5f;
        Vector3 position = transform.localPosition;
        position.y = dimension;
        position.x = -dimension * screenAspectRatio;
        transform.localPosition = position;
	}

    private Vector2 LandscapeSize {
        get { 
            string settingsName = string.Format("Bookstand/LandscapeSize");
            return LWApplication.GetInstance().Settings.GetVector2(settingsName);
        }
    }
}
