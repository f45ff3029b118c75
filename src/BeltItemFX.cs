/*
 * Empty virtual hooks for showing, using and hiding a belt item's effect, which subclasses
 * override as needed.
 */
using UnityEngine;

public class BeltItemFX : MonoBehaviour {

	public virtual void OnShow(LWItem item) {
	}

	public virtual void OnShow(Color color) {
	}

	public virtual void OnUse() {
	}

	public virtual void OnHide() {
	}
}
