using UnityEngine;

/// <summary>
/// Drives a potion's _Emission as a fill level. OnUse animates it down to zero over 0.8 seconds,
/// OnHide snaps it back to full, and OnShow tints the shared material's emissive color from an item
/// or a given color.
/// </summary>
public class PotionDrinkFx : BeltItemFX {
	
	public Renderer potionRenderer;
	
	private float animAmount;
	private float fillAmount;
	private float startFill;
	private float desiredFill;
	private float speed;
	
	void Awake() {
		// Update runs only while a fill animation is in progress: AnimateFill enables it, and it
		// disables itself at the end.
		enabled = false;		
		fillAmount = 1;
	}
	
	void Update() {
		// Example: with seconds 0.8, speed is 1.25, so progress reaches 1 after 0.8 seconds of
		// frames.
		animAmount = Mathf.Min( 1, animAmount + Time.deltaTime * speed );
		
		fillAmount = Mathf.Lerp( startFill, desiredFill, animAmount );
		
		potionRenderer.material.SetFloat("_Emission",fillAmount);
		
		if ( animAmount >= 1 ) {
			enabled = false;
		}
	}
	
	public override void OnShow( LWItem item ) {
		potionRenderer.sharedMaterial.SetColor( "_EmissiveColor", item.ItemColor );
	}
	
	public override void OnShow( Color color ) {
		potionRenderer.sharedMaterial.SetColor("_EmissiveColor",color);
	}
	
	public override void OnUse() {
		AnimateFill(0,0.8f);
	}
	
	public override void OnHide() {
		FillImmediate(1);
	}
	
	public void AnimateFill( float fillAmount, float seconds ) {
		// Starting from the current level lets a new animation pick up where an unfinished one
		// stopped.
		startFill = this.fillAmount;
		
		desiredFill = fillAmount;
		
		// Zero duration jumps straight to the target on the next Update, and speed is left
		// unchanged.
		if ( seconds == 0 )
			animAmount = 1;
		else {
			animAmount = 0;
			speed = 1 / seconds;
		}
		
		enabled = true;
	}
	
	public void FillImmediate( float fillAmount ) {
		
		this.fillAmount = fillAmount;	
		
		potionRenderer.material.SetFloat("_Emission",fillAmount);
	}
}
