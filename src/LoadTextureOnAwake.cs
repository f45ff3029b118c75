/*
 * Awake sets each entry's Resources texture on the target material's named property.
 */
using UnityEngine;

[System.Serializable]
public class TextureEntry
{
	public string propertyName;
	public string texturePath;
}

public class LoadTextureOnAwake : MonoBehaviour {

	public Renderer target;
	public TextureEntry[] textures;

	void Awake()
	{
		foreach(TextureEntry t in textures)
		{
			// An unfound path returns null, and that null is still set.
			Texture texture = Resources.Load<Texture>( t.texturePath );
			target.material.SetTexture(t.propertyName, texture);
		}
	}
}
