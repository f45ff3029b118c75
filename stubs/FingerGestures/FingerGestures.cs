// Stand-in for FingerGestures' finger types (the plug-in is absent): the fingers a gesture is made with.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class FingerGestures
{
    public class Finger
    {
        public Finger(Vector2 position)
        {
            Position = position;
        }

        /// <summary>
        /// Only the position is kept here; the plug-in's fingers carry much more state.
        /// </summary>
        public Vector2 Position { get; internal set; }
    }

    public interface IFingerList : IEnumerable<Finger>
    {
        int Count { get; }
        Finger this[int index] { get; }
    }

    internal sealed class FingerList : IFingerList
    {
        readonly List<Finger> fingers = new List<Finger>();

        public FingerList(params Vector2[] positions)
        {
            foreach (Vector2 position in positions)
                fingers.Add(new Finger(position));
        }

        public int Count
        {
            get { return fingers.Count; }
        }

        public Finger this[int index]
        {
            get { return fingers[index]; }
        }

        public IEnumerator<Finger> GetEnumerator()
        {
            return fingers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return fingers.GetEnumerator();
        }
    }
}
