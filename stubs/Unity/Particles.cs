// Stand-in for Unity's ParticleSystem, its modules and Gradient, for running Rain Cycler without the game.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0, World = 1
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Cone = 4
    }

    // plain data: nothing is simulated; the modules write through to the system as Unity's do
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        private bool playing;
        private float mainDuration = 5f;
        private bool mainLoop = true;
        private bool mainPlayOnAwake = true;
        private MinMaxCurve mainStartLifetime = 5f;
        private MinMaxCurve mainStartSpeed = 5f;
        private MinMaxCurve mainStartSize = 1f;
        private MinMaxCurve mainGravityModifier = 0f;
        private MinMaxGradient mainStartColor = Color.white;
        private ParticleSystemSimulationSpace mainSimulationSpace;
        private MinMaxCurve emissionRate = 10f;
        private Burst[] emissionBursts = new Burst[0];
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float shapeRadius = 1f;
        private bool colorEnabled;
        private MinMaxGradient colorGradient = Color.white;

        public bool isPlaying => playing;
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public void Play()
        {
            foreach (ParticleSystem system in Systems(true)) system.playing = true;
        }

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            // stopBehavior is ignored: with no particles simulated there is nothing to clear, so
            // stopping only drops the playing flag, whereas Unity's StopEmittingAndClear also
            // removes the live particles.
            foreach (ParticleSystem system in Systems(withChildren)) system.playing = false;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        internal override void OnActivated()
        {
            if (mainPlayOnAwake) playing = true;
        }

        internal override void OnDeactivated() => playing = false;

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) => this.constant = constant;
            public float constant { get; set; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color)
            {
                this.color = color;
                gradient = null;
            }

            public MinMaxGradient(Gradient gradient)
            {
                color = Color.white;
                this.gradient = gradient;
            }

            public Color color { get; set; }
            public Gradient gradient { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public Burst(float time, short count) : this(time, (MinMaxCurve)count) { }

            public Burst(float time, MinMaxCurve count)
            {
                this.time = time;
                this.count = count;
            }

            public float time { get; set; }
            public MinMaxCurve count { get; set; }
        }

        public struct MainModule
        {
            private readonly ParticleSystem system;

            internal MainModule(ParticleSystem system) => this.system = system;

            public float duration { get { return system.mainDuration; } set { system.mainDuration = value; } }
            public bool loop { get { return system.mainLoop; } set { system.mainLoop = value; } }
            public bool playOnAwake { get { return system.mainPlayOnAwake; } set { system.mainPlayOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return system.mainStartLifetime; } set { system.mainStartLifetime = value; } }
            public MinMaxCurve startSpeed { get { return system.mainStartSpeed; } set { system.mainStartSpeed = value; } }
            public MinMaxCurve startSize { get { return system.mainStartSize; } set { system.mainStartSize = value; } }
            public MinMaxCurve gravityModifier { get { return system.mainGravityModifier; } set { system.mainGravityModifier = value; } }
            public MinMaxGradient startColor { get { return system.mainStartColor; } set { system.mainStartColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return system.mainSimulationSpace; } set { system.mainSimulationSpace = value; } }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system) => this.system = system;

            public MinMaxCurve rateOverTime { get { return system.emissionRate; } set { system.emissionRate = value; } }
            public void SetBursts(Burst[] bursts) => system.emissionBursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) => this.system = system;

            public ParticleSystemShapeType shapeType { get { return system.shapeType; } set { system.shapeType = value; } }
            public float radius { get { return system.shapeRadius; } set { system.shapeRadius = value; } }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;

            internal ColorOverLifetimeModule(ParticleSystem system) => this.system = system;

            public bool enabled { get { return system.colorEnabled; } set { system.colorEnabled = value; } }
            public MinMaxGradient color { get { return system.colorGradient; } set { system.colorGradient = value; } }
        }
    }

    public class ParticleSystemRenderer : Renderer { }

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

    // plain data: the keys are kept, nothing evaluates them
    public class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            colors = (GradientColorKey[])colorKeys.Clone();
            alphas = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }
}
