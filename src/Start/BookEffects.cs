using System;
using UnityEngine;
using static Builder;

/*
 * The visual effects of the bookstand in the book scene: the masks of the page bars that follow a page being
 * turned, the shadow and the light of the book placed by the screen's shape, and the camera whose view is drawn
 * with the hatch filter.
 */
public static class BookEffects
{
	public static void Build(GameObject book)
	{
		Transform pagesRoot = Node(book, "PagesRoot").transform;
		GradientMask(pagesRoot, "TopMask", DynamicGradientMask.MaskType.TOP_MASK, 1f);
		GradientMask(pagesRoot, "BottomMask", DynamicGradientMask.MaskType.BOTTOM_MASK, -1f);

		Add<BookShadowController>(book, "BookShadow");
		UISprite shadow = Add<UISprite>(book, "BookShadow/Shadow");
		Clips(shadow.gameObject, 4f).clip = Clip("BookShadow", 4f);
		shadow.gameObject.AddComponent<BookShadow>();

		Add<BookLightController>(book, "BookLight");
		BookLight light = Add<BookLight>(book, "BookLight");
		light.linkedMaterials = new[] { Render(Node(book, "Bookstand")).sharedMaterial };
		light.specularFactor = 0.5f;

		GameObject hatch = Node(book, "CamerasRoot/HatchCamera");
		hatch.AddComponent<Camera>();
		hatch.AddComponent<HatchFilterBook>().hatchMaterial = new Material((Shader)null) { name = "HatchBook" };
	}

	// A bar's mask along the top (side 1) or the bottom (side -1) of the page: five pairs of vertices, each vertex
	// facing its opposite across the bar (0-2, 1-3, 4-5, 6-7, 8-9), bent by the turning page.
	static void GradientMask(Transform pagesRoot, string name, DynamicGradientMask.MaskType type, float side)
	{
		GameObject go = Node(pagesRoot, "BarsRoot/" + name);
		Render(go);
		float edge = side * BookFlips.PageHeight / 2f;
		float inner = edge - side * 40f;
		float left = -BookFlips.PageWidth, right = BookFlips.PageWidth;
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh
		{
			vertices = new[]
			{
				new Vector3(left, edge, 0f), new Vector3(0f, edge, 0f), new Vector3(left, inner, 0f), new Vector3(0f, inner, 0f),
				new Vector3(-BookFlips.PageWidth / 2f, edge, 0f), new Vector3(-BookFlips.PageWidth / 2f, inner, 0f),
				new Vector3(BookFlips.PageWidth / 2f, edge, 0f), new Vector3(BookFlips.PageWidth / 2f, inner, 0f),
				new Vector3(right, edge, 0f), new Vector3(right, inner, 0f)
			}
		};
		DynamicGradientMask mask = go.AddComponent<DynamicGradientMask>();
		mask.type = type;
		mask.page1BackRoot = pagesRoot.Find("Page1BackRoot");
		mask.page1FrontRoot = pagesRoot.Find("Page1FrontRoot");
	}
}
