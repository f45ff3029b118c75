using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;


/// <summary>
///     Handles the queue implementation of the <see cref="IDeserializationCallback"/>'s
///     OnDeserialization event.
/// </summary>
internal class DeserializationQueue
{
    /// <summary>    
    ///     Callback queue used for queue implementation of 
    ///     the <see cref="IDeserializationCallback"/>'s OnDeserialization
    ///     event.
    /// </summary>
    private Queue<IDeserializationCallback> callbacks;

    private Queue<Action> actions;

    /// <summary>
    ///     Instantiates a new instance of this class, creating the internal
    ///     containers and registering the passed callback.
    /// </summary>
    /// <param name="callback">
    ///     Can be null, if an instance is passed then it is added to the callback
    ///     queue to be called on deserialization.
    /// </param>
    public DeserializationQueue(IDeserializationCallback callback)
    {
        callbacks = new Queue<IDeserializationCallback>();
        actions = new Queue<Action>();

        if (callback != null) this.callbacks.Enqueue(callback);
    }

    /// <summary>
    ///     Processes the instance's deserialization data.
    /// </summary>
    public void Process()
    {
        // while there are callbacks to be called
        // - we keep on processing since callbacks might be added while
        //   processing occurs (queue implementation)
        while (callbacks.Count > 0)
        {
            IDeserializationCallback callback = callbacks.Dequeue();
            callback.OnDeserialization(this);
        }

        while (actions.Count > 0)
        {
            Action action = actions.Dequeue();
            action();
        }
    }

    public IEnumerator ProcessAsync(Action onCompletion)
    {
        while (callbacks.Count > 0)
        {
            IDeserializationCallback callback = callbacks.Dequeue();
            callback.OnDeserialization(this);

            // do a yield every 5 processed callbacks
            if (callbacks.Count % 5 == 0) yield return null;
        }

        while (actions.Count > 0)
        {
            Action action = actions.Dequeue();
            action();

            yield return null;
        }

        onCompletion();
    }

    /// <summary>
    ///     Appends a new <see cref="IDeserializationCallback"/> to a given queue.
    /// </summary>
    /// <param name="queue">Instance of a deserialization queue or null.</param>
    /// <param name="callback">
    ///     Instance of a deserialization callback, can be null.
    ///     If null, no appending will take place.
    /// </param>
    public static void Append(object queue, IDeserializationCallback callback)
    {
        if (callback != null)
        {
            DeserializationQueue deserQueue = queue as DeserializationQueue;
            if (deserQueue != null)
            {
                // append to the given queue
                deserQueue.callbacks.Enqueue(callback);
            }
            else
            {
                // if the queue is null, directly call the given deserialization
                // callback
                callback.OnDeserialization(queue);
            }
        }
    }

    /// <summary>
    ///     Appends a new <see cref="IDeserializationCallback">
    ///     deserialization callbacks</see> to a given queue.
    /// </summary>
    /// <param name="queue">Instance of a deserialization queue or null.</param>
    /// <param name="callbacks">Instance of a deserialization callbacks.</param>
    public static void Append(object queue, IEnumerable callbacks)
    {
        DeserializationQueue deserQueue = queue as DeserializationQueue;
        if (deserQueue != null)
        {
            // append each deserialization callback to the queue
            foreach (IDeserializationCallback callback in callbacks)
                if (callback != null) deserQueue.callbacks.Enqueue(callback);
        }
        else
        {
            // if the queue is null, directly call each deserialization
            // callback
            foreach (IDeserializationCallback callback in callbacks)
                if (callback != null) callback.OnDeserialization(queue);
        }
    }


    public static void Append(object queue, Action action)
    {
        if (action != null)
        {
            DeserializationQueue deserQueue = queue as DeserializationQueue;
            if (deserQueue != null)
            {
                // append to the given queue
                deserQueue.actions.Enqueue(action);
            }
            else
            {
                // directly process the function
                action();
            }
        }
    }
}
