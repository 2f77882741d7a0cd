// Stand-in for Unity's UnityEngine.ParticleSystem and ParticleSystemRenderer (plain, headless): module settings kept as data, play state on the scaled clock; no particles are simulated.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Unity's modules are structs that write through to their system; here too (each holds its
    /// system), so <c>var em = ps.emission; em.enabled = false;</c> takes effect. Curves and
    /// gradients are copied in and out, as Unity copies them to and from the engine.
    /// A Behaviour here (a Component in Unity) so it wakes with its object: playOnAwake plays it
    /// when it is enabled on an active object, and deactivating stops it.
    /// </summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Behaviour
    {
        // Unity's defaults for a new system.
        private bool m_Loop = true, m_PlayOnAwake = true;
        private float m_Duration = 5f;
        private MinMaxCurve m_StartLifetime = 5f, m_StartSpeed = 5f;
        private MinMaxGradient m_StartColor = Color.white;
        private bool m_EmissionEnabled = true;
        private MinMaxCurve m_RateOverTime = 10f;
        private float m_Arc = 360f;
        private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(new Gradient());
        private MinMaxCurve m_SizeOverLifetime = new MinMaxCurve(1f, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        private MinMaxCurve m_ForceY = 0f;

        private bool m_Playing;
        private double m_StartTime;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public SizeOverLifetimeModule sizeOverLifetime => new SizeOverLifetimeModule(this);
        public ForceOverLifetimeModule forceOverLifetime => new ForceOverLifetimeModule(this);

        /// <summary>
        /// From Play until Stop; a system that does not loop plays for its duration plus its
        /// particles' start lifetime (Time.time, so timeScale 0 holds it).
        /// </summary>
        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                return m_Loop || Time.timeDouble - m_StartTime < m_Duration + m_StartLifetime.Max;
            }
        }

        /// <summary>Plays this system and those below it (active ones); one already playing goes on.</summary>
        public void Play()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>()) ps.Begin();
        }

        /// <summary>Stops this system and those below it.</summary>
        public void Stop()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.m_Playing = false;
        }

        private void Begin()
        {
            if (isPlaying) return;
            m_Playing = true;
            m_StartTime = Time.timeDouble;
        }

        private void OnEnable()
        {
            m_Playing = false;
            if (m_PlayOnAwake) Begin();
        }

        private void OnDisable()
        {
            m_Playing = false;
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public float duration { get => m_System.m_Duration; set => m_System.m_Duration = value; }
            public bool loop { get => m_System.m_Loop; set => m_System.m_Loop = value; }
            public bool playOnAwake { get => m_System.m_PlayOnAwake; set => m_System.m_PlayOnAwake = value; }
            public MinMaxCurve startLifetime { get => m_System.m_StartLifetime.Copy(); set => m_System.m_StartLifetime = value.Copy(); }
            public MinMaxCurve startSpeed { get => m_System.m_StartSpeed.Copy(); set => m_System.m_StartSpeed = value.Copy(); }
            public MinMaxGradient startColor { get => m_System.m_StartColor.Copy(); set => m_System.m_StartColor = value.Copy(); }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_EmissionEnabled; set => m_System.m_EmissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_RateOverTime.Copy(); set => m_System.m_RateOverTime = value.Copy(); }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public float arc { get => m_System.m_Arc; set => m_System.m_Arc = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ColorOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxGradient color { get => m_System.m_ColorOverLifetime.Copy(); set => m_System.m_ColorOverLifetime = value.Copy(); }
        }

        public struct SizeOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal SizeOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve size { get => m_System.m_SizeOverLifetime.Copy(); set => m_System.m_SizeOverLifetime = value.Copy(); }
        }

        public struct ForceOverLifetimeModule
        {
            private readonly ParticleSystem m_System;

            internal ForceOverLifetimeModule(ParticleSystem system) { m_System = system; }

            public MinMaxCurve y { get => m_System.m_ForceY.Copy(); set => m_System.m_ForceY = value.Copy(); }
        }

        /// <summary>A constant, or a curve times a multiplier.</summary>
        public struct MinMaxCurve
        {
            private readonly float m_Constant;
            private readonly float m_CurveMultiplier;
            private readonly AnimationCurve m_Curve;

            public MinMaxCurve(float constant)
            {
                m_Constant = constant;
                m_CurveMultiplier = 1f;
                m_Curve = null;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve)
            {
                m_Constant = 0f;
                m_CurveMultiplier = multiplier;
                m_Curve = curve;
            }

            public float constant => m_Constant;
            public float curveMultiplier => m_CurveMultiplier;
            /// <summary>Null for a constant.</summary>
            public AnimationCurve curve => m_Curve;

            /// <summary>The largest value it takes.</summary>
            internal float Max => m_Curve == null ? m_Constant : m_CurveMultiplier * m_Curve.keys.Select(k => k.value).DefaultIfEmpty(0f).Max();

            internal MinMaxCurve Copy() => m_Curve == null ? this : new MinMaxCurve(m_CurveMultiplier, new AnimationCurve(m_Curve.keys));

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        /// <summary>A colour, or a gradient.</summary>
        public struct MinMaxGradient
        {
            private readonly Color m_Color;
            private readonly Gradient m_Gradient;

            public MinMaxGradient(Color color)
            {
                m_Color = color;
                m_Gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                m_Color = Color.white;
                m_Gradient = gradient;
            }

            public Color color => m_Color;
            /// <summary>Null for a colour.</summary>
            public Gradient gradient => m_Gradient;

            internal MinMaxGradient Copy() => m_Gradient == null ? this : new MinMaxGradient(m_Gradient.Copy());

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    /// <summary>Draws its system's particles: visible while the system plays; bounds are its position.</summary>
    public sealed class ParticleSystemRenderer : Renderer
    {
        public float maxParticleSize { get; set; } = 0.5f;

        internal override bool Draws
        {
            get
            {
                var ps = GetComponent<ParticleSystem>();
                return ps != null && ps.isPlaying;
            }
        }
    }
}
