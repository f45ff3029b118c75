using UnityEngine;
using System;

[Serializable]
public class Flip
{
	public enum FlipType
	{
		FORWARD_BOTTOM,
		BACKWARD_BOTTOM,
		FORWARD_CENTER,
		BACKWARD_CENTER,
		FORWARD_TOP,
		BACKWARD_TOP
	};
	
	public enum FlipState
	{
		STARTED,
		CANCELLED,	// <- then a new flip starts
		COMPLETED	// <- don't interrupt, the flip is fully performed (don't accept touch input)
					// -the interruption can only cause a page to be left in a weird position
	}
	
	// absolute positions
	public Transform start;		// corner position at which the flip would be cancelled
	public Transform target;	// the final resting position in case it is a full flip
	public Transform threshold;	// the point aligned with target that the touch pos. needs to exceed - horizontally - to complete the flip
	
	public Transform nearPivot;		// pivot point at the center of the turning page
	public Transform farPivot;		// the point not on the page (static between different flips) - forward farPivot has to be lower!
	public Transform activationArea;	// only taps inside of this rect start a flip
	public Transform backPageTip;		// the corner of the back page

	public FlipType type;	// holds the type of flip
	
	// associated pivot points
	private Transform backPage;
	private Transform pageMask;
	private Transform pageMaskPivot;
	private Transform pageGradient;
	private float gradientSize;
		
	public static bool IsForward(FlipType t)
	{
		return (t == FlipType.FORWARD_BOTTOM) || 
			   (t == FlipType.FORWARD_CENTER) || 
			   (t == FlipType.FORWARD_TOP);	
	}
	
	public void SetBackPageData(Transform backPage, Transform pageMask, Transform pageMaskPivot, Transform pageGradient)
	{
		this.backPage = backPage;
		this.pageMask = pageMask;
		this.pageMaskPivot = pageMaskPivot;
		this.pageGradient = pageGradient;
		this.gradientSize = pageGradient.GetComponent<MeshRenderer>().bounds.extents.x;
	}
	
	public bool CheckFlipThreshold(Vector3 touchPosition)
	{
		float pd = Mathf.Abs(threshold.position.x - target.position.x); // permitted distance
		float d;
		if((touchPosition.x > target.position.x && target.position.x >= start.position.x) || (touchPosition.x < target.position.x && target.position.x <= start.position.x))
		{
			d = 0;
		}
		else
		{
			d = Mathf.Abs(touchPosition.x - target.position.x);
		}
		
		if(d >= pd)
		{
			return false;
		}
		
		return true;
	}
	
	// call this at the beginning of a flip only, because it moves the back page
	public void PlaceBackPage(Vector3 touchPositionWorld)
	{		
		switch(type)
		{
			case FlipType.BACKWARD_BOTTOM:
				PlaceBackPage_BACKWARD(touchPositionWorld, type);
				break;
			
			case FlipType.FORWARD_BOTTOM:
				PlaceBackPage_FORWARD(touchPositionWorld, type);
				break;
			
			case FlipType.FORWARD_CENTER:
			touchPositionWorld = AdjustCenterToBottom_FORWARD(touchPositionWorld);
				PlaceBackPage_FORWARD(touchPositionWorld, type);
				break;
			
			case FlipType.BACKWARD_CENTER:
			touchPositionWorld = AdjustCenterToBottom_BACKWARD(touchPositionWorld);
				PlaceBackPage_BACKWARD(touchPositionWorld, type);
				break;
			
			case FlipType.FORWARD_TOP:
				PlaceBackPage_FORWARD(touchPositionWorld, type);
				break;
			
			case FlipType.BACKWARD_TOP:
				PlaceBackPage_BACKWARD(touchPositionWorld, type);
				break;
				
			default:
				throw new Exception("Unknown flip type: " + type);
		}
	}
	
	private void PlaceBackPage_BACKWARD(Vector3 touchPositionWorld, FlipType type)
	{
		Vector3 tipPosition = GetTipPosition_BACKWARD(touchPositionWorld, type);
		
		float angle = 2f * Vector2.Angle(-nearPivot.right, (tipPosition - target.position));
		Vector2 vertical = (tipPosition - nearPivot.position);
		
		// negative angle if mouse is left of page
		if(Vector2.Dot(nearPivot.up, vertical) < 0)
			angle *= -1f;
		
		// set the rotation of the page
		backPage.rotation = Quaternion.identity;
		backPage.Rotate(-backPage.forward, angle, Space.World);
		
		// set the position of the page
		Vector3 backPageNewPosition = tipPosition - (backPageTip.position - backPage.position);
		backPageNewPosition.z = backPage.position.z;
		backPage.position = backPageNewPosition;
		
		// set the rotation of the mask
		pageMask.rotation = Quaternion.identity;
		pageMask.Rotate(-pageMask.forward, angle*0.5f, Space.World);
		
		// set the position of the mask
		Vector3 pageMaskNewPosition = ((tipPosition + target.position) * 0.5f) - (pageMaskPivot.position - pageMask.position);
		pageMaskNewPosition.z = pageMask.position.z;
		pageMask.position = pageMaskNewPosition;
		
		// set the gradient size
		Vector3 newScale = pageGradient.localScale;
		float l1 = Vector2.Distance(tipPosition, target.position);
		float l2 = Vector2.Distance(tipPosition, start.position);
		
		float radius;
			
		if(l2 <= l1)
		{
			radius = l2 * 0.5f;
		}
		else
		{
			radius = l1;
		}
		
		if(radius < (2f * gradientSize))
			newScale.x = radius / (2f * gradientSize);
		else
			newScale.x = 1;
		pageGradient.localScale = newScale;
	}
	
