using System;
using UnityEngine;
using static Builder;

/*
 * The page flips of the book scene: for each flip type its corners, pivots and threshold, the back-page tip,
 * and the activation area (a collider on the "FlipActivationArea" layer that the page camera's ray finds).
 * The right page spans x 0..PageWidth and the left page -PageWidth..0, both y -PageHeight/2..PageHeight/2.
 */
public static class BookFlips
{
	public const float PageWidth = 600f;
	public const float PageHeight = 800f;
	const float AreaWidth = 100f;

	public static Flip[] Build(GameObject book)
	{
		Transform pages = book.transform.Find("PagesRoot");
		Node(pages, "Page1MaskRoot/PageMask/Gradient").AddComponent<MeshRenderer>().bounds = new Bounds(Vector3.zero, new Vector3(50f, PageHeight, 0f));
		// the page camera sees the pages from the front and takes the touches on the flip areas
		Camera camera = book.transform.Find("CamerasRoot/Page1Camera").GetComponent<Camera>();
		camera.transform.localPosition = new Vector3(0f, 0f, -100f);
		camera.orthographic = true;
		camera.orthographicSize = PageHeight / 2f;
		book.transform.Find("CamerasRoot/GuiCamera").GetComponent<UICamera>().eventReceiverMask = ~(1 << LayerMask.NameToLayer("FlipActivationArea"));
		Flip[] flips = new Flip[6];
		foreach (Flip.FlipType type in Enum.GetValues(typeof(Flip.FlipType)))
			flips[(int)type] = Create(book, pages, type);
		return flips;
	}

	static Flip Create(GameObject book, Transform pages, Flip.FlipType type)
	{
		float side = Flip.IsForward(type) ? 1f : -1f;
		float edge = type.ToString().EndsWith("TOP") ? 1f : type.ToString().EndsWith("BOTTOM") ? -1f : 0f;
		float y = edge * PageHeight / 2f;
		string name = string.Concat(Array.ConvertAll(type.ToString().Split('_'), w => w[0] + w.Substring(1).ToLower()));
		Flip flip = new Flip();
		flip.type = type;
		flip.start = Point(book, "Flips/" + name + "/Start", side * PageWidth, y);
		flip.target = Point(book, "Flips/" + name + "/Target", -side * PageWidth, y);
		flip.threshold = Point(book, "Flips/" + name + "/Threshold", side * AreaWidth, y);
		flip.nearPivot = Point(book, "Flips/" + name + "/NearPivot", 0f, (edge > 0f ? 1f : -1f) * PageHeight / 2f);
		flip.farPivot = Point(book, "Flips/" + name + "/FarPivot", 0f, (edge > 0f ? -1f : 1f) * PageHeight / 2f);
		flip.backPageTip = Point(pages.gameObject, "Page1BackRoot/" + name + "Tip", -side * PageWidth, y);
		// the areas share the outer strip of the page: the bottom and top corners, and the middle between them
		float height = edge == 0f ? PageHeight - 2f * AreaWidth : AreaWidth;
		float areaY = edge * (PageHeight - AreaWidth) / 2f;
		// a touch there flips the page: a double tap, or a drag across the page
		flip.activationArea = Point(book, "Flips/Flip" + name, side * (PageWidth - AreaWidth / 2f), areaY);
		flip.activationArea.gameObject.layer = LayerMask.NameToLayer("FlipActivationArea");
		flip.activationArea.gameObject.AddComponent<BoxCollider>().size = new Vector3(AreaWidth, height, 10f);
		flip.activationArea.gameObject.AddComponent<PageFlipButton>();
		return flip;
	}
}
