using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class ExtensionMethods
{
	#region GameObject / Component
	/// <summary>
	/// The first component of type T on the object itself or on one of its ancestors; null if none.
	/// </summary>
	public static T GetComponentInAncestors<T>(this GameObject gameObject) where T : Component
	{
		for (Transform t = gameObject.transform; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// All the components of type T in the object and its children, inactive ones included.
	/// </summary>
	public static T[] GetAllComponentsInChildren<T>(this GameObject gameObject) where T : Component
	{
		return gameObject.GetComponentsInChildren<T>(true);
	}

	/// <summary>
	/// All the components of type T in the component's object and its children, inactive ones included.
	/// </summary>
	public static T[] GetAllComponentsInChildren<T>(this Component component) where T : Component
	{
		return component.gameObject.GetComponentsInChildren<T>(true);
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	public static void SetParent(this GameObject gameObject, GameObject parent)
	{
		gameObject.transform.parent = parent.transform;
	}

	/// <summary>
	/// The path of the transform from its root, as "Root/Child/Object".
	/// </summary>
	public static string GetHierarchyName(this Transform transform)
	{
		string name = transform.name;
		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			name = parent.name + "/" + name;
		}
		return name;
	}

	public static void ExecuteOnNextFrame(this MonoBehaviour behaviour, System.Action action)
	{
		behaviour.StartCoroutine(ExecuteOnNextFrameCoroutine(action));
	}

	private static IEnumerator ExecuteOnNextFrameCoroutine(System.Action action)
	{
		yield return null;
		action();
	}
	#endregion

	#region Object
	/// <summary>
	/// Destroys the object immediately in edit mode (where Destroy is not allowed), at the end of the frame otherwise.
	/// </summary>
	public static void DestroyEditorSafe(this Object obj)
	{
		if (Application.isEditor && !Application.isPlaying)
		{
			Object.DestroyImmediate(obj);
		}
		else
		{
			Object.Destroy(obj);
		}
	}
	#endregion

	#region MaterialPropertyBlock
	/// <summary>
	/// A new block if there is none yet, else the same block emptied.
	/// </summary>
	public static MaterialPropertyBlock AllocateOrClear(this MaterialPropertyBlock block)
	{
		if (block == null)
		{
			return new MaterialPropertyBlock();
		}
		block.Clear();
		return block;
	}
	#endregion

	#region Animation
	/// <summary>
	/// The looping animations now playing stop when they reach the end of their current loop,
	/// so that animations queued after them can start.
	/// </summary>
	public static void StopLoopingAnimationsAtEndOfLoop(this Animation animation)
	{
		foreach (AnimationState state in animation)
		{
			if (!animation.IsPlaying(state.name))
			{
				continue;
			}

			WrapMode wrapMode = state.wrapMode;
			if (wrapMode == WrapMode.Default)
			{
				wrapMode = state.clip.wrapMode != WrapMode.Default ? state.clip.wrapMode : animation.wrapMode;
			}

			if (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong)
			{
				state.time = Mathf.Repeat(state.time, state.length);
				state.wrapMode = WrapMode.Once;
			}
		}
	}
	#endregion

	#region Orientation
	public static bool IsLandscape(this ScreenOrientation orientation)
	{
		return orientation == ScreenOrientation.LandscapeLeft || orientation == ScreenOrientation.LandscapeRight;
	}

	public static bool IsPortrait(this ScreenOrientation orientation)
	{
		return orientation == ScreenOrientation.Portrait || orientation == ScreenOrientation.PortraitUpsideDown;
	}

	/// <summary>
	/// The rotation of the screen content, in degrees counter-clockwise from portrait.
	/// </summary>
	public static float Angle(this ScreenOrientation orientation)
	{
		switch (orientation)
		{
		case ScreenOrientation.LandscapeLeft:
			return 90.0f;
		case ScreenOrientation.PortraitUpsideDown:
			return 180.0f;
		case ScreenOrientation.LandscapeRight:
			return 270.0f;
		default:
			return 0.0f;
		}
	}

	/// <summary>
	/// The screen orientation matching the device orientation; false when there is none (face up, face down, unknown).
	/// </summary>
	public static bool ToScreenOrientation(this DeviceOrientation deviceOrientation, out ScreenOrientation screenOrientation)
	{
		switch (deviceOrientation)
		{
		case DeviceOrientation.Portrait:
			screenOrientation = ScreenOrientation.Portrait;
			return true;
		case DeviceOrientation.PortraitUpsideDown:
			screenOrientation = ScreenOrientation.PortraitUpsideDown;
			return true;
		case DeviceOrientation.LandscapeLeft:
			screenOrientation = ScreenOrientation.LandscapeLeft;
			return true;
		case DeviceOrientation.LandscapeRight:
			screenOrientation = ScreenOrientation.LandscapeRight;
			return true;
		default:
			screenOrientation = ScreenOrientation.Unknown;
			return false;
		}
	}
	#endregion

	#region List
	/// <summary>
	/// Shuffles the list in place (Fisher-Yates).
	/// </summary>
	public static void RandomShuffle<T>(this List<T> list)
	{
		for (int i = list.Count - 1; i > 0; --i)
		{
			int j = Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}
	#endregion
}
