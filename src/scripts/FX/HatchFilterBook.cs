/*
 * Renders its camera manually into an offscreen texture each LateUpdate. It draws that texture on
 * a screen-sized quad through a copy of the hatch material, passing the two blot sliders as _Alpha
 * and _Alpha2.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class HatchFilterBook : MonoBehaviour
{

	public Material hatchMaterial;

	private Material _hatchMaterial;
	private RenderTexture _renderTexture;
	
	private Mesh _quadMesh;
	private Matrix4x4 _matrix;
	
	[Range(0f, 1f)]
	public float blotInk;
	[Range(0f, 1f)]
	public float blot3D;
	
	void Start () {
		Rect rect = camera.pixelRect;
		_renderTexture = new RenderTexture(Mathf.CeilToInt(rect.width), Mathf.CeilToInt(rect.height), 16);
		camera.targetTexture = _renderTexture;
		// Disabling the camera stops automatic rendering, so the explicit Render call in
		// LateUpdate is what fills the texture.
		camera.enabled = false;
		
		_hatchMaterial = new Material(hatchMaterial);
		_hatchMaterial.mainTexture = _renderTexture;
		
		_quadMesh = new Mesh();
		_quadMesh.vertices = new Vector3[]{
			new Vector3(-0.5f, -0.5f, 0f),
			new Vector3(-0.5f, 0.5f, 0f),
			new Vector3(0.5f, 0.5f, 0f),
			new Vector3(0.5f, -0.5f, 0f)
		};
		_quadMesh.uv = new Vector2[]{
			new Vector2(0f,0f),
			new Vector2(0f,1f),
			new Vector2(1f,1f),
			new Vector2(1f,0f),
		};
		_quadMesh.triangles = new int[]{0,1,2,0,2,3};
		
		// The unit quad from -0.5 to 0.5 is scaled to the pixel rectangle and centered on it. A
		// 1920x1080 rect at the origin therefore spans 0 to 1920 by 0 to 1080 at this object's z.
		_matrix = Matrix4x4.TRS(new Vector3(rect.center.x, rect.center.y, transform.position.z), Quaternion.identity, new Vector3(rect.width, rect.height, 1f));
	}
	
	void OnDestroy()
	{
		Destroy(_renderTexture);
		Destroy(_hatchMaterial);
	}
	
	void LateUpdate()
	{
		camera.Render();
		
		_hatchMaterial.SetFloat("_Alpha", blotInk);
		_hatchMaterial.SetFloat("_Alpha2", blot3D);
		
		Graphics.DrawMesh(_quadMesh, _matrix, _hatchMaterial, gameObject.layer);
	}

}
