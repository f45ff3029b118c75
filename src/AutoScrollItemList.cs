/*
 * Extends the shop list so that it scrolls by itself once it has been left untouched for a
 * configured timeout, and stops when the slider reaches its end. A small state machine runs this
 * from Update. Every press or drag, on the list or on its slider, sends Scrolling or Stopped back
 * to Waiting, and in Waiting it restarts the wait. Init must run first: while the state is
 * Uninitialized, neither Update nor input changes it. The timeout and the speed are read from the
 * settings at each transition.
 */
using UnityEngine;
using System;

public class AutoScrollItemList : ShopItemList {

	#region State machine

	enum StateEnum
	{
		Uninitialized = 0,
		Waiting,
		Scrolling,
		Stopped
	}

	#endregion

	#region Fields

	private StateEnum state = StateEnum.Uninitialized;

	private float waitingTimer;

	private float waitingTimeout;

	private float scrollSpeed;

	#endregion

	public override void Init() {
		base.Init();
		Transition(StateEnum.Waiting);
	}

	protected override Rect GetItemsRootBounds() {
		var pScroller = (BoxCollider) collider;
		// This is the bottom edge of the box collider plus one element spacing, floored at 0. For
		// example, center.y 200, size.y 300 and spacing 10 give 200 - 150 + 10 = 60, so the bounds
		// span y 0..60 and are unbounded in x.
		float yMax = Mathf.Clamp(pScroller.center.y - pScroller.size.y * 0.5f + _elementSpacing, 0.0f, float.PositiveInfinity);
		float yMin = 0.0f;

		return new Rect() {
			xMin = float.NegativeInfinity,
			xMax = float.PositiveInfinity,
			yMin = yMin,
			yMax = yMax
		};
	}

	#region Input handling

	protected override void OnSliderDrag() {
		switch(state) {
			case StateEnum.Scrolling:
			case StateEnum.Stopped:
				Transition(StateEnum.Waiting);
				break;
			case StateEnum.Waiting:
				waitingTimer = 0;
				break;
		}

		base.OnSliderDrag();
	}

	protected override void OnSliderPress(bool pressed) {
		if(pressed) {
			switch(state) {
				case StateEnum.Scrolling:
				case StateEnum.Stopped:
					Transition(StateEnum.Waiting);
					break;
				case StateEnum.Waiting:
					waitingTimer = 0;
					break;
			}
		}

		base.OnSliderPress(pressed);
	}
	#endregion

	#region FSM

	private void Update() {
		base.Update();

		switch(state) {
			case StateEnum.Waiting:
				waitingTimer += Time.deltaTime;
				if(waitingTimer >= waitingTimeout) {
					Transition(StateEnum.Scrolling);
				}
				break;
			case StateEnum.Scrolling:
				var movement = scrollSpeed * Time.deltaTime;
				MoveRoot(movement);
				if(GetSliderPosition() >= 1.0f) {
					Transition(StateEnum.Stopped);
				}

				break;
		}
	}

	#endregion

	#region Common scroller handling

	private void OnPress(bool isDown) {
		if(isDown) {
			switch(state) {
				case StateEnum.Scrolling:
				case StateEnum.Stopped:
					Transition(StateEnum.Waiting);
					break;
				case StateEnum.Waiting:
					waitingTimer = 0;
					break;
			}
		}

		base.OnPress(isDown);
	}

	private void OnDrag(Vector2 delta) {
		switch(state) {
			case StateEnum.Scrolling:
			case StateEnum.Stopped:
				Transition(StateEnum.Waiting);
				break;
			case StateEnum.Waiting:
				waitingTimer = 0;
				break;
		}

		base.OnDrag(delta);
	}

	#endregion

	/// <summary>
	/// Switches to a new internal state. If the specified state is not currently allowed
	/// an exception is thrown.
	/// 
	/// </summary>
	/// <param name="newState">The new state to switch to</param>
	/// <exception cref="System.Exception">The specified state is invalid</exception>
	private void Transition(StateEnum newState) {
		var forceException = false;

		switch(newState) {
			case StateEnum.Scrolling:
				// A request to scroll a list that is already at its end goes straight to Stopped
				// without reading the speed, so Update never moves a finished list.
				if(GetSliderPosition() >= 1.0f) {
					Transition(StateEnum.Stopped);
				} else {
					scrollSpeed = LWApplication.GetInstance().Settings.GetFloat("Book/Credits/ScrollSpeed");
					state = newState;
					Log.LogInfo("Transition to {0}", state.ToString());
				}

				break;
			case StateEnum.Stopped:
				state = newState;
				Log.LogInfo("Transition to {0}", state.ToString());
				break;
			case StateEnum.Waiting:
				waitingTimer = 0;
				waitingTimeout = LWApplication.GetInstance().Settings.GetFloat("Book/Credits/WaitingTimeout");
				state = newState;
				Log.LogInfo("Transition to {0}", state.ToString());
				break;
			default:
				forceException = true;
				break;
		}

		// Only Uninitialized reaches the default branch. The state is left unchanged, so the
		// message shows the state the request came from.
		if(forceException) {
			throw new Exception(String.Format("Invalid transition: {0}->{1}", state.ToString(), newState.ToString()));
		}
	}
}
