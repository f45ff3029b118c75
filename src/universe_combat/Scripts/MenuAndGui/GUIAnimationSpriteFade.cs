using UnityEngine;

/// <summary>
/// Shows and hides a sprite by fading its colour between the hidden and the shown colour.
/// </summary>
public class GUIAnimationSpriteFade : GUIAnimation
{
	public Color hiddenColor;
	public Color shownColor;

	private UISprite sprite;

	// Adds a fade to every sprite under the object that has no GUI animation yet, keeping the sprite's colour as its shown colour.
	public static void AddComponentsToChildren(GameObject root)
	{
		foreach (UISprite s in root.GetComponentsInChildren<UISprite>(true)) {
			if (s.GetComponent<GUIAnimation>() == null) {
				GUIAnimationSpriteFade fade = s.gameObject.AddComponent<GUIAnimationSpriteFade>();
				fade.shownColor = s.color;
				fade.hiddenColor = new Color(s.color.r, s.color.g, s.color.b, 0f);
			}
		}
	}

	protected override void ApplyVisibility(float visibility)
	{
		if (sprite == null) {
			sprite = GetComponent<UISprite>();
		}
		sprite.color = Color.Lerp(hiddenColor, shownColor, visibility);
	}
}
