/*
 * Narrows the area that holds the list items to a horizontal band with unlimited width. The band's
 * lower edge is 0 and its upper edge is derived from the object's BoxCollider.
 */
using UnityEngine;

public class CodexDescriptionItemList : ShopItemList
{
	protected override Rect GetItemsRootBounds()
	{
		BoxCollider boxCollider = base.collider as BoxCollider;
		// The upper edge is 40% of the collider's height below its centre, plus the element
		// spacing, and is never below 0. For example, centre 10, height 10 and spacing 1 gives 10
		// - 4 + 1 = 7, while centre 0 gives -3, which is clamped to 0.
		float top = Mathf.Clamp(boxCollider.center.y - boxCollider.size.y * 0.4f + _elementSpacing, 0f, float.PositiveInfinity);
		float bottom = 0f;
		return new Rect
		{
			xMin = float.NegativeInfinity,
			xMax = float.PositiveInfinity,
			yMin = bottom,
			yMax = top
		};
	}
}
