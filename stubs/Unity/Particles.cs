// Stand-in for Unity's ParticleSystem, its modules and Gradient, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0, StopEmitting = 1
    }

    public enum ParticleSystemSimulationSpace
    {
        Local = 0, World = 1, Custom = 2
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10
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
        private bool emissionEnabled = true;
        private MinMaxCurve emissionRate = 10f;
        private Burst[] emissionBursts = new Burst[0];
        private bool shapeEnabled = true;
        private ParticleSystemShapeType shapeType = ParticleSystemShapeType.Cone;
        private float shapeRadius = 1f;
        private bool colorEnabled;
        private MinMaxGradient colorGradient = Color.white;

        public bool isPlaying => playing;
        public bool isStopped => !playing;
        public int particleCount { get; private set; }
        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.playing = true;
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        public void Stop(bool withChildren) => Stop(withChildren, ParticleSystemStopBehavior.StopEmitting);

        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (ParticleSystem system in Systems(withChildren))
            {
                system.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) system.particleCount = 0;
            }
        }

        public void Clear() => Clear(true);

        public void Clear(bool withChildren)
        {
            foreach (ParticleSystem system in Systems(withChildren)) system.particleCount = 0;
        }

        public void Emit(int count) => particleCount += count;
        private IEnumerable<ParticleSystem> Systems(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        internal override void OnActivated()
        {
            if (mainPlayOnAwake) playing = true;
        }

        internal override void OnDeactivated()
        {
            playing = false;
            particleCount = 0;
        }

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
            public static implicit operator MinMaxGradient(Gradient gradient) => new MinMaxGradient(gradient);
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

            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return system.emissionRate; } set { system.emissionRate = value; } }
            public int burstCount { get { return system.emissionBursts.Length; } set { Array.Resize(ref system.emissionBursts, Math.Max(0, value)); } }
            public void SetBursts(Burst[] bursts) => system.emissionBursts = bursts == null ? new Burst[0] : (Burst[])bursts.Clone();

            public int GetBursts(Burst[] bursts)
            {
                int count = Math.Min(bursts.Length, system.emissionBursts.Length);
                Array.Copy(system.emissionBursts, bursts, count);
                return count;
            }

            public Burst GetBurst(int index) => system.emissionBursts[index];
            public void SetBurst(int index, Burst burst) => system.emissionBursts[index] = burst;
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem system;

            internal ShapeModule(ParticleSystem system) => this.system = system;

            public bool enabled { get { return system.shapeEnabled; } set { system.shapeEnabled = value; } }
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

    public class Gradient
    {
        private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])colors.Clone(); } set { colors = (GradientColorKey[])value.Clone(); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])alphas.Clone(); } set { alphas = (GradientAlphaKey[])value.Clone(); } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color c = Blend(colors.Length, i => colors[i].time, i => colors[i].color, time);
            c.a = Blend(alphas.Length, i => alphas[i].time, i => new Color(alphas[i].alpha, 0f, 0f), time).r;
            return c;
        }

        // straight lines between keys, flat past the ends
        private static Color Blend(int count, Func<int, float> timeAt, Func<int, Color> valueAt, float time)
        {
            if (count == 0) return Color.white;
            if (time <= timeAt(0)) return valueAt(0);
            for (int i = 1; i < count; i++)
            {
                if (time > timeAt(i)) continue;
                float span = timeAt(i) - timeAt(i - 1);
                return span > 0f ? Color.Lerp(valueAt(i - 1), valueAt(i), (time - timeAt(i - 1)) / span) : valueAt(i);
            }
            return valueAt(count - 1);
        }
    }
}