	private void PlaceBackPage_FORWARD(Vector3 touchPositionWorld, FlipType type)
	{
		Vector3 tipPosition = GetTipPosition_FORWARD(touchPositionWorld, type);
		
		float angle;
		if(((Vector2)(tipPosition - start.position)).sqrMagnitude == 0)
		{
			angle = (type == FlipType.FORWARD_TOP) ? -90f : 90f;
		}
		else
		{
			angle = Vector2.Angle(-nearPivot.right, (tipPosition - start.position));
			Vector2 vertical = (tipPosition - nearPivot.position);
			
			// negative angle if mouse is left of page
			if(Vector2.Dot(nearPivot.up, vertical) < 0)
				angle *= -1f;
		}
		
		
		// set the rotation of the page
		backPage.rotation = Quaternion.identity;
		backPage.Rotate(-backPage.forward, angle*2, Space.World);
		
		// set the position of the page
		Vector3 backPageNewPosition = tipPosition - (backPageTip.position - backPage.position);
		backPageNewPosition.z = backPage.position.z;
		backPage.position = backPageNewPosition;
			
		// set the rotation of the mask
		pageMask.rotation = Quaternion.identity;
		pageMask.Rotate(-pageMask.forward, angle, Space.World);
		
		// set the position of the mask
		Vector3 pageMaskNewPosition = ((tipPosition + start.position) * 0.5f) - (pageMaskPivot.position - pageMask.position);
		pageMaskNewPosition.z = pageMask.position.z;
		pageMask.position = pageMaskNewPosition;
		
		// set the gradient size
		Vector3 newScale = pageGradient.localScale;
		float l1 = Vector2.Distance(tipPosition, target.position);
		float l2 = Vector2.Distance(tipPosition, start.position);
		
		float radius;
			
		if(l2 <= l1)
		{
			radius = l2 * 0.5f;
		}
		else
		{
			radius = l1;
		}
		
		if(radius < (2f * gradientSize))
			newScale.x = radius / (2f * gradientSize);
		else
			newScale.x = 1;
		pageGradient.localScale = newScale;
	}
	
	private Vector3 GetTipPosition_BACKWARD(Vector3 touchPosition, FlipType type)
	{
		if(type == FlipType.BACKWARD_TOP)
			throw new System.NotSupportedException("Unsupported flip type: " + type);
		
		Vector3 p; 
		// length of the page, defines the border for limitation on the left side
		float pageLength = Vector2.Distance(target.position, nearPivot.position);
		float pivotLength = Vector2.Distance(nearPivot.position, farPivot.position);
		
		float cutOff = 0.1f;		// items above the center, that do nothing (5% top and 5% bottom)
		float projPoint = 0.9f;		// projection starts here (10% of the page overflow) - relative to pivot length
		
		p = touchPosition - nearPivot.position;
		float pHorLength = Vector2.Dot(p, nearPivot.right); // horizontal component of p
		p.x = Mathf.Lerp(start.position.x, target.position.x, pHorLength / pageLength) - nearPivot.position.x;
		
		// limit to length of the page
		if(p.magnitude > pageLength)
			p = Vector2.ClampMagnitude(p, pageLength);
		
		// if the point is above the center we want to project it from the bottom onto the upper half
		if(Vector2.Dot(nearPivot.up, p) < 0)
		{
			float pHor = Vector2.Dot(p, nearPivot.right);
			float pVer = Vector2.Dot(p, nearPivot.up);
			
			float PointOnDesiredHalf = Mathf.Abs(pHor) / (projPoint * pageLength);
			float minY = Mathf.Lerp(-pivotLength * cutOff, 0, PointOnDesiredHalf);
			
			pVer = Mathf.Clamp(pVer, minY, 0);
			
			p = nearPivot.right * pHor + nearPivot.up * pVer;
		}
		
		p += nearPivot.position;
		p.z = touchPosition.z;
		return p;
	}
	
