// Stand-in for the post-processing stack's PostProcessProfile, PostProcessVolume and PostProcessLayer.
// A profile holds effect settings and hands them back; a volume and a layer keep what is set on them. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>Adds a new effect of the given type and returns it (the scene or an asset fills a profile this way).</summary>
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            if (GetSetting<T>() != null)
                throw new InvalidOperationException("An effect of type " + typeof(T).Name + " is already in the profile");
            var effect = CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            foreach (var effect in settings)
                if (effect is T found)
                    return found;
            return null;
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;

        private PostProcessProfile instanceProfile;

        /// <summary>The profile this volume uses: the one set on it, else its shared profile (the same object, not a copy), else a new empty one.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (instanceProfile == null)
                    instanceProfile = sharedProfile != null ? sharedProfile : ScriptableObject.CreateInstance<PostProcessProfile>();
                return instanceProfile;
            }
            set => instanceProfile = value;
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            TemporalAntialiasing,
        }

        public Antialiasing antialiasingMode;
    }
}
