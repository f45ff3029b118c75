/*
 * Runs a state machine on a Unity component: Update and LateUpdate pass each frame to the current
 * state, and a state asks for a switch by throwing LWChangeStateException with the next state. The
 * catch blocks give that state to StateTransition, which shifts the three history fields and then
 * runs OnExit on the old state and OnEnter on the new one. InitialTransition has to set
 * currentState before the first Update. The generic subclass runs a caller's function on the
 * current state cast to BaseState, with the same switching.
 */
using UnityEngine;

public class LWActorFSM : MonoBehaviour
{
    #region FSM State
    public abstract class LWActorStateInternal
    {
        protected LWActorStateInternal() {}

        protected virtual void OnEnter()
        {}

        protected virtual void OnUpdate()
        {}

        protected virtual void OnLateUpdate()
        {}

        protected virtual void OnExit()
        {}

        protected virtual void OnMessage(string message)
        {}
    }
    #endregion

    protected LWActorState previousState;
    protected LWActorState currentState;
    protected LWActorState nextToLastState;

	public LWActorState GetCurrentState()
	{
		return currentState;
	}
	
	public LWActorState GetPreviousState()
	{
		return previousState;
	}
	
	public LWActorState GetNextToLastState()
	{
		return nextToLastState;
	}
	
	// Use this for initialization
    protected virtual void Start()
    {}
	
	// Update is called once per frame
    protected virtual void Update()
    {
        try
        {
            currentState.OnUpdate();
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    protected virtual void LateUpdate()
    {
        try
        {
            currentState.OnLateUpdate();
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }

    protected void StateTransition(LWActorState nextState)
	{
		// The history moves one step per switch: after A then B then C, nextToLastState is A and
		// previousState is B.
		nextToLastState = previousState;
		previousState = currentState;
		currentState = nextState;
		
		// The exit hook runs after the fields are reassigned, so GetCurrentState already returns
		// the new state during OnExit.
		previousState.OnExit();
		currentState.OnEnter();
	}

    protected void InitialTransition(LWActorState initialState)
    {
        previousState = nextToLastState = null;
		currentState = initialState;
		currentState.OnEnter();
    }
}

public class LWActorFSMGeneric<BaseState> : LWActorFSM where BaseState : class
{
    public delegate void EventFunc(BaseState state);

    public void OnEvent(EventFunc ef)
    {
        try
        {
            // The as cast gives null when the current state is not a BaseState, so ef receives
            // null in that case.
            ef(this.currentState as BaseState);
        }
        catch (LWChangeStateException ex)
        {
            StateTransition(ex.GetNextState());
        }
    }
}
