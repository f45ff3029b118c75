// Stand-in for UnityEngine's Keyframe and AnimationCurve (Unity itself is absent): keys with tangents and real Hermite evaluation, only the members the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        [SerializeField] private float m_Time;
        [SerializeField] private float m_Value;
        [SerializeField] private float m_InTangent;
        [SerializeField] private float m_OutTangent;

        public Keyframe(float time, float value)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = 0f;
            m_OutTangent = 0f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time;
            m_Value = value;
            m_InTangent = inTangent;
            m_OutTangent = outTangent;
        }

        public float time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        public float value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        // Slope (value per second) arriving at the key.
        public float inTangent
        {
            get { return m_InTangent; }
            set { m_InTangent = value; }
        }

        // Slope (value per second) leaving the key.
        public float outTangent
        {
            get { return m_OutTangent; }
            set { m_OutTangent = value; }
        }
    }

    [Serializable]
    public sealed class AnimationCurve
    {
        // Serialised as Unity does, so that assets give their curves.
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public AnimationCurve()
        {
            m_Keys = new Keyframe[0];
        }

        // A copy of the keys, sorted by time: changing the returned array does not change the curve.
        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                Keyframe[] sorted = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(sorted, (a, b) => a.time.CompareTo(b.time));
                m_Keys = sorted;
            }
        }

        public int length
        {
            get { return m_Keys.Length; }
        }

        // The curve's value at time: clamped to the end keys outside them, cubic Hermite between keys
        // (a segment is constant when one of its tangents is infinite, i.e. a stepped key).
        public float Evaluate(float time)
        {
            int count = m_Keys.Length;
            if (count == 0)
            {
                return 0f;
            }
            if (count == 1 || time <= m_Keys[0].time)
            {
                return m_Keys[0].value;
            }
            if (time >= m_Keys[count - 1].time)
            {
                return m_Keys[count - 1].value;
            }
            int lo = 0;
            int hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Keys[mid].time <= time)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            Keyframe k0 = m_Keys[lo];
            Keyframe k1 = m_Keys[hi];
            float dt = k1.time - k0.time;
            if (dt <= 0f || float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float s = (time - k0.time) / dt;
            float s2 = s * s;
            float s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }
    }
}
