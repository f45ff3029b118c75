/*
 * Holds at most one auto flip and its completion callback. A new one may be set only when none is
 * set or the current one is inactive, and input is pulled only from an active one. The callback
 * runs at most once per SetAutoFlip, because CallEndDelegate clears it.
 */
using System;

public class AutoFlipManager {
	private AutoFlip currentAutoFlip;
	private Action onEnded;

	public AutoFlipManager() {

	}
	
	public bool IsAutoFlipActive() {
		return (currentAutoFlip != null && currentAutoFlip.IsActive());
	}
	
	public void SetAutoFlip(AutoFlip autoFlip, Action onEnded) {
		if (currentAutoFlip == null || !currentAutoFlip.IsActive()) {
			this.currentAutoFlip = autoFlip;
			this.onEnded = onEnded;
		} else {
			throw new Exception("Can't set a new autoflip while another one is still set and active!");
		}
	}
	
	public FlipManager.InputData GetNextInputData() {
		if (currentAutoFlip != null && currentAutoFlip.IsActive()) {
			return currentAutoFlip.GetNextInputData();
		} else {
			throw new Exception("No AutoFlip set or inactive AutoFlip!");
		}
	}

	public AutoFlip GetCurrentAutoFlip() {
		return currentAutoFlip;
	}

	public void CallEndDelegate() {
		if (onEnded != null) {
			onEnded();
			onEnded = null;
		}
	}
}
