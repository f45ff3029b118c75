// Stand-in for NGUI's NGUITools (NGUI is absent): the helpers the game calls, working on the stand-in's objects.
using UnityEngine;

public static class NGUITools
{
    /// <summary>Sends the message to every active object, as NGUI does.</summary>
    public static void Broadcast(string funcName)
    {
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>())
            if (go.activeInHierarchy)
                go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Puts the object and all its children on the layer.</summary>
    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform child in go.transform)
            SetLayer(child.gameObject, layer);
    }

    /// <summary>Adds a child named "Sprite" holding a UISprite of the atlas, on the parent's layer and above its widgets.</summary>
    public static UISprite AddSprite(GameObject go, UIAtlas atlas, string spriteName)
    {
        int depth = -1;
        foreach (UIWidget widget in go.GetComponentsInChildren<UIWidget>())
            depth = Mathf.Max(depth, widget.depth);
        var child = new GameObject("Sprite");
        child.layer = go.layer;
        child.transform.SetParent(go.transform, false);
        child.transform.localPosition = Vector3.zero;
        child.transform.localRotation = Quaternion.identity;
        child.transform.localScale = Vector3.one;
        UISprite sprite = child.AddComponent<UISprite>();
        sprite.depth = depth + 1;
        sprite.atlas = atlas;
        sprite.spriteName = spriteName;
        return sprite;
    }
}
