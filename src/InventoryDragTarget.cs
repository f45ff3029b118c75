using UnityEngine;

/// <summary>
/// The icon that follows the finger while an inventory item is dragged.
/// </summary>
public class InventoryDragTarget : MonoBehaviour
{
	/// <summary>
	/// Holds the three sprites of the dragged icon. Nothing in this class reads or sets them.
	/// </summary>
	public UISprite icon;
	public UISprite filler;
	public UISprite highlight;
}
