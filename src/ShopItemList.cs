/*
 * Keeps two parallel lists, the elements and their heights, which are always inserted and removed
 * together; after each change the elements are laid out again from y 0 downwards and the items
 * root is clamped through MoveRoot. Scrolling moves the items root up in local y between 0 and the
 * content height minus the visible box height, and the slider mirrors that position as 0..1.
 * Press, drag and Update form a small state machine: a drag scrolls the list, a release with no
 * drag reports an unconsumed click, and a press held past ItemDragTimeout offers the element under
 * it to OnItemDragStart, after which drags and the release go to that element.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A vertical list of elements that scrolls when dragged, with an optional slider showing the scroll position.
/// The elements are stacked downwards under the items root; the list's box collider is the visible area.
/// </summary>
public class ShopItemList : MonoBehaviour
{
	public Transform itemsRoot;
	public UISlider slider;

	[SerializeField]
	protected float _elementSpacing;

	public Action OnClickUnconsumed;
	public Action OnListDragStart;
	public Func<GameObject, bool> OnItemDragStart;
	/// <summary>
	/// Seconds a press must be held without scrolling before Update tries to start an item drag.
	/// </summary>
	public float ItemDragTimeout;

	/// <summary>
	/// Same order and length as heights; heights[i] is the space from element i's top to the next
	/// element's top.
	/// </summary>
	private List<Transform> elements = new List<Transform>();
	private List<float> heights = new List<float>();

	private bool isPressed;
	private bool isListDragged;
	private float pressTime;
	private Vector3 pressPosition;
	private GameObject draggedItem;

	public float elementSpacing
	{
		get { return _elementSpacing; }
		set { _elementSpacing = value; }
	}

	public int Count
	{
		get { return elements.Count; }
	}

	public virtual void Init()
	{
		elements.Clear();
		heights.Clear();
		isPressed = false;
		isListDragged = false;
		draggedItem = null;
		// Scrolls back to the top.
		itemsRoot.localPosition = new Vector3(itemsRoot.localPosition.x, 0f, itemsRoot.localPosition.z);
		UpdateSlider();
	}

	public void Add(Transform element)
	{
		Add(element, _elementSpacing);
	}

	public void Add(Transform element, float height)
	{
		Insert(elements.Count, element, height);
	}

	public void AddBefore(Transform element, Transform beforeThis)
	{
		int index = elements.IndexOf(beforeThis);
		// An element not in the list makes the new one go at the end.
		Insert(index >= 0 ? index : elements.Count, element, _elementSpacing);
	}

	public void AddWithUniTextBoxAdjust(Transform element)
	{
		float height = _elementSpacing;
		UniTextBox textBox = element.GetComponentInChildren<UniTextBox>();
		if (textBox != null) {
			textBox.FormatText();
			int extraLines = textBox.GetLinesCount() - 1;
			if (extraLines > 0) {
				// Grows the row by the text's height beyond its first row. Example: spacing 50,
				// text height 90 and one-row height 30 give a row of 110.
				height += textBox.GetHeight() - textBox.GetHeightWithRows(1);
			}
		}
		Add(element, height);
	}

	public void Remove(Transform element)
	{
		int index = elements.IndexOf(element);
		if (index >= 0) {
			elements.RemoveAt(index);
			heights.RemoveAt(index);
			// Only detaches the element from the items root; it is not destroyed.
			element.parent = null;
			LayoutElements();
		}
	}

	public Transform RemoveLast()
	{
		// Throws on an empty list, as the index is -1.
		Transform last = elements[elements.Count - 1];
		Remove(last);
		return last;
	}

	public Transform[] RemoveAll()
	{
		// The copy is taken before clearing so the caller gets the detached transforms back.
		Transform[] removed = elements.ToArray();
		foreach (Transform element in removed) {
			element.parent = null;
		}
		elements.Clear();
		heights.Clear();
		itemsRoot.localPosition = new Vector3(itemsRoot.localPosition.x, 0f, itemsRoot.localPosition.z);
		UpdateSlider();
		return removed;
	}

	public int IndexOf(Transform element)
	{
		return elements.IndexOf(element);
	}

	public Transform GetElementAt(int index)
	{
		return elements[index];
	}

	public Transform GetElementByName(string elementName, int count)
	{
		// Only the first count elements are searched.
		for (int i = 0; i < count && i < elements.Count; ++i) {
			if (elements[i].name == elementName) {
				return elements[i];
			}
		}
		return null;
	}

	// Puts the items root back inside its bounds, after elements were removed.
	public void FixRootPosition()
	{
		MoveRoot(0f);
	}

	// The collider of an element under the given world position, if any.
	public Collider GetColliderAt(Vector3 position)
	{
		foreach (Transform element in elements) {
			foreach (Collider c in element.GetComponentsInChildren<Collider>()) {
				Bounds b = c.bounds;
				// Only x and y are compared, so the hit test ignores depth.
				if (position.x >= b.min.x && position.x <= b.max.x && position.y >= b.min.y && position.y <= b.max.y) {
					return c;
				}
			}
		}
		return null;
	}

	// Whether the given collider lies inside the visible area of the list.
	public bool ContainsInBounds(Collider other)
	{
		Bounds area = collider.bounds;
		Bounds b = other.bounds;
		// Only the vertical centre is tested: a collider counts as visible when its centre lies
		// within the area's y span.
		return b.center.y >= area.min.y && b.center.y <= area.max.y;
	}

	// The scroll position: 0 at the top of the list, 1 at its bottom.
	public float GetSliderPosition()
	{
		Rect bounds = GetItemsRootBounds();
		float range = bounds.yMax - bounds.yMin;
		// When the content fits in the box the range is 0 and the list reports itself as scrolled
		// to the bottom.
		if (range <= 0f || float.IsInfinity(range)) {
			return 1f;
		}
		// Example: yMax 300 with the root at y 150 gives 0.5.
		return Mathf.Clamp01((itemsRoot.localPosition.y - bounds.yMin) / range);
	}

	// The range in which the items root may be placed (local coordinates).
	protected virtual Rect GetItemsRootBounds()
	{
		BoxCollider box = collider as BoxCollider;
		// The last element's own height is not counted. Example: three rows of 100 and a box 150
		// high give content 200 and a scroll limit of 50; content shorter than the box clamps to
		// 0.
		float yMax = Mathf.Clamp(GetContentHeight() - box.size.y, 0f, float.PositiveInfinity);
		return new Rect
		{
			xMin = float.NegativeInfinity,
			xMax = float.PositiveInfinity,
			yMin = 0f,
			yMax = yMax
		};
	}

	// Moves the items root up (positive) or down, within its bounds.
	protected void MoveRoot(float movement)
	{
		Rect bounds = GetItemsRootBounds();
		Vector3 pos = itemsRoot.localPosition;
		// The Max keeps the upper limit from falling below yMin in overridden bounds.
		pos.y = Mathf.Clamp(pos.y + movement, bounds.yMin, Mathf.Max(bounds.yMin, bounds.yMax));
		itemsRoot.localPosition = pos;
		UpdateSlider();
	}

	protected virtual void OnSliderDrag()
	{
		Rect bounds = GetItemsRootBounds();
		Vector3 pos = itemsRoot.localPosition;
		// The slider value is not rewritten while it is dragged; OnSliderPress resyncs it on
		// release.
		pos.y = Mathf.Lerp(bounds.yMin, Mathf.Max(bounds.yMin, bounds.yMax), slider.sliderValue);
		itemsRoot.localPosition = pos;
	}

	protected virtual void OnSliderPress(bool pressed)
	{
		if (!pressed) {
			UpdateSlider();
		}
	}

	protected void OnPress(bool isDown)
	{
		// Records the time and the world position of the touch, which Update later uses to find
		// the element to drag.
		if (isDown) {
			isPressed = true;
			isListDragged = false;
			draggedItem = null;
			pressTime = Time.realtimeSinceStartup;
			pressPosition = TouchToWorld(UICamera.lastTouchPosition);
		} else {
			isPressed = false;
			if (draggedItem != null) {
				// Ends an item drag by passing the release to the dragged element.
				draggedItem.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
				draggedItem = null;
			} else if (!isListDragged && OnClickUnconsumed != null) {
				OnClickUnconsumed();
			}
			isListDragged = false;
		}
	}

	protected void OnDrag(Vector2 delta)
	{
		if (draggedItem != null) {
			// While an item is dragged the list does not scroll.
			draggedItem.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
			return;
		}
		if (!isListDragged) {
			isListDragged = true;
			if (OnListDragStart != null) {
				OnListDragStart();
			}
		}
		// An upward screen delta moves the root up, revealing lower elements.
		MoveRoot(PixelsToLocal(delta.y));
	}

	protected void Update()
	{
		if (isPressed && !isListDragged && draggedItem == null && OnItemDragStart != null
			&& Time.realtimeSinceStartup - pressTime >= ItemDragTimeout) {
			Collider c = GetColliderAt(pressPosition);
			// Tried once per press: if no element lies under the press or the callback declines,
			// isPressed is cleared so Update stops trying, while OnDrag can still scroll the list.
			if (c != null && OnItemDragStart(c.gameObject)) {
				draggedItem = c.gameObject;
			} else {
				isPressed = false;
			}
		}
	}

	private void Awake()
	{
		if (slider != null) {
			UIEventListener listener = UIEventListener.Get(slider.gameObject);
			// The slider's own drag and press events are routed here.
			listener.onDrag = (GameObject go, Vector2 delta) => OnSliderDrag();
			listener.onPress = (GameObject go, bool pressed) => OnSliderPress(pressed);
		}
	}

	private void Insert(int index, Transform element, float height)
	{
		elements.Insert(index, element);
		heights.Insert(index, height);
		element.parent = itemsRoot;
		element.localRotation = Quaternion.identity;
		element.localScale = Vector3.one;
		// Elements take the list's layer so the same camera sees and hits them.
		element.gameObject.layer = gameObject.layer;
		LayoutElements();
	}

	private void LayoutElements()
	{
		float y = 0f;
		for (int i = 0; i < elements.Count; ++i) {
			elements[i].localPosition = new Vector3(0f, -y, 0f);
			y += heights[i];
		}
		// Content height changed, so the root is clamped again.
		MoveRoot(0f);
	}

	// The height of the content: from the top of the first element to the top of the last one.
	private float GetContentHeight()
	{
		float height = 0f;
		for (int i = 0; i < heights.Count - 1; ++i) {
			height += heights[i];
		}
		return height;
	}

	private void UpdateSlider()
	{
		if (slider != null) {
			slider.sliderValue = GetSliderPosition();
		}
	}

	private float PixelsToLocal(float pixels)
	{
		Camera cam = UICamera.currentCamera;
		// For an orthographic camera one pixel spans 2 * orthographicSize / Screen.height world
		// units; size 384 on a 768-pixel screen gives 1.
		float worldPerPixel = cam != null && cam.orthographic ? 2f * cam.orthographicSize / Screen.height : 1f;
		// Dividing by the root's world scale turns world units into the root's local units; a zero
		// scale is treated as 1.
		float scale = itemsRoot.lossyScale.y != 0f ? itemsRoot.lossyScale.y : 1f;
		return pixels * worldPerPixel / scale;
	}

	private Vector3 TouchToWorld(Vector2 touch)
	{
		Camera cam = UICamera.currentCamera;
		if (cam == null) {
			// Without a UI camera the press point falls back to the list's own position.
			return transform.position;
		}
		return cam.ScreenToWorldPoint(new Vector3(touch.x, touch.y, 0f));
	}
}
