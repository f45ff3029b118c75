/*
 * Sets or fades the _Color of a UniTextBox through a property block. FadeTo starts from the color
 * last set and enables Update, which lerps to the target and disables itself when done. A zero or
 * negative duration sets the color at once.
 */
using UnityEngine;

[RequireComponent(typeof(UniTextBox))]
public class UniTextBoxColorAnimator : MonoBehaviour {
	
	private UniTextBox textBox;
	private MaterialPropertyBlock propertyBlock;
	
	private Color originalColor;
	private Color currentColor;
	
	private Color startColor;
	private Color endColor;
	
	private float amount;
	private float speed;
	
	// Use this for initialization
	void Awake () 
	{
		textBox = GetComponent<UniTextBox>();
		propertyBlock = new MaterialPropertyBlock();
		originalColor = textBox.TextColor;
		currentColor = originalColor;
		// Idle until FadeTo enables it.
		enabled = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		amount = Mathf.Min(amount+speed*Time.deltaTime, 1);
		
		currentColor = Color.Lerp( startColor, endColor, amount);
		
		SetColor(currentColor);
		
		if( amount >= 1 )
		{
			enabled = false;
		}
	}
	
	public void SetColor(Color color)
	{
		currentColor = color;
		// Clear drops earlier values so the block carries only this color.
		propertyBlock.Clear();
		propertyBlock.AddColor( "_Color", currentColor );
		textBox.SetPropertyBlock( propertyBlock );
	}
	
	public void FadeTo( Color color, float seconds )
	{
		// Starting from currentColor lets one fade interrupt another without a jump.
		startColor = currentColor;
		
		endColor = color;
		
		amount = 0;
		
		if( seconds > 0 )
		{
			speed = 1 / seconds;
			
			enabled = true;
		}
		else
		{
			amount = 1;
			
			SetColor( color );
		}
	}
}
