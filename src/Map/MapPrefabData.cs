using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Data held by a map prefab: the materials blotted in with the map page, the highlight atlas of its
/// locations, and the animation played the first time the map is shown at its initial location.
/// </summary>
public class MapPrefabData : MonoBehaviour
{
	// Materials of the map, animated with the content of the map page
	public Material[] materialList;
	
	// Atlas of the highlighted location sprites
	public UIAtlas highlightAtlas;
	
	// Location where the story starts on this map
	public string initialLocation;
	
	// The map has an animation to play when shown at its initial location
	public bool hasInitialAnimation;
	
	// Animation clip of the map played as initial animation
	public string initialAnimationName = "Intro";
	
	//
	// Place the map so that the initial location is at the center of the visible area
	//
	public void SetupInitialAnimation(MapMargins scrollMargins)
	{
		Transform location = transform.Find("Locations/" + initialLocation);
		
		Vector3 targetOffset = scrollMargins.centerWorldSpace - location.position;
		targetOffset.z = 0;
		
		MapMargins mapMargins = GetComponent<MapMargins>();
		transform.position = mapMargins.ComputeInclusionConstraint(transform.position + targetOffset, scrollMargins);
		
		if (hasInitialAnimation) {
			// Show the map as it is at the start of its animation
			Animation anim = GetComponent<Animation>();
			AnimationState state = anim[initialAnimationName];
			state.enabled = true;
			state.time = 0f;
			anim.Sample();
			state.enabled = false;
		}
	}
	
	//
	// Play the initial animation; the map is at full scale, inside the visible area, when it ends
	//
	public void PlayInitialAnimation(MapMargins scrollMargins, float maxScale, Action onEnded)
	{
		StartCoroutine(PlayInitialAnimationCo(scrollMargins, maxScale, onEnded));
	}
	
	private IEnumerator PlayInitialAnimationCo(MapMargins scrollMargins, float maxScale, Action onEnded)
	{
		Animation anim = GetComponent<Animation>();
		anim.Play(initialAnimationName);
		while (anim.IsPlaying(initialAnimationName)) {
			yield return null;
		}
		
		transform.localScale = new Vector3(maxScale, maxScale, maxScale);
		GetComponent<MapMargins>().ForceInclusionConstraint(scrollMargins);
		
		if (onEnded != null) {
			onEnded();
		}
	}
}
