// Stand-in for Unity's ParticleSystem: nothing is simulated or drawn. The modules hold the values
// the game sets; live particles are counted: Emit adds them and each expires after its start
// lifetime (scaled game time), so particleCount shows a burst and its fade.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1 }
    public enum ParticleSystemShapeType { Cone = 4 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1 }
    public enum ParticleSystemRenderMode { Billboard = 0 }
    public enum ParticleSystemRenderSpace { View = 0, World = 1 }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; } = ParticleSystemRenderMode.Billboard;
        public ParticleSystemRenderSpace alignment { get; set; } = ParticleSystemRenderSpace.View;
    }

    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        // ---- value types ---------------------------------------------------------

        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get; set; }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public AnimationCurve curve { get; set; }
            public float curveMultiplier { get; set; }

            public MinMaxCurve(float constant) : this()
            {
                mode = ParticleSystemCurveMode.Constant;
                this.constant = constant;
            }

            public MinMaxCurve(float min, float max) : this()
            {
                mode = ParticleSystemCurveMode.TwoConstants;
                constantMin = min;
                constantMax = max;
            }

            public MinMaxCurve(float multiplier, AnimationCurve curve) : this()
            {
                mode = ParticleSystemCurveMode.Curve;
                curveMultiplier = multiplier;
                this.curve = curve;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);

            /// <summary>The value at a point of the particle's life (0..1); lerp picks between two constants.</summary>
            internal float Evaluate(float time, float lerpFactor)
            {
                switch (mode)
                {
                    case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerpFactor);
                    case ParticleSystemCurveMode.Curve: return curve != null ? curve.Evaluate(time) * curveMultiplier : curveMultiplier;
                    default: return constant;
                }
            }
        }

        public struct MinMaxGradient
        {
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get; set; }
            public Gradient gradient { get; set; }

            public MinMaxGradient(Color color) : this() { mode = ParticleSystemGradientMode.Color; this.color = color; }
            public MinMaxGradient(Gradient gradient) : this() { mode = ParticleSystemGradientMode.Gradient; this.gradient = gradient; }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
        }

        /// <summary>Per-particle overrides for Emit; what is not set comes from the main module.</summary>
        public struct EmitParams
        {
            float lifetime;
            bool lifetimeSet;

            /// <summary>
            /// Position, velocity, size and colour are stored but never read by Emit; only
            /// startLifetime changes what this stub does.
            /// </summary>
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float startSize { get; set; }
            public Color32 startColor { get; set; }

            public float startLifetime
            {
                get => lifetime;
                set { lifetime = value; lifetimeSet = true; }
            }

            internal bool HasLifetime => lifetimeSet;
        }

        // ---- modules (one instance each, shared by every read of the property) ----

        public sealed class MainModule
        {
            internal MainModule() { }
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public ParticleSystemSimulationSpace simulationSpace { get; set; } = ParticleSystemSimulationSpace.Local;
            public ParticleSystemScalingMode scalingMode { get; set; } = ParticleSystemScalingMode.Local;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve startRotation { get; set; } = 0f;
            public MinMaxCurve gravityModifier { get; set; } = 0f;
            public int maxParticles { get; set; } = 1000;
        }

        public sealed class EmissionModule
        {
            internal EmissionModule() { }
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
        }

        public sealed class ShapeModule
        {
            internal ShapeModule() { }
            public bool enabled { get; set; } = true;
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float angle { get; set; } = 25f;
            public float radius { get; set; } = 1f;
            public Vector3 rotation { get; set; }
        }

        public sealed class VelocityOverLifetimeModule
        {
            internal VelocityOverLifetimeModule() { }
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; } = ParticleSystemSimulationSpace.Local;
            public MinMaxCurve x { get; set; } = 0f;
            public MinMaxCurve y { get; set; } = 0f;
            public MinMaxCurve z { get; set; } = 0f;
        }

        public sealed class ColorOverLifetimeModule
        {
            internal ColorOverLifetimeModule() { }
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; } = Color.white;
        }

        public sealed class SizeOverLifetimeModule
        {
            internal SizeOverLifetimeModule() { }
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; } = 1f;
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();

        // ---- live particles ------------------------------------------------------

        /// <summary>The game-time at which each live particle dies.</summary>
        readonly List<float> deaths = new List<float>();
        /// <summary>
        /// A fixed seed makes the sampled lifetimes repeat from run to run, whereas Unity picks a
        /// new random seed by default.
        /// </summary>
        readonly System.Random rng = new System.Random(1);

        public int particleCount
        {
            get { deaths.RemoveAll(d => d <= Time.time); return deaths.Count; }
        }

        /// <summary>Nothing is simulated: only what Emit adds is counted.</summary>
        public void Play(bool withChildren = true)
        {
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            // With StopEmitting nothing happens here and withChildren is ignored; only
            // StopEmittingAndClear has an effect, by clearing the counted particles.
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear(withChildren);
        }

        public void Clear(bool withChildren = true)
        {
            foreach (ParticleSystem ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
                ps.deaths.Clear();
        }

        /// <summary>Emits count particles with the main module's start lifetime.</summary>
        public void Emit(int count)
        {
            for (int i = 0; i < count; i++) Add(SampleLifetime());
        }

        /// <summary>Emits count particles; a lifetime set in emitParams overrides the main module's.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count; i++) Add(emitParams.HasLifetime ? emitParams.startLifetime : SampleLifetime());
        }

        // Delivered by the engine loop as to any component.
        void OnDisable() => deaths.Clear();

        float SampleLifetime() => main.startLifetime.Evaluate(0f, (float)rng.NextDouble());

        void Add(float lifetime)
        {
            if (deaths.Count < main.maxParticles) deaths.Add(Time.time + lifetime);
        }
    }
}
