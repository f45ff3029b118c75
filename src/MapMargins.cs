/*
 * Holds a rectangle as two corners in this transform's local space, with y falling from top to
 * bottom, and gives world-space views of it. ForceInclusionConstraint compares both rectangles in
 * world space and moves a transform so this one covers the other. ScaleToFit sets a uniform scale
 * first and then runs that placement.
 */
using UnityEngine;

public class MapMargins : MonoBehaviour {

	public Vector3 topLeft;
	public Vector3 bottomRight;

	public Vector3 topLeftWorldSpace {
		get { return transform.TransformPoint(topLeft); }
		// Zeroing z keeps the corner on the rectangle's plane, so a world point off that plane
		// only sets x and y.
		set { topLeft = transform.InverseTransformPoint(value); topLeft.z = 0f; }
	}

	public Vector3 bottomRightWorldSpace {
		get { return transform.TransformPoint(bottomRight); }
		set { bottomRight = transform.InverseTransformPoint(value); bottomRight.z = 0f; }
	}

	public Vector3 center {
		get { return Vector3.Lerp(topLeft, bottomRight, 0.5f); }
	}

	public Vector3 centerWorldSpace {
		get { return transform.TransformPoint(center); }
	}

	void OnDrawGizmos() {
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube((topLeft + bottomRight) * 0.5f, topLeft - bottomRight);
	}

	public float MinScaleConstraint(MapMargins boxToInclude) {
		Vector3 mySize = bottomRight - topLeft;
		Vector3 boxToIncludeSize = boxToInclude.bottomRight - boxToInclude.topLeft;
		// Example: this box 10 by 5 and the other 20 by 5 give w = 2 and h = 1, so 2 is returned,
		// the factor on the larger axis.
		float w = boxToIncludeSize.x / mySize.x;
		float h = boxToIncludeSize.y / mySize.y;
		return Mathf.Max(w, h);
	}

	// ForceInclusionConstraint(t, boxToInclude) with t == this.transform
	public void ForceInclusionConstraint(MapMargins boxToInclude) {
		ForceInclusionConstraint(transform, boxToInclude);
	}

	// assuming the box sizes are approximately right,
	// this positions the transform so the boxToInclude fits
	// inside our box
	public void ForceInclusionConstraint(Transform t, MapMargins boxToInclude) {
		Vector3 myTopLeft = topLeftWorldSpace;
		Vector3 tTopLeft = boxToInclude.topLeftWorldSpace;
		Vector3 myBottomRight = bottomRightWorldSpace;
		Vector3 tBottomRight = boxToInclude.bottomRightWorldSpace;

		float deltaX;
		// A narrower box centres on the target; otherwise it moves just enough to cover it.
		// Example: this 3..23 over target 0..10 gives -3 + 0, landing at 0..20.
		if (myBottomRight.x - myTopLeft.x < tBottomRight.x - tTopLeft.x) {
			float myMiddleX = (myBottomRight.x + myTopLeft.x) * 0.5f;
			float tMiddleX = (tBottomRight.x + tTopLeft.x) * 0.5f;
			deltaX = tMiddleX - myMiddleX;
		} else {
			deltaX = Mathf.Min(tTopLeft.x - myTopLeft.x, 0f) + Mathf.Max(tBottomRight.x - myBottomRight.x, 0f);
		}

		float deltaY;
		// Heights are negative here, so > means this box is shorter, and Max and Min swap roles
		// below.
		if (myBottomRight.y - myTopLeft.y > tBottomRight.y - tTopLeft.y) {
			float myMiddleY = (myBottomRight.y + myTopLeft.y) * 0.5f;
			float tMiddleY = (tBottomRight.y + tTopLeft.y) * 0.5f;
			deltaY = tMiddleY - myMiddleY;
		} else {
			deltaY = Mathf.Max(tTopLeft.y - myTopLeft.y, 0f) + Mathf.Min(tBottomRight.y - myBottomRight.y, 0f);
		}

		if (deltaX != 0f || deltaY != 0f) {
			t.position = t.position + new Vector3(deltaX, deltaY);
		}
	}

	public Vector3 ComputeInclusionConstraint(Vector3 position, MapMargins boxToInclude) {
		Vector3 oldPosition = transform.position;
		// The one-argument overload moves this transform, so it is placed at the trial position
		// first and restored afterwards.
		transform.position = position;
		ForceInclusionConstraint(boxToInclude);
		Vector3 newPosition = transform.position;
		transform.position = oldPosition;
		return newPosition;
	}

	// scales our box to fit in the boxToFit, and fixes the position of our transform
	// if needed
	public void ScaleToFit(MapMargins boxToFit) {
		ScaleToFit(transform, boxToFit);
	}

	public void ScaleToFit(Transform t, MapMargins boxToFit) {
		Vector3 tTopLeft = boxToFit.topLeft;
		Vector3 tBottomRight = boxToFit.bottomRight;

		float mySizeX = bottomRight.x - topLeft.x;
		float mySizeY = topLeft.y - bottomRight.y;
		float tSizeX = tBottomRight.x - tTopLeft.x;
		float tSizeY = tTopLeft.y - tBottomRight.y;

		// Uses local sizes and replaces the scale rather than multiplying it. Example: this 4 by 2
		// into 8 by 2 gives min(2, 1) = 1.
		float scale = Mathf.Min(tSizeX / mySizeX, tSizeY / mySizeY);

		t.localScale = new Vector3(scale, scale, 1f);
		ForceInclusionConstraint(t, boxToFit);
	}
}
