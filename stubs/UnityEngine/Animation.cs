// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and AnimationEvent (Unity itself is absent):
// nothing is posed, but clips run in time, fire their events by message and end, so code that waits for them goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName;
        public string stringParameter;
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationClip : Object
    {
        readonly List<AnimationEvent> eventList = new List<AnimationEvent>();

        public float length { get; set; }
        public float frameRate { get; set; } = 30f;
        public WrapMode wrapMode { get; set; }

        public AnimationEvent[] events
        {
            get { return eventList.ToArray(); }
            set
            {
                eventList.Clear();
                eventList.AddRange(value);
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            eventList.Add(evt);
        }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal Animation owner;
        internal bool playing;
        internal bool rewind;

        public string name { get; internal set; }
        public AnimationClip clip { get; internal set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Unity blends playing states by weight. Here weight is only kept and is never read, so
        /// two states on one layer do not mix.
        /// </summary>
        public float weight { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }

        public bool enabled
        {
            get { return playing; }
            set { playing = value; }
        }

        public float length
        {
            get { return clip.length; }
        }

        public float normalizedTime
        {
            get { return length > 0f ? time / length : 0f; }
            set { time = value * length; }
        }

        WrapMode EffectiveWrap
        {
            get { return wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode != WrapMode.Default ? clip.wrapMode : owner.wrapMode; }
        }

        internal void Advance(float dt)
        {
            float from = time;
            time += dt * speed;
            WrapMode wrap = EffectiveWrap;
            bool ended = speed >= 0f ? time >= length : time <= 0f;
            if (ended && (wrap == WrapMode.Loop || wrap == WrapMode.PingPong) && length > 0f)
            {
                FireEvents(from, speed >= 0f ? length : 0f);
                time = speed >= 0f ? time % length : length + time % length;
                FireEvents(speed >= 0f ? 0f : length, time);
                return;
            }
            FireEvents(from, Mathf.Clamp(time, 0f, length));
            if (ended && wrap != WrapMode.ClampForever)
            {
                // Stopped at its end; rewound on the next frame, so that scripts see it end as they do in Unity.
                playing = false;
                time = speed >= 0f ? length : 0f;
                rewind = true;
            }
            else if (ended)
            {
                time = speed >= 0f ? length : 0f;
            }
        }

        void FireEvents(float from, float to)
        {
            foreach (AnimationEvent evt in clip.events)
            {
                bool passed = to >= from ? evt.time > from && evt.time <= to || evt.time == 0f && from == 0f && to > 0f : evt.time < from && evt.time >= to;
                if (passed && owner && owner.gameObject.activeInHierarchy)
                    Engine.SendAnimationEvent(owner.gameObject, evt);
            }
        }
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        AnimationClip defaultClip;

        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }

        public AnimationClip clip
        {
            get { return defaultClip; }
            set
            {
                defaultClip = value;
                if (value != null && GetState(value.name) == null)
                    AddClip(value, value.name);
            }
        }

        public bool isPlaying
        {
            get { return states.Any(s => s.playing); }
        }

        public AnimationState this[string name]
        {
            get { return GetState(name); }
        }

        AnimationState GetState(string name)
        {
            return states.FirstOrDefault(s => s.name == name);
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToList().GetEnumerator();
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            AnimationState state = GetState(newName);
            if (state == null)
                states.Add(state = new AnimationState { owner = this, name = newName });
            state.clip = clip;
            state.wrapMode = clip.wrapMode;
        }

        public void RemoveClip(string clipName)
        {
            states.RemoveAll(s => s.name == clipName);
        }

        public AnimationClip GetClip(string name)
        {
            return GetState(name)?.clip;
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public bool IsPlaying(string name)
        {
            AnimationState state = GetState(name);
            return state != null && state.playing;
        }

        public bool Play()
        {
            return defaultClip != null && Play(defaultClip.name);
        }

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = GetState(animation);
            if (state == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            foreach (AnimationState other in states)
                if (other != state && (mode == PlayMode.StopAll || other.layer == state.layer))
                    other.playing = false;
            if (!state.playing)
                state.time = state.speed >= 0f ? 0f : state.length;
            state.playing = true;
            state.rewind = false;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
        {
            // Unity fades the weights in over fadeLength. Here fadeLength is ignored, so the clip
            // starts at once and the other states stop just as Play stops them for the same mode.
            Play(animation, mode);
        }

        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
        {
            if (queue == QueueMode.PlayNow || !isPlaying)
                Play(animation);
            else
                queued.Add(animation);
            // Unity hands back a new copy of the state for a queued play. Here the named state
            // itself comes back, or null if no state has that name.
            return GetState(animation);
        }

        readonly List<string> queued = new List<string>();

        public void Stop()
        {
            foreach (AnimationState state in states)
            {
                state.playing = false;
                state.time = 0f;
            }
            queued.Clear();
        }

        public void Stop(string name)
        {
            AnimationState state = GetState(name);
            if (state != null)
            {
                state.playing = false;
                state.time = 0f;
            }
        }

        public void Rewind()
        {
            foreach (AnimationState state in states)
                state.time = 0f;
        }

        /// <summary>
        /// Unity applies the states' current times to the object's pose. In this stub nothing is
        /// posed, so the call has no effect.
        /// </summary>
        public void Sample()
        {
        }

        void OnEnable()
        {
            if (playAutomatically && defaultClip != null && !isPlaying)
                Play();
        }

        internal void Advance(float dt)
        {
            if (!enabledFlag)
                return;
            foreach (AnimationState state in states.Where(s => s.rewind && !s.playing))
            {
                state.rewind = false;
                state.time = 0f;
            }
            foreach (AnimationState state in states.Where(s => s.playing).ToList())
                state.Advance(dt);
            if (!isPlaying && queued.Count > 0)
            {
                string next = queued[0];
                queued.RemoveAt(0);
                Play(next);
            }
        }
    }
}
