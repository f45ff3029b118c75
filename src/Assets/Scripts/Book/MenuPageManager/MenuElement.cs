/*
 * Hides the object on Awake unless startActive is set; OnReset restores that starting active
 * state.
 */
using UnityEngine;

public class MenuElement : MonoBehaviour {
	public bool startActive = true;

	protected void Awake() {
		if (!startActive) {
			gameObject.SetActive(startActive);
		}
	}
	
	protected void OnReset() {
		gameObject.SetActive(startActive);
	}
}
