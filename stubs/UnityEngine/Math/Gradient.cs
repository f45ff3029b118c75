// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey (Unity itself is absent): colour and alpha keys blended linearly, only the members the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys;
        private GradientAlphaKey[] m_AlphaKeys;

        // Unity's default gradient: opaque white throughout.
        public Gradient()
        {
            m_ColorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            m_AlphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { SetKeys(value, m_AlphaKeys); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { SetKeys(m_ColorKeys, value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = colorKeys == null ? new GradientColorKey[0] : (GradientColorKey[])colorKeys.Clone();
            m_AlphaKeys = alphaKeys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        // The colour at time (0..1): RGB from the colour keys, alpha from the alpha keys, each blended
        // linearly between the neighbouring keys and held constant before the first and after the last.
        public Color Evaluate(float time)
        {
            // Colours and alpha always blend linearly here. Unity's Gradient also has a mode
            // property whose Fixed setting holds each key until the next one; this stub has no
            // such setting.
            Color color = Color.white;
            int count = m_ColorKeys.Length;
            if (count > 0)
            {
                int i = 0;
                while (i < count && m_ColorKeys[i].time <= time)
                {
                    i++;
                }
                if (i == 0)
                {
                    color = m_ColorKeys[0].color;
                }
                else if (i == count)
                {
                    color = m_ColorKeys[count - 1].color;
                }
                else
                {
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    color = Color.Lerp(k0.color, k1.color, (time - k0.time) / (k1.time - k0.time));
                }
            }
            float alpha = 1f;
            count = m_AlphaKeys.Length;
            if (count > 0)
            {
                int i = 0;
                while (i < count && m_AlphaKeys[i].time <= time)
                {
                    i++;
                }
                if (i == 0)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (i == count)
                {
                    alpha = m_AlphaKeys[count - 1].alpha;
                }
                else
                {
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1];
                    GradientAlphaKey k1 = m_AlphaKeys[i];
                    alpha = Mathf.Lerp(k0.alpha, k1.alpha, (time - k0.time) / (k1.time - k0.time));
                }
            }
            color.a = alpha;
            return color;
        }
    }
}
