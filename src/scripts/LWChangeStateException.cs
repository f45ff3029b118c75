using System;

/// <summary>
/// Thrown by a state of an LWActorFSM to make the machine move to another state:
/// the machine catches it and transitions to GetNextState().
/// </summary>
public class LWChangeStateException : Exception
{
    private readonly LWActorState nextState;

    public LWChangeStateException(LWActorState nextState)
    {
        this.nextState = nextState;
    }

    public LWChangeStateException(string message) : base(message)
    {
    }

    public LWActorState GetNextState()
    {
        return nextState;
    }
}
