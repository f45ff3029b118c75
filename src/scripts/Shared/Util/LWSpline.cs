/*
 * Draws a ribbon along a Catmull-Rom spline built from controlPoints. Segment i uses points i to
 * i+3, so the curve runs from controlPoints[1] to controlPoints[Count - 2]. UpdateMesh samples the
 * curve, records the cumulative arc length at each segment end in distances, and builds a triangle
 * strip that LateUpdate draws every frame. PointOnSpline and AnimateMovementOnSpline turn
 * distances along the curve into world positions, and the SetVisible methods pass a distance range
 * to the material through a property block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LWSpline : MonoBehaviour
{	
	public float totalLength
	{
		get
		{
			if(distances == null)
			{
				UpdateMesh();
			}
			return distances.Count > 0 ? distances[distances.Count - 1] : 0f;
		}
	}

    // To get a spline with an effectively flat tangent at the endpoint, you may want to duplicate endpoint values (from absolute endpoints)
	public float epsilon;
	public float maxSegmentLength;
	public float width;
    /// <summary>
    /// Gap in local units kept free of ribbon at both ends of the curve.
    /// </summary>
    public float capDistance = 28;
    /// <summary>
    /// Static, so every spline shares it; it widens each edge of a visible range by this distance.
    /// </summary>
    public static float transitionValue = 10;
	
	public Material material;
	public int hideStartSegments;
	public int hideEndSegments;
	
	public List<Vector3> controlPoints;
    /// <summary>
    /// distances[k] is the arc length at the end of segment k - 1, starting with 0, and it covers
    /// every segment, hidden ones included.
    /// </summary>
    List<float> distances;
    Mesh mesh;
	MaterialPropertyBlock propertyBlock;
	
	private void Awake()
	{
		UpdateMesh();
	}

	private void OnDestroy()
	{
		if(mesh != null)
		{
			mesh.DestroyEditorSafe();
		}
	}
	
    public void UpdateMesh()
    {
    	if(mesh == null)
    	{
	    	mesh = new Mesh();
		}
		distances = new List<float>();
		distances.Add(0);
		
		// Fewer than four points or a non-positive step leaves only the 0 entry, so totalLength is
		// 0 and the previous mesh contents stay.
		if(controlPoints.Count <= 3 || epsilon <= 0)
		{
			return;
		}

        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();

		int startI = hideStartSegments;
		int endI = controlPoints.Count - 3 - hideEndSegments;
		float t = 0;
		float distanceSinceLastCap = 0;
		float totalSum = 0;
		float uvLength = 0;
		int i = 0;
		Vector3 lastPoint = controlPoints[1];
		Vector3 firstPoint = controlPoints[1];
		// Holds the curve's end point, which the ribbon stops capDistance short of.
		Vector3 lastAddedPoint = controlPoints[controlPoints.Count - 2];
		bool capLastOnEnd = false;
		
        for(;;)
        {
            t += epsilon;
            // Each time t passes 1, segment i is closed: the length so far is recorded, and the
            // overshoot carries into the next segment.
            if(t > 1)
            {
				distances.Add(totalSum);
            	t--;
            	i++;
            	if(i >= controlPoints.Count - 3)
            	{
            		break;
            	}
            }

            Vector3 newPoint = EvaluateSplinePos(controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3],  t);
            
            float distanceToLast = (newPoint - lastPoint).magnitude; 
            totalSum += distanceToLast;
 
            // Vertex pairs are placed only in segments from hideStartSegments up to endI, and none
            // after the end cap.
            if(i >= startI && i < endI && !capLastOnEnd)
            {
            	if(vertices.Count == 0)
            	{
            		// The first pair waits until the curve is more than capDistance from its
            		// start; its u coordinate is 0 because uvLength grows only after it.
            		if((newPoint - firstPoint).magnitude > capDistance)
            		{
            			AddMeshPoint(vertices, uv, newPoint, i, t, uvLength);
            		}
            	}
            	else
            	{
	            	distanceSinceLastCap += distanceToLast;
	            	uvLength += distanceToLast;
					// Subtracting maxSegmentLength rather than zeroing keeps the spacing even:
					// with a maximum of 5 and 6.5 accumulated, 1.5 carries over.
					if(distanceSinceLastCap > maxSegmentLength)
					{
						AddMeshPoint(vertices, uv, newPoint, i, t, uvLength);
	            		distanceSinceLastCap -= maxSegmentLength;				
					}
					else if((newPoint - lastAddedPoint).magnitude < capDistance)
					{
						AddMeshPoint(vertices, uv, newPoint, i, t, uvLength);
	            		capLastOnEnd = true;
					}
				}
			}
            lastPoint = newPoint;
        }

        // k pairs give 2k vertices and k - 1 quads of six indices, that is 3 * 2k - 6; for
        // example, 3 pairs give 12 indices, and Max turns zero or one pair into an empty array.
        int[] triangles = new int[Mathf.Max(0, vertices.Count * 3 - 6)];
        int vertIndex = 0;
        for(int tri = 0; tri < triangles.Length; tri+= 6)
        {
            triangles[tri] = vertIndex;
            triangles[tri + 1] = vertIndex + 1;
            triangles[tri + 2] = vertIndex + 2;
            triangles[tri + 3] = vertIndex + 2;
            triangles[tri + 4] = vertIndex + 1;
            triangles[tri + 5] = vertIndex + 3;
            vertIndex += 2;
        }

    	// Clearing the indices and uvs first keeps the old arrays from mismatching a shorter new
    	// vertex array while it is assigned.
    	mesh.triangles = null;
		mesh.uv = null;
        mesh.vertices = vertices.ToArray();
        mesh.uv = uv.ToArray();
        mesh.triangles = triangles;
    }

	void AddMeshPoint(List<Vector3> vertices, List<Vector2> uv, Vector3 point, int i, float t, float length)
	{
		Vector3 tangent = EvaluateSplineDer(controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], controlPoints[i + 3], t);
		// Crossing the tangent with the transform's forward gives a sideways direction, so the
		// ribbon spans 2 * width across.
		Vector3 normal = Vector3.Cross(tangent.normalized, transform.forward);

		vertices.Add(point + normal * width);
		vertices.Add(point - normal * width);
		
		uv.Add(new Vector2(length, 0));
		uv.Add(new Vector2(length, 1));
	}

    void LateUpdate()
    {
    	if(material != null)
    	{
		    Graphics.DrawMesh(mesh, transform.localToWorldMatrix, material, gameObject.layer, null, 0, propertyBlock);
		}
    }

	static Vector3 EvaluateSplinePos(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) 
	{
		float t2 = t * t;
		float t3 = t2 * t;
		return 0.5f * ((2.0f * p1) + (-p0 + p2) * t + (2.0f * p0 - 5.0f * p1 + 4 * p2 - p3) * t2 + (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * t3);
	}
	
	/// <summary>
	/// Derivative of EvaluateSplinePos with respect to t, used as the tangent.
	/// </summary>
	public static Vector3 EvaluateSplineDer(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t) 
	{
		float t2 = t * t;
		return 0.5f * ((-p0 + p2) + (2.0f * p0 - 5.0f * p1 + 4 * p2 - p3) * 2 * t + (-p0 + 3.0f * p1 - 3.0f * p2 + p3) * 3 * t2);
	}
	
	int IndexOfDistance(float distance)
	{
		int i = 1;
		// Returns the first index whose recorded length reaches distance; the caller must pass a
		// distance below totalLength so the scan stops inside the list.
		while(distances[i] < distance) { i++; }
		return i;
	}
	
	public Vector3 PointOnSpline(float distance)
	{
		Vector3 localPoint;
		if(distance <= 0)
		{
			localPoint = controlPoints[1];
		}
		else if(distance >= totalLength)
		{
			localPoint = controlPoints[controlPoints.Count - 2];
		}
		else
		{
			int i = IndexOfDistance(distance);
			// t is linear in distance within a segment: distances [0, 10, 25] and distance 15 give
			// i = 2 and t = 5 / 15, evaluated on points 1 to 4.
			float t = (distance - distances[i - 1]) / (distances[i] - distances[i - 1]);
			localPoint = EvaluateSplinePos(controlPoints[i - 1], controlPoints[i], controlPoints[i + 1], controlPoints[i + 2], t);
		}
		return transform.TransformPoint(localPoint);
	}
	
	public IEnumerator AnimateMovementOnSpline(float start, float end, float step)
	{
		if(step > 0)
		{
			// Yields a world point every step along the curve, excluding end; a step of 0 yields
			// nothing.
			for(float f = start; f < end; f += step)
			{
				yield return PointOnSpline(f);
			}
		}
		else if(step < 0)
		{
			for(float f = start; f > end; f += step)
			{
				yield return PointOnSpline(f);
			}
		}
	}

    //////////////
    //  CUTTING //
    //////////////

    void OnDrawGizmos()
    {
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.color = Color.grey;
        for(int i = 1; i < controlPoints.Count - 2; i++)
        {
            Gizmos.DrawSphere(controlPoints[i], width);
            Gizmos.DrawLine(controlPoints[i], controlPoints[i+1]);
        }
    }
	
	public void SetVisibleSegment(float cutValue, bool fromStart)
	{
		if(fromStart)
		{
			SetVisibleRangeNormalized(0, cutValue);
		}
		else
		{
			// Keeps the last cutValue fraction, so 0.25 shows 0.75 to 1 of the length.
			SetVisibleRangeNormalized(1 - cutValue, 1);
		}
	}
	
    public void SetVisibleRangeNormalized(float fromValue, float toValue)
	{
		SetVisibleRange(fromValue * totalLength, toValue * totalLength);
	}
	
	public void SetVisibleRange(float fromValue, float toValue)
	{
		// Holds the fade-in start, visible start, visible end and fade-out end, scaled by the main
		// texture's x scale; 0 to 100 with transitionValue 10 and scale 1 gives (-10, 0, 100,
		// 110). material must be set.
		Vector4 range = material.GetTextureScale("_MainTex").x * new Vector4(fromValue - transitionValue, fromValue, toValue, toValue + transitionValue);
		propertyBlock = propertyBlock.AllocateOrClear();
		propertyBlock.AddVector("_VisibleRange", range);
	}
	
	public void SetVisibleNone()
	{
		SetVisibleRange(0, 0);
	}
	
	public void SetVisibleWhole()
	{
		// A null block makes LateUpdate draw with the material's own values.
		propertyBlock = null;
	}
	
	public void SetPropertyBlock(MaterialPropertyBlock block)
	{
		propertyBlock = block;
	}
}
