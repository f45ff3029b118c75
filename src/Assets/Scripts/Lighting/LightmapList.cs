/*
 * Keeps, for each scene name, the lightmap textures that scene uses, stored as an asset list;
 * UsesLightmap reports whether a texture equals any of them.
 */
using UnityEngine;

[System.Serializable]
public class SceneData {
    public string sceneName;
    public Texture2D[] lightmaps;

    public bool UsesLightmap(Texture2D t2d)
    {
        foreach(Texture2D lightmap in lightmaps)
        {
            if (t2d == lightmap)
                return true;
        }
        return false;
    }
}

public class LightmapList : ScriptableObject {
    public SceneData[] list;
}
