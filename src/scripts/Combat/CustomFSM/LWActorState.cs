/// <summary>
/// Data-driven actor states react to string messages: a state runs every decision whose message
/// matches, and sends each action's method and args through SendMessage, either to every GameObject
/// with the action's tag or to its single target. LWCustomFSM starts in the first entry of its
/// states array and forwards messages to the current state. A state change is signalled by throwing
/// LWChangeStateException, which OnMessage catches and turns into a StateTransition. SetState
/// throws it for the first state with a matching name and does nothing when none matches.
/// </summary>
public abstract class LWActorState
{
    public virtual void OnEnter() { }
    public virtual void OnUpdate() { }
    public virtual void OnLateUpdate() { }
    public virtual void OnExit() { }

    public virtual void OnMessage(string message) { }
}

[System.Serializable]
public class LWCustomActorState : LWActorState
{
    public string stateName;
    public LWDecision[] decisions;
    private void Start()
    {
    }

    private void Update()
    {
    }

    public override void OnMessage(string message)
    {
        foreach(LWDecision decision in this.decisions)
        {
            // Every decision with an equal message runs, in array order, not just the first.
            if (decision.message == message)
            {
                foreach(LWAction action in decision.actions)
                {
                    // A non-empty tag takes precedence, so target is ignored for tagged actions.
                    if (!string.IsNullOrEmpty(action.tag))
                    {
                        UnityEngine.GameObject[] targets = UnityEngine.GameObject.FindGameObjectsWithTag(action.tag);
                        foreach(UnityEngine.GameObject target in targets)
                        {
                            // With DontRequireReceiver, objects lacking the method are skipped
                            // instead of raising an error.
                            target.SendMessage(action.method, action.args, UnityEngine.SendMessageOptions.DontRequireReceiver);
                        }
                    }
                    else
                    {
                        UnityEngine.GameObject target = action.target;
                        target.SendMessage(action.method, action.args, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }
    }
}

[System.Serializable]
public class LWAction
{
    public UnityEngine.GameObject target;
    public string tag;
    public string method;
    public object[] args;
    public float delay;
}

[System.Serializable]
public class LWDecision
{
    public string message;
    public LWAction[] actions;
}

public class LWCustomFSM : LWActorFSM
{
    public LWCustomActorState[] states;

    protected override void Start()
    {
        base.Start();
        // An empty states array makes this index throw.
        this.InitialTransition(this.states[0]);
    }

    protected override void Update()
    {
        // Para que base.Update() no llame a OnMessage... 
    }

    protected virtual void OnMessage(string message)
    {
        try
        {
            this.currentState.OnMessage(message);
        }
        catch(LWChangeStateException e)
        {
            this.StateTransition(e.GetNextState());
        }
    }

    private void SetState(string stateName)
    {
        foreach(LWCustomActorState state in this.states)
        {
            if (state.stateName == stateName)
            {
                throw new LWChangeStateException(state);
            }
        }
    }
}
