using UnityEngine;

/// <summary>
/// Shows and hides a text box with the blot effect: its blot level follows the visibility.
/// </summary>
public class GUIAnimationTextBlot : GUIAnimation
{
	private UniTextBox textBox;
	private MaterialPropertyBlock propertyBlock;

	// Adds a blot animation to every text box under the object that has no GUI animation yet.
	public static void AddComponentsToChildren(GameObject root)
	{
		foreach (UniTextBox box in root.GetComponentsInChildren<UniTextBox>(true)) {
			if (box.GetComponent<GUIAnimation>() == null) {
				box.gameObject.AddComponent<GUIAnimationTextBlot>();
			}
		}
	}

	protected override void ApplyVisibility(float visibility)
	{
		if (textBox == null) {
			textBox = GetComponent<UniTextBox>();
		}
		textBox.deferRender = false;
		propertyBlock = propertyBlock.AllocateOrClear();
		propertyBlock.AddFloat("_BlotLevel", visibility);
		textBox.SetPropertyBlock(propertyBlock);
	}
}
