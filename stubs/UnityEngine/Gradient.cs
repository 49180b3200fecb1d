// Stand-in for Unity's Gradient and its keys: colour and alpha keys blended linearly, each
// clamped to its first and last key.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = (GradientColorKey[])colorKeys.Clone();
            m_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>
        /// Colour and alpha keys are always blended linearly, whereas Unity's Gradient also has a
        /// mode setting that can hold each key's value without blending.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_colorKeys.Length > 0)
            {
                int i = Segment(m_colorKeys.Length, k => m_colorKeys[k].time, time, out float s);
                c = Color.Lerp(m_colorKeys[Math.Max(0, i - 1)].color, m_colorKeys[i].color, s);
            }
            float alpha = 1f;
            if (m_alphaKeys.Length > 0)
            {
                int i = Segment(m_alphaKeys.Length, k => m_alphaKeys[k].time, time, out float s);
                alpha = Mathf.Lerp(m_alphaKeys[Math.Max(0, i - 1)].alpha, m_alphaKeys[i].alpha, s);
            }
            c.a = alpha;
            return c;
        }

        /// <summary>Index of the key ending the segment around t, and t's share of that segment.</summary>
        static int Segment(int count, Func<int, float> timeOf, float t, out float s)
        {
            s = 1f;
            if (t <= timeOf(0)) { s = 0f; return 0; }
            for (int i = 1; i < count; i++)
            {
                if (t > timeOf(i)) continue;
                float span = timeOf(i) - timeOf(i - 1);
                s = span > 0f ? (t - timeOf(i - 1)) / span : 1f;
                return i;
            }
            return count - 1;
        }
    }
}
