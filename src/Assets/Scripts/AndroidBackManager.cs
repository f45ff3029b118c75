using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manager that handles the application interactions related with the Android Back button
/// </summary>
public class AndroidBackManager : MonoBehaviour {

	/// <summary>
	/// Awake
	/// </summary>
	void Awake() {
		// The list is static and PushHandler needs it, so this must run before any push.
		handlers = new LinkedList<Handler>();
	}

	// Update
	void Update() {
		// Response to the back button from the Android OS
		if (Input.GetKeyDown(KeyCode.Escape)) {

			PageInputBypass p = PageInputBypass.Instance;
			// An enabled bypass takes the press first. While the loading screen is enabled, the
			// press is ignored. Otherwise only the front handler runs.
			if (p != null && p.IsEnabled()) {
				p.OnClick();
			} else if (LoadingScreen.Instance () != null && LoadingScreen.Instance ().enabled) {
			} else if (handlers != null && handlers.First != null && handlers.First.Value.action != null) {
				handlers.First.Value.action ();
			}
		}
	}


	/// <summary>
	/// Moves the task (this game or app) to the Android device background
	/// </summary>
	public static void MoveTaskToBackground () {
		if (Application.platform == RuntimePlatform.Android) {
			try {
				AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
				jo.Call<bool>("moveTaskToBack", new object[]{true});
			} catch(Exception e) {
				Log.LogException(e);
			}
		}
	}

	public static Token PushHandler(Action handler, int priority = 0) {
		Handler h = new Handler(priority, handler);
		LinkedListNode<Handler> n = handlers.First;
		// Only higher priorities are skipped, so a new handler goes before existing ones of equal
		// priority. For example, with priorities 5,0, pushing 0 gives 5,0(new),0, and the newest
		// one runs first.
		while( n != null && n.Value.priority > priority) {
			n = n.Next;
		}
		Token token = new Token(n != null ? handlers.AddBefore(n, h) : handlers.AddLast(h));
		return token;
	}

	private static LinkedList<Handler> handlers = null;

	public struct Handler {
		public Handler(int p, Action a) {
			priority = p;
			action = a;
		}

		public int priority;
		public Action action;
	}

	public struct Token {
		public Token( LinkedListNode<Handler> n) { node = n; }
		public void Pop() {
			if( node != null) {
				handlers.Remove(node);
				node = null;
			}
		}
		private LinkedListNode<Handler> node;
	}
}
