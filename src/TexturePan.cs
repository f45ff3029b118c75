/*
 * Scrolls the material's main texture offset at panSpeed per second, starting from its original
 * offset and timed from Awake.
 */
using UnityEngine;

public class TexturePan : MonoBehaviour {
	
	public Vector2 panSpeed;
	private Material material;
	private Vector2 baseOffset;
	private float startTime;
	
	// Use this for initialization
	void Awake () 
	{
		material = renderer.material;
		baseOffset = material.mainTextureOffset;
		startTime = Time.time;
	}
	
	// Update is called once per frame
	void Update () 
	{
		float time = Time.time - startTime;
		Vector2 offset;
		// Repeat wraps each axis into 0..1, so the offset stays small over long run times; with
		// speed 0.3, 4 seconds gives 0.2.
		offset.x = baseOffset.x + Mathf.Repeat( panSpeed.x * time, 1 );
		offset.y = baseOffset.y + Mathf.Repeat( panSpeed.y * time, 1 );
		material.mainTextureOffset = offset;
	}
}
