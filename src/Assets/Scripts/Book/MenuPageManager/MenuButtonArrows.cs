/*
 * At start, widens the target's x scale to the label's widest line plus 310 units. Clicks are
 * forwarded to the input handler as "<object name>_Clicked" when a handler is set.
 */
using UnityEngine;

public class MenuButtonArrows : MonoBehaviour {
	public GameObject inputHandler;
	public UniTextBox label;
	public Transform target;
	
	void Start() {
		// Set the arrows width.
		Vector3 newScale = target.localScale;
		newScale.x = label.MaxLineWidth() + 310.0f;
		target.localScale = newScale;
		
		UISprite spriteLeft = target.GetComponent<UISprite>();
		spriteLeft.MarkAsChanged();
	}
	
	public void OnClick() {
		if (inputHandler != null) {
			inputHandler.SendMessage(string.Format("{0}_Clicked", name), SendMessageOptions.DontRequireReceiver);
		}
	}
}
