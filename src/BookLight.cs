/*
 * Every frame, in the editor as well, writes specularFactor and this object's world position (w
 * set to 1, a point) into each linked material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BookLight : MonoBehaviour {
	public Material[] linkedMaterials;
	public float specularFactor;

    void Update() {
		foreach (Material material in linkedMaterials) {
			material.SetFloat("_SpecularFactor", specularFactor);
			Vector4 pos = transform.position;
			pos.w = 1.0f;
			material.SetVector("_LightPos", pos);
		}
    }
}
