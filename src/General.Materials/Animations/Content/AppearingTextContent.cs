/*
 * Reveals or hides a text box by feeding a shader threshold through a material property block.
 * When a cycle starts, SetAnimationData measures the box's top edge and height and rescales the
 * animation speed. Each update then maps the public threshold onto a vertical position.
 */
using UnityEngine;

/// <summary>
/// puts content animation state into one overall animation
/// </summary>
public class AppearingTextContent: ContentAnimation
{
	public float threshold = 0f;
	
	UniTextBox textBox;
	// property block to modify the animation threshold value
	MaterialPropertyBlock propertyBlock;
	float topY;
	float height;
	
	protected override void DoInitComponent()
	{
		base.DoInitComponent();
      	textBox = GetComponent<UniTextBox>();
	}
	
	void SetThreshold(float value)
	{
		propertyBlock = propertyBlock.AllocateOrClear();
		propertyBlock.AddFloat("_Threshold", value);
		textBox.SetPropertyBlock(propertyBlock);
	}
	
	void UpdateThreshold()
	{
		// Threshold 0 gives the top edge and 1 gives topY minus height; with topY 512, height 256
		// and threshold 0.5, y is 384 and 0.375 is sent.
		float y = topY - threshold * height;
		SetThreshold((y)/1024f);
	}
	
	#region Intro cycle
	void PreInit_Intro()
	{
		textBox.deferRender = false;
	}
	
	void PostInit_Intro()
	{
		SetAnimationData();
		SetThreshold(2f);
	}
	
	void Update_Intro()
	{
		UpdateThreshold();
	}
	
	void Finalize_Intro()
	{
		SetThreshold(-2f);
	}
	#endregion
	
	#region ExitNOW cycle
	void PostInit_Exit()
	{
		SetAnimationData();
		SetThreshold(-1f);
	}
	
	void Update_Exit()
	{
		UpdateThreshold();
	}
	
	void Finalize_Exit()
	{
		SetThreshold(2f);
	}
	#endregion
	
	void SetAnimationData()
	{
		float localY;
		float scaleX;
		float scaleY;
		
		UniTextBox ut = GetComponent<UniTextBox>();
		if(ut != null)
		{
			var transform = base.transform.localToWorldMatrix * ut.contentMatrix;
			localY = transform[1,3];
			scaleX = transform[0,0];
			scaleY = transform[1,1];
		}
		else
		{
			localY = base.transform.position.y;
			scaleX = base.transform.lossyScale.x;
			scaleY = base.transform.lossyScale.y;
		}
		
		float paddingAngle = 10f; // Degrees
		// With scaleX 100, tan of ten degrees is about 0.176, giving 17.6, which is halved to 8.8
		// and added to the height.
		float border = Mathf.Abs(scaleX * Mathf.Tan(-paddingAngle * Mathf.Deg2Rad));
		border *= 0.5f;  // each side
		
		// because some spaces have height and some don't, need to do this here and not prefab
		topY = localY + scaleY * 0.5f;
		height = scaleY + border;
		
		if(height == 0f)
		{
			height = 1f;
		}
		
		string timeKey = string.Format("Book/Page/AnimationTriggerTime");
		float animationTriggerTime = LWApplication.GetInstance().Settings.GetFloat(timeKey, 0f);
		
		// Normalize animation speed
		float animationSpeed = 2048 / (animationTriggerTime * height);
		currentAnimationData.state.speed *= animationSpeed;
	}
}
