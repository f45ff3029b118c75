/*
 * Drives a loading sprite that follows device tilt. While Visible is set, each frame reads the
 * accelerometer and smooths the tilt angle. It then snaps the rotation to the upright or
 * upside-down side of the current orientation and fades the sprite as the smoothed tilt drifts
 * from that side. When hidden, the sprite is kept fully transparent.
 */
using UnityEngine;

public class LoadingHint : MonoBehaviour
{
	private bool visible;
	
	private UISprite sprite;
	
	private float accAngle;
	
	public bool Visible
	{
		set { visible = value; }
	}
	
	
	/// Use this for initialization
	void Start()
	{
		visible = false;
		this.sprite = GetComponentInChildren<UISprite>();
		sprite.alpha = 0;
		sprite.MarkAsChanged();
		this.accAngle = 0;
	}

	// Update is called once per frame
	void Update()
	{
		if(visible)
		{
			float angle = this.transform.rotation.eulerAngles.z;
			float alpha = 1;
			LWApplication lwApp = LWApplication.GetInstance();
			float offset = Mathf.Max(lwApp.ScreenWidth, lwApp.ScreenHeight);
	        float shorterSize = Mathf.Min(lwApp.ScreenWidth, lwApp.ScreenHeight);
	        // Scales the longer side as if the short side were 1536 units, then takes 0.375 of it.
	        // For 1920x1080, 1920*1536/1080 ≈ 2730.7, which gives about 1024.
	        offset = offset * ( 1536.0f / shorterSize );
			offset *= 0.5f * 0.75f; // reducing settings done in UILP
			float xPosition = 506.88f;
			
			Vector3 accDirectionTemp = Input.acceleration;
			accDirectionTemp.Normalize();
			if(Mathf.Abs(accDirectionTemp.z) < 0.9f)
			{
				accDirectionTemp.z = 0;
				accDirectionTemp.Normalize();
                // Converts the tilt direction from radians to degrees and shifts it by 90.
                angle = 57.29578f * Mathf.Atan2(accDirectionTemp.y, accDirectionTemp.x) + 90;
				this.accAngle = Mathf.LerpAngle(this.accAngle, angle, 0.2f);
                float towardAngle = DeviceOrientationManager.Instance.isLandscape || DeviceOrientationManager.Instance.isAutorotationLandscape
                    ? 90
                    : 0;
				if(Mathf.Abs(Mathf.DeltaAngle(towardAngle, angle)) <= 90)
				{
                    float offsetAngle = Mathf.Abs(Mathf.DeltaAngle(towardAngle, this.accAngle));
					// Alpha stays 1 up to 20 degrees of smoothed offset and then falls linearly.
					// For example, 30 degrees gives 0.8 and 50 gives 0.
					alpha = (offsetAngle <= 20)
					? 1
					: 1 - (offsetAngle - 25) / 25;
                    angle = towardAngle;
				}
				// If the first branch ran, angle now equals towardAngle and is 180 away from this
				// side, so only one branch applies per frame.
				if(Mathf.Abs(Mathf.DeltaAngle(towardAngle+180, angle)) < 90)
				{
					offset = -offset;
					xPosition = -xPosition;

                    float offsetAngle = Mathf.Abs(Mathf.DeltaAngle(towardAngle + 180, this.accAngle));
                    alpha = (offsetAngle <= 20)
                    ? 1
                    : 1 - (offsetAngle - 25) / 25;

					
                    angle = towardAngle + 180;
				}

				transform.rotation = Quaternion.Euler(0, 0, angle);
				transform.localPosition = new Vector3(xPosition, offset, -5);
				
				sprite.alpha = alpha;
				sprite.MarkAsChanged();
			}
			else
			{
				// Always on portrait mode when three are facing directly up / deep down
				transform.rotation = Quaternion.Euler(0, 0, angle);
				transform.localPosition = new Vector3(xPosition, offset, -5);
				
				sprite.alpha = 1;
				sprite.MarkAsChanged();
			}
		}
		else
		{
			sprite.alpha = 0;
			sprite.MarkAsChanged();	
		}
	}
}
