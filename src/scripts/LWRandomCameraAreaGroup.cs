/*
 * Describes one angular sector and its child cameras, handing them out at random without repeats
 * until every one has been used. Awake derives the sector from area and collects the child
 * cameras; Start deactivates their game objects. GetRandomCamera refills the pool when empty,
 * picks one, disables the Camera component on the others still in the pool and removes the pick,
 * so a camera comes back only after the pool is rebuilt.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("LoneWolf/Random Camera Group")]
public class LWRandomCameraAreaGroup : MonoBehaviour
{
	public float minAngle;
	public float maxAngle;
	public LWRandomCameraGroupPosition area;
	private Camera[] randomCameras;
	public Camera introCamera;
	
	private List<Camera> availableRandomCameras;
	
	void Awake()
	{
		// For these four areas, any angles set in the inspector are replaced.
		switch(area)
		{
		case LWRandomCameraGroupPosition.LEFT:
			minAngle = -90;
			maxAngle = -20;
			break;
		case LWRandomCameraGroupPosition.CENTER:
			minAngle = -20;
			maxAngle = 20;
			break;
		case LWRandomCameraGroupPosition.RIGHT:
			minAngle = 20;
			maxAngle = 90;
			break;
		case LWRandomCameraGroupPosition.NOT_POSITIONAL:
			minAngle = -90;
			maxAngle = 90;
			break;
		}	
		
		randomCameras = GetComponentsInChildren<Camera>();
		availableRandomCameras = new List<Camera>();
	}
	
	// Use this for initialization
	void Start ()
	{
		DisableRandomCameras();
	}
	
	public float GetMiddleAngle()
	{
		// For example, LEFT gives a middle of -55 and a width of 70.
		return (this.minAngle + this.maxAngle) * 0.5f;
	}
	
	public float GetWholeAngle()
	{
		return this.maxAngle - this.minAngle;
	}
	
	public bool IsDefaultArea()
	{
		// True only for the NOT_POSITIONAL range.
		return (this.minAngle == -90 && this.maxAngle == 90);
	}
	
	public void DisableRandomCameras()
	{
		foreach(Camera camera in randomCameras)
		{
			camera.gameObject.SetActive(false);
		}
	}
	
	private void BuildRandomCameraList()
	{
		foreach(Camera camera in randomCameras)
		{
			this.availableRandomCameras.Add(camera);
		}
	}
	
	public Camera GetRandomCamera()
	{
		if(availableRandomCameras.Count == 0)
		{
			BuildRandomCameraList();
		}
		
		int randomIndex = Random.Range(0, availableRandomCameras.Count);
		
		for(int index = 0; index < availableRandomCameras.Count; index++)
		{
			if(index != randomIndex)
			{
				availableRandomCameras[index].enabled = false;
			}
		}
		
		Camera camera = availableRandomCameras[randomIndex];
		availableRandomCameras.RemoveAt(randomIndex);
		
		return camera;
	}
}
