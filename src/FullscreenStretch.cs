using UnityEngine;

/// <summary>
/// Projects the transform onto the specified orthographic camera's view frustum.
/// Useful for background images.
/// </summary>
public class FullscreenStretch : MonoBehaviour
{
	// The orthographic camera whose view the transform fills.
	public Camera refCamera;
	
	void Awake()
	{
		Stretch();
	}
	
	void Start ()
	{
		Stretch();
	}
	
	void Update()
	{
		Stretch();
	}

    /// <summary>
    /// Runs every frame so it follows changes in camera size or aspect. It does nothing without an
    /// orthographic camera.
    /// </summary>
    private void Stretch()
	{
		if (refCamera != null && refCamera.isOrthoGraphic)
		{
			float height = refCamera.orthographicSize * 2.0f;
			float width = height * refCamera.aspect;
			// Adds 10 units in each dimension. Size 5 at aspect 1.5 gives 25 x 20 instead of 15 x
			// 10.
			width += 10.0f;
			height += 10.0f;
			transform.localScale = new Vector3(width, height, 1);
		}
	}
}
