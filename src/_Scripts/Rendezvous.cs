using System;

/*
 * Provides a synchronization primitive to ensure multiple shared functions complete execution before subsequent operations
 * proceed.
 * Many functions shall guest() the Rendezvous object, so when subsequent guest() are called the rendezvous are made and the passed action to
 * the Rendezvous constructor shall be called
 */

class Rendezvous
{
	private int guests;				// Total guests awaited
	private Action action;			// Action to invoke upon rendezvous

	// numGuests: # of requests that must Guest() into the rendezvous prior to triggering 'action'
	// action: Method to be called
	public Rendezvous(int numGuests, Action action)
	{
		if(numGuests <= 0)
			throw new ArgumentException("numGuests shall be greater or equal to 0");
		if(action == null)
			throw new ArgumentNullException("action shall not be null");
		
		this.guests = numGuests;
		this.action = action;

	}
	
	//
	//  Accounts for another request to reach the rendezvous. When all guests are made, method action() is executed
	//  name: name of the guest
	public Action Guest(string name)
	{
		return GuestFunc;
	}
	
	/* 
	 * 	Private implementation of enter. Decrements the guest count and invokes action once it reaches 0.
	 */
	private void GuestFunc()
	{
		// Last guest being made !!
		if((--guests) == 0)
		{
			action();				// Call the action Func
			action = null;			// Prevent multiple invocations
		}
	}
}
