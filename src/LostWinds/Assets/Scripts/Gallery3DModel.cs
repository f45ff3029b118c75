/*
 * Per-model framing data that the gallery camera reads for centering, zoom and pan limits.
 */
using UnityEngine;

public class Gallery3DModel : MonoBehaviour
{
	public Transform cameraCenter;
	public float height;
	public float width;
	public float cameraZoomMin;
	public float cameraZoomMax;
	public float initialRotation;
}
