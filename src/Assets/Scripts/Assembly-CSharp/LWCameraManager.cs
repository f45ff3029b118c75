/*
 * Exposes static portrait and landscape events, raised by SetPortrait and SetLandscape only when
 * something is subscribed.
 */
using UnityEngine;

public class LWCameraManager : MonoBehaviour {

	private void SetLandscape()
	{
		if(GoToLandscape != null) GoToLandscape();
	}
	
	private void SetPortrait()
	{
		if(GoToPortrait != null)GoToPortrait();
	}
	
	public static event GoToPortrait GoToPortrait;
	public static event GoToLandscape GoToLandscape;
	
	// Use this for initialization
	private void Start () {
		
	}
}
