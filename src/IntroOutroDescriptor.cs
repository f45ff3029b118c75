/*
 * Holds timing and color settings for the intro, win and fail sequences as a ScriptableObject
 * asset; this class never sets the static instance field itself.
 */
using UnityEngine;

public class IntroOutroDescriptor : ScriptableObject {
	
	public Color introWeights;
	public float introStillTime;
	public float introDuration;
	
	public Color winWeights;
	public float winDelay;
	public float winDuration;
	public float winStillTime;
	
	public Color failWeights;
	public float failDelay;
	public float failDuration;
	public float failStillTime;
	public Color failFinalBodyColor;
	public Color failFinalWeaponColor;
	
	public static IntroOutroDescriptor instance;

}
