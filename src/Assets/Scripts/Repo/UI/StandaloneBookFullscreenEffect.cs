using UnityEngine;

public class StandaloneBookFullscreenEffect : MonoBehaviour {


	// Use this for initialization
	void Awake () {
	}
}
