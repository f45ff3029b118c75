using System;
using UnityEngine;

/*
 * Small helpers for the scene and prefab builders: they create the objects that Unity's scene and prefab
 * files held, by path, with the components and inspector fields the scripts read.
 */
public static class Builder
{
	// Returns the object at the path below the parent ("A/B/C"), creating what is missing.
	public static GameObject Node(Transform parent, string path)
	{
		Transform current = parent;
		foreach (string part in path.Split('/'))
		{
			Transform child = current != null ? current.Find(part) : null;
			if (child == null)
			{
				GameObject created = new GameObject(part);
				if (current != null)
					created.transform.SetParent(current, false);
				child = created.transform;
			}
			current = child;
		}
		return current.gameObject;
	}

	public static GameObject Node(GameObject parent, string path)
	{
		return Node(parent.transform, path);
	}

	public static T Add<T>(Transform parent, string path) where T : Component
	{
		GameObject go = Node(parent, path);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	public static T Add<T>(GameObject parent, string path) where T : Component
	{
		return Add<T>(parent.transform, path);
	}

	public static GameObject Inactive(GameObject go)
	{
		go.SetActive(false);
		return go;
	}

	// An empty object at the given local position, marking a place the scripts read.
	public static Transform Point(GameObject parent, string path, float x, float y)
	{
		Transform point = Node(parent, path).transform;
		point.localPosition = new Vector3(x, y, 0f);
		return point;
	}

	// A content that plays the named animations, each lasting the given time.
	public static T Animated<T>(GameObject go, float length, params string[] clips) where T : ContentAnimation
	{
		Clips(go, length, clips);
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}

	// A camera that receives NGUI's clicks.
	public static Camera UiCamera(Transform parent, string path)
	{
		Camera camera = Add<Camera>(parent, path);
		Add<UICamera>(parent, path);
		return camera;
	}

	// A clickable button: a collider and a label with its text.
	public static GameObject Button(Transform parent, string path, string text)
	{
		GameObject go = Node(parent, path);
		if (go.GetComponent<Collider>() == null)
			go.AddComponent<BoxCollider>();
		if (text != null)
			Add<UILabel>(go, "Label").text = text;
		return go;
	}

	// A renderer with its own blank material, for the scripts that set material values.
	public static MeshRenderer Render(GameObject go)
	{
		MeshRenderer renderer = go.GetComponent<MeshRenderer>() ?? go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material((Shader)null) { name = go.name };
		return renderer;
	}

	public static AnimationClip Clip(string name, float length)
	{
		return new AnimationClip { name = name, length = length };
	}

	// An Animation holding clips of the given names, each lasting the given time.
	public static Animation Clips(GameObject go, float length, params string[] names)
	{
		Animation animation = go.GetComponent<Animation>() ?? go.AddComponent<Animation>();
		animation.playAutomatically = false;
		foreach (string name in names)
			animation.AddClip(Clip(name, length), name);
		return animation;
	}
}
