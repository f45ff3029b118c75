/*
 * Positions the shadow once on Awake, using the landscape size from settings and the device aspect
 * ratio.
 */
using UnityEngine;

public class BookShadowController : MonoBehaviour
{
	private float screenAspectRatio;

	private float landscapeTargetSize;

	private float portraitTargetSize;

	private void Awake()
	{
		this.UpdatePosition();
	}

	private void Update()
	{
	}

	/// <summary>
	/// Starts from the configured height and raises it when the width at that height would be
	/// narrower than the configured width. For example, size (16, 9) at aspect 1.5: 13.5 &lt; 16,
	/// so the height becomes 10.67; halved, that places the shadow at x = 8, y = -5.33.
	/// </summary>
	private void UpdatePosition()
	{
		this.screenAspectRatio = DeviceOrientationManager.Instance.AspectRatio;
		float height = this.LandscapeSize.y;
		float width = height * this.screenAspectRatio;
		if (width < this.LandscapeSize.x)
		{
			height = this.LandscapeSize.x / this.screenAspectRatio;
		}
		height *= 0.5f;
		Vector3 localPosition = base.transform.localPosition;
		localPosition.y = -height;
		localPosition.x = height * this.screenAspectRatio;
		base.transform.localPosition = localPosition;
	}

	private Vector2 LandscapeSize
	{
		get
		{
			string key = string.Format("Bookstand/LandscapeSize", new object[0]);
			return LWApplication.GetInstance().Settings.GetVector2(key, default(Vector2));
		}
	}
}