	private Vector3 GetTipPosition_FORWARD(Vector3 touchPosition, FlipType type)
	{
		
		Vector3 p;
		
		// length of the page, defines the border for limitation on the left side
		float pageLength = Vector2.Distance(start.position, nearPivot.position);
		
		// distance between near and far pivot point defines the radius of the circle
		// that is projected into the lower half at the right side, limiting the distance
		// between the inner point of the page and the upper corner
		float pivotLength = Vector2.Distance(nearPivot.position, farPivot.position);
		
		float cutOff = 0.1f;		// items above the center, that do nothing (5% top and 5% bottom)
		float projPoint = 0.9f;		// projection starts here 
									// (exceeding the first kind of border you don't experience arbitrary upper corner navigation - compared to 0.5)
									// 10% of the page overflow (compared to 0.8, where no point of interest is the right border)
		
		// project onto the line through both pivot points
		p = touchPosition - nearPivot.position;
		
		// limit point to length of the page
		if(p.magnitude > pageLength)
			p = Vector2.ClampMagnitude(p, pageLength);
		
		// differentiate between upper and lower half when point is above the center we want to project it from the bottom onto the upper half
		// if the point is at the bottom half we want to project it onto the line through the pivots
		// center is defined as nearPivot.x + cuttOff% of pivotLength
		if(type == FlipType.FORWARD_TOP)
		{
			// if the touch point is at or below the center it gets projected onto the line through the two pivot points
			if(Vector2.Dot(nearPivot.up, p) > 0)
			{
				float pHor = Vector2.Dot(p, nearPivot.right);
				float pVer = Vector2.Dot(p, nearPivot.up);
				
				float PointOnDesiredHalf = Mathf.Abs(pHor) / (projPoint * pageLength);
				float maxY = Mathf.Lerp(pivotLength * cutOff, 0, PointOnDesiredHalf);
				
				pVer = Mathf.Clamp(pVer, 0, maxY);
				
				p = nearPivot.right * pHor + nearPivot.up * pVer;
			}
		}
		else	// default = FORWARD_BOTTOM
		{
			// if the touch point is above the center it gets projected onto the projection circle's segment
			if(Vector2.Dot(nearPivot.up, p) < 0)
			{
				float pHor = Vector2.Dot(p, nearPivot.right);
				float pVer = Vector2.Dot(p, nearPivot.up);
				
				float PointOnDesiredHalf = Mathf.Abs(pHor) / (projPoint * pageLength);
				float minY = Mathf.Lerp(-pivotLength * cutOff, 0, PointOnDesiredHalf);
				
				pVer = Mathf.Clamp(pVer, minY, 0);
				
				p = nearPivot.right * pHor + nearPivot.up * pVer;
			}
		}
		
		p += nearPivot.position;
		p.z = touchPosition.z;
		return p;
	}
	
	private Vector3 AdjustCenterToBottom_FORWARD(Vector3 touchPositionWorld)
	{
		//take lower points for a fake bottom flip.
		float normalistaionStart = 0.25f;
		float normalistaionEnd = 0.5f;
		float normalisationAngle = 10 * Mathf.Deg2Rad;
		float yOffset = Vector2.Distance(nearPivot.position, farPivot.position) * 0.5f;
		float horDistanceCorner = Vector2.Distance(start.position, nearPivot.position);
		
		touchPositionWorld.x = Mathf.Clamp(touchPositionWorld.x, target.position.x, start.position.x);
		Vector2 midPointMax = new Vector2((start.position.x + touchPositionWorld.x) * 0.5f, (farPivot.position.y + nearPivot.position.y) * 0.5f);
		float horDistanceTouch = Mathf.Abs(touchPositionWorld.x - start.position.x);
		Vector2 touchNormalToLine = (Vector2)touchPositionWorld - midPointMax;
		float normStart = normalistaionStart * horDistanceCorner;
		float normEnd = normalistaionEnd * horDistanceCorner;
		float lerpAngle = Mathf.LerpAngle(0, normalisationAngle, ((horDistanceTouch - normStart) / (normEnd - normStart)));
		
		if(lerpAngle != 0)
		{
			float maxYPoint = Mathf.Abs(Mathf.Tan(lerpAngle) * touchNormalToLine.x);
			touchNormalToLine.y = Mathf.Clamp(touchNormalToLine.y, -maxYPoint, maxYPoint);
			
			touchPositionWorld.y = touchNormalToLine.y + midPointMax.y;

			touchNormalToLine.Normalize();
			touchNormalToLine = new Vector2(-touchNormalToLine.y, touchNormalToLine.x);
			return (touchPositionWorld + (Vector3)(touchNormalToLine * yOffset));
		}
		return (new Vector3(touchPositionWorld.x, target.position.y, touchPositionWorld.z));
	}
	
	private Vector3 AdjustCenterToBottom_BACKWARD(Vector3 touchPositionWorld)
	{
		return (new Vector3(touchPositionWorld.x, target.position.y, touchPositionWorld.z));
	}
}
