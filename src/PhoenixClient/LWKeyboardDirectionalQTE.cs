/*
 * Holds state for a keyboard directional QTE and logs its outcome to Flurry as a combat or book
 * swipe, with its duration.
 */
using System;
using UnityEngine;

public class LWKeyboardDirectionalQTE : LWQTE
{
	private Vector3 direction;
	private float seconds;
    private Action OnQteEndedCallback;


    private LWSwipeQTEGraphics qteGraphics;


    private bool timed;

	private float timer;

    protected override void LogFlurryEvent(string success) {
        Flurry.LogEvent( this.combat?"QTE_COMBAT_SWIPE":"QTE_BOOK_SWIPE", "@success", success, "seconds", this.seconds.ToString());
    }
}
