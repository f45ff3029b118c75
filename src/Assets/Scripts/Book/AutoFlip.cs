/*
 * Scripted flip gestures that feed FlipManager synthetic world-space touches, one
 * FlipManager.InputData per GetNextInputData call, while a small state machine advances. FullFlip
 * presses and releases twice on a flip's activation area, with one empty step between the clicks.
 * FlipHint presses at a flip's start point, eases the touch toward an offset end point and
 * releases. The first press sets ignoreFlipsEnabled so the flip starts even when flips are
 * disabled. After the last release the state is Inactive, IsActive returns false and later calls
 * return a default InputData.
 */
using System;
using UnityEngine;

public class FullFlip : AutoFlip {
	private enum StateEnum {
		Inactive,
		FirstPress,
		FirstRelease,
		BetweenClicks,
		SecondPress,
		SecondRelease
	}

	private StateEnum state;
	private Vector3 touchPositionWorld;

	/// <summary>
	/// Uses the first flip in the array with the requested type and throws if there is none. Every
	/// synthetic touch is placed on that flip's activation area, which is what FlipManager's
	/// raycast must hit to start the flip.
	/// </summary>
	public FullFlip(Flip.FlipType flipType, Flip[] flips) {
		Flip flip = null;
		foreach (Flip f in flips) {
			if (f.type == flipType) {
				flip = f;
				break;
			}
		}
		if (flip == null) {
			throw new Exception(String.Format("Cannot find any flip of type {0}", flipType.ToString()));
		}
		state = StateEnum.FirstPress;
		touchPositionWorld = flip.activationArea.position;
	}

	public bool IsActive() {
		return state != StateEnum.Inactive;
	}

	public FlipManager.InputData GetNextInputData() {
		FlipManager.InputData result = new FlipManager.InputData();
		switch (state) {
		case StateEnum.FirstPress:
			result.ignoreFlipsEnabled = true;
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Began;
			result.firstTouchPosition = touchPositionWorld;
			result.touchCount = 1;
			state = StateEnum.FirstRelease;
			break;
		case StateEnum.FirstRelease:
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Ended;
			result.firstTouchPosition = touchPositionWorld;
			result.touchCount = 1;
			state = StateEnum.BetweenClicks;
			break;
		// Yields a default InputData with touchCount 0, so one frame passes with no touch between
		// the two clicks.
		case StateEnum.BetweenClicks:
			state = StateEnum.SecondPress;
			break;
		// This press arrives while FlipManager is in WAITING after the first release, so it is
		// taken as a double click that completes the flip.
		case StateEnum.SecondPress:
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Began;
			result.firstTouchPosition = touchPositionWorld;
			result.touchCount = 1;
			state = StateEnum.SecondRelease;
			break;
		case StateEnum.SecondRelease:
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Ended;
			result.firstTouchPosition = touchPositionWorld;
			result.touchCount = 1;
			state = StateEnum.Inactive;
			break;
		default:
			break;
		}
		return result;
	}
}

public class FlipHint : AutoFlip {
	private enum StateEnum {
		Inactive,
		Press,
		Dragging,
		Release
	}

	private const float DRAG_DISTANCE = 200; // pixels
	private const float DRAG_DURATION = 0.2f; // seconds
	
	private StateEnum state;
	private float currentProgress;
	private float currentProgressVelocity;
	private Vector3 startPosition;
	private Vector3 endPosition;
	
	public FlipHint(Flip[] flips) {
		Flip flip = null;
		foreach (Flip f in flips) {
			if (f.type == Flip.FlipType.FORWARD_BOTTOM) {
				flip = f;
				break;
			}
		}
		if (flip == null) {
			throw new Exception(String.Format("Cannot find any flip of type {0}", Flip.FlipType.FORWARD_BOTTOM.ToString()));
		}
		
		// calc relevant positions
		startPosition = flip.start.position;
		// The end point offsets the start by the sum of the unit directions toward target and
		// toward farPivot, scaled by DRAG_DISTANCE/√2. When the two directions are perpendicular
		// the sum has length √2, so the offset is exactly 200. If they coincide it is about 283.
		endPosition = startPosition + ((flip.target.position - startPosition).normalized + (flip.farPivot.position - startPosition).normalized) * DRAG_DISTANCE/Mathf.Sqrt(2);
		
		state = StateEnum.Press;
	}
	
	public bool IsActive() {
		return state != StateEnum.Inactive;
	}
	
	public FlipManager.InputData GetNextInputData() {
		FlipManager.InputData result = new FlipManager.InputData();
		switch (state) {
		case StateEnum.Press:
			result.ignoreFlipsEnabled = true;
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Began;
			result.firstTouchPosition = startPosition;
			result.touchCount = 1;
			currentProgress = 0;
			currentProgressVelocity = 0;
			state = StateEnum.Dragging;
			break;
		case StateEnum.Dragging:
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Moved;
			// SmoothDamp only approaches 1, so the 0.999 cutoff ends the drag and snaps the touch
			// to the exact end point.
			currentProgress = Mathf.SmoothDamp(currentProgress, 1, ref currentProgressVelocity, DRAG_DURATION);
			result.firstTouchPosition = Vector3.Lerp(startPosition, endPosition, currentProgress);
			result.touchCount = 1;
			if (currentProgress > 0.999f) {
				result.firstTouchPosition = endPosition;
				state = StateEnum.Release;
			}
			break;
		// Going inactive inside this call means FlipManager already sees no active auto flip when
		// it handles this Ended touch.
		case StateEnum.Release:
			result.isTouchInWorldSpace = true;
			result.firstTouchPhase = TouchPhase.Ended;
			result.firstTouchPosition = endPosition;
			result.touchCount = 1;
			state = StateEnum.Inactive;
			break;
		default:
			break;
		}
		return result;
	}
}
