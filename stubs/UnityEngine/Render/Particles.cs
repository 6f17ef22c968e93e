// Stand-in for UnityEngine.ParticleSystem (with its main, emission and shape modules and MinMaxCurve) and
// ParticleSystemRenderer: the system keeps its settings and play state (playing from Awake or Play until Stop);
// nothing is emitted, simulated or drawn, so a curve setting keeps no value. As in Unity, a module is a handle whose
// setters change the system.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1,
    }

    public sealed class ParticleSystem : Component
    {
        private bool m_Playing;
        private MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f;
        private MinMaxCurve m_RateOverTime = 10f;
        private Vector3 m_ShapeScale = Vector3.one;

        // A curve setting, made from a constant.
        public struct MinMaxCurve
        {
            public static implicit operator MinMaxCurve(float constant) => default;
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime; set => m_System.m_StartLifetime = value; }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed; set => m_System.m_StartSpeed = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime; set => m_System.m_RateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
        }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public bool isPlaying => m_Playing;
        public bool isEmitting => isPlaying;

        private void Awake()
        {
            m_Playing = true;
        }

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.m_Playing = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem p in Systems(withChildren)) p.m_Playing = false;
        }

        private ParticleSystem[] Systems(bool withChildren) =>
            withChildren && gameObject != null ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
