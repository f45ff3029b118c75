/*
 * Plays a colored fullscreen flash through one scene-wide instance. Flash sets the sprite color
 * for the effect type and starts a clip on the parent's Animation. While that clip plays, Update
 * calls MarkAsChanged on the sprite every frame and stops once the clip ends. Awake throws if a
 * second instance exists, and OnDestroy frees the slot.
 */
using UnityEngine;

public class BookFullscreenEffect : MonoBehaviour 
{
	static private BookFullscreenEffect instance;
	
	private bool animating;
	private Animation animationController;
	private UIFreeSprite flashSprite;
	
	public Color qteIntroColor;
	public Color healthColor;
	public Color enduranceColor;
	public Color kaiColor;
	
	public enum EffectType
	{
		QteIntro,
		HealthLoss,
		EnduranceLoss,
		KaiLoss
	}
	
	void Awake()
	{
		if(instance != null)
		{
			throw new System.Exception(string.Format("An object of type {0} already exists: {1}", this.GetType().ToString(), instance.name));
		}
		
		instance = this;
		
		animating = false;
		// The Animation is read from the parent transform, so this object needs a parent that
		// carries the clips.
		animationController = transform.parent.animation;
		flashSprite = GetComponent<UIFreeSprite>();
	}

	void OnDestroy()
	{
		instance = null;
	}
	
	static public BookFullscreenEffect Instance()
	{
		return instance;
	}
	
	void Update()
	{
		if(animating)
		{
			flashSprite.MarkAsChanged();
			if(!animationController.isPlaying)
			{
				animating = false;
			}
		}
	}
	
	void SetColor(Color c)
	{
		// Alpha is forced to zero, so only the RGB of the inspector colors is used.
		c.a = 0;
		flashSprite.color = c;
	}
	
	public void Flash(EffectType type)
	{
		animating = true;
		switch(type)
		{
			case EffectType.QteIntro:
				SetColor(qteIntroColor);		
				animationController.Play("FullscreenEffect");
				break;
			case EffectType.HealthLoss:
				SetColor(healthColor);		
				// The three stat-loss types share the "FullscreenEffectEarly" clip and differ only
				// in color.
				animationController.Play("FullscreenEffectEarly");
				break;
			case EffectType.EnduranceLoss:
				SetColor(enduranceColor);		
				animationController.Play("FullscreenEffectEarly");
				break;
			case EffectType.KaiLoss:
				SetColor(kaiColor);		
				animationController.Play("FullscreenEffectEarly");
				break;
				
		}
	}
}
