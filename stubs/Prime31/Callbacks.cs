// Stand-in for the Prime31 plug-ins' native callback path (the Java side's UnitySendMessage to the "prime31" object):
// the stand-ins' events are delivered one frame later, as the device would.
using System;
using System.Collections.Generic;
using UnityEngine;

internal sealed class Prime31Callbacks : MonoBehaviour
{
    static Prime31Callbacks instance;
    readonly Queue<Action> pending = new Queue<Action>();

    /// <summary>Runs the action at the next frame's Update.</summary>
    public static void Later(Action action)
    {
        if (!instance)
        {
            var go = new GameObject("prime31");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Prime31Callbacks>();
        }
        instance.pending.Enqueue(action);
    }

    void Update()
    {
        for (int n = pending.Count; n > 0; n--)
            pending.Dequeue()();
    }
}
