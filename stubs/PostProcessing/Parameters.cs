// Stand-in for the post-processing stack's parameter overrides (ParameterOverride<T>, FloatParameter, BoolParameter...):
// each keeps its value and override state.
using System;

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }

    [Serializable]
    public sealed class BoolParameter : ParameterOverride<bool>
    {
    }

    /// <summary>
    /// Lacks the library's Low and Ultra values.
    /// </summary>
    public enum AmbientOcclusionQuality
    {
        Lowest,
        Medium,
        High,
    }

    [Serializable]
    public sealed class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality>
    {
    }
}
