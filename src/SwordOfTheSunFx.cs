/*
 * Fades a material's _Emission between 0 and 1 with smoothstep easing. It is not a component, so
 * its owner must call Update each frame. TurnOn or TurnOff choose which step runs and at what
 * rate, and the step clears itself once it reaches its end.
 */
using UnityEngine;

public class SwordOfTheSunFX {
	
	private VoidDelegate updateDelegate;
	
	private Material swordOfTheSunMaterial;
	
	private float emission;
	/// <summary>
	/// amount is shared by both directions, so switching direction mid-fade continues from the
	/// current level.
	/// </summary>
	private float amount;
	private float speed;
	
	public void Init( Material material )
	{
		swordOfTheSunMaterial = material;
		
		swordOfTheSunMaterial.SetFloat("_Emission",0);

	}
	
	public void TurnOn()
	{
		TurnOn(1);
		
	}
	
	public void TurnOff()
	{
		TurnOff(1);
	}
	
	public void TurnOn(float seconds)
	{
		updateDelegate = new VoidDelegate( UpdateTurnOn );
		// speed is progress per second; seconds 2 gives 0.5, so a full ramp takes two seconds.
		speed = 1 / seconds;
	}
	
	public void TurnOff(float seconds)
	{
		updateDelegate = new VoidDelegate( UpdateTurnOff );
		speed = 1 / seconds;
	}
	
	public void Update()
	{
		if( updateDelegate != null ) 
		{
			updateDelegate();
			UpdateGlow();
		}
	}
	
	private void UpdateGlow()
	{
	}
	
	private void UpdateTurnOn()
	{
		amount = Mathf.Min(1,amount+Time.deltaTime * speed );
		
		emission = Mathf.SmoothStep(0,1,amount);
		
		swordOfTheSunMaterial.SetFloat( "_Emission",emission );
		
		if( amount >= 1 )
			updateDelegate = null;
	}
	
	private void UpdateTurnOff()
	{
		amount = Mathf.Max(0,amount - Time.deltaTime * speed );
		
		emission = Mathf.SmoothStep(0,1,amount);
		
		swordOfTheSunMaterial.SetFloat( "_Emission",emission );
		
		if( amount <= 0 )
			updateDelegate = null;
	}
}
