// Stand-in for UnityEngine.AnimationCurve, Keyframe, Gradient, GradientColorKey and GradientAlphaKey:
// Hermite curves over keyframes (clamped outside the keys) and colour gradients.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Keyframe also carries tangent weights and a weighted mode; this stub has neither, so
    /// every segment evaluates as an unweighted Hermite curve.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>
    /// Unlike Unity's AnimationCurve, this stub has no keys or length property and no MoveKey or
    /// RemoveKey, so keys can only be given at construction or added, never read back or taken out.
    /// </summary>
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve() { m_Keys = new Keyframe[0]; }

        public AnimationCurve(params Keyframe[] keys) { m_Keys = Sorted(keys); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float slope = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
        }

        // Adds a key with automatic tangents; returns its index, or -1 if a key already sits at that time.
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index < 0) return index;
            for (int i = Math.Max(0, index - 1); i <= Math.Min(m_Keys.Length - 1, index + 1); i++) SmoothTangents(i);
            return index;
        }

        public int AddKey(Keyframe key)
        {
            foreach (Keyframe k in m_Keys)
                if (k.time == key.time) return -1;
            var list = new List<Keyframe>(m_Keys) { key };
            m_Keys = Sorted(list.ToArray());
            return Array.IndexOf(m_Keys, key);
        }

        // Tangent from the neighbours' slope, flat at the ends and at local extremes (no overshoot).
        private void SmoothTangents(int i)
        {
            Keyframe k = m_Keys[i];
            float t = 0f;
            if (i > 0 && i < m_Keys.Length - 1)
            {
                Keyframe p = m_Keys[i - 1], n = m_Keys[i + 1];
                bool extreme = (k.value - p.value) * (n.value - k.value) <= 0f;
                if (!extreme) t = (n.value - p.value) / (n.time - p.time);
            }
            k.inTangent = t;
            k.outTangent = t;
            m_Keys[i] = k;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            Keyframe a = k[i - 1], b = k[i];
            float dt = b.time - a.time;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float s = (time - a.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f, h10 = s3 - 2f * s2 + s, h01 = -2f * s3 + 3f * s2, h11 = s3 - s2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }

        private static Keyframe[] Sorted(Keyframe[] keys)
        {
            var copy = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
            Array.Sort(copy, (p, q) => p.time.CompareTo(q.time));
            return copy;
        }
    }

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

    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
    }

    /// <summary>
    /// Unity's Gradient has SetKeys and colorKeys, alphaKeys and mode properties; this stub has
    /// none of them, so a Gradient made with new keeps its default keys and always evaluates to
    /// opaque white.
    /// </summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] private GradientMode m_Mode;

        public Color Evaluate(float time)
        {
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float time)
        {
            var k = m_ColorKeys;
            if (k.Length == 0) return Color.white;
            if (time <= k[0].time) return k[0].color;
            for (int i = 1; i < k.Length; i++)
            {
                if (time > k[i].time) continue;
                if (m_Mode == GradientMode.Fixed) return k[i].color;
                float span = k[i].time - k[i - 1].time;
                float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
                return Color.Lerp(k[i - 1].color, k[i].color, t);
            }
            return k[k.Length - 1].color;
        }

        private float EvaluateAlpha(float time)
        {
            var k = m_AlphaKeys;
            if (k.Length == 0) return 1f;
            if (time <= k[0].time) return k[0].alpha;
            for (int i = 1; i < k.Length; i++)
            {
                if (time > k[i].time) continue;
                if (m_Mode == GradientMode.Fixed) return k[i].alpha;
                float span = k[i].time - k[i - 1].time;
                float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
                return Mathf.Lerp(k[i - 1].alpha, k[i].alpha, t);
            }
            return k[k.Length - 1].alpha;
        }
    }
}
