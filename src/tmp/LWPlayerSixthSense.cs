/*
 * Declares the Sixth Sense state's constructor and its sub-state, target and dodge timing fields.
 */
using UnityEngine;
using LWGUI;

public partial class LWPlayer
{
	private partial class SixthSense : LWPlayerState
	{
		public SixthSense(LWPlayer owner) : base(owner)
		{
		}
		
		private SixthSenseState state;
		private LWFighter currentTarget;
		private float dodgeTimer;
		private float dodgeTime;

	}
}
