// Stand-in for Unity's UnityEngine.Animator and AnimationCurve, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // plain data: nothing animates, the state last asked for is kept for the host to show
    public class Animator : Behaviour
    {
        // the controller's layers; the host may set them
        public List<string> layerNames = new List<string> { "Base Layer" };

        public string lastState;
        public int lastLayer;
        public float lastNormalizedTime;
        public float lastTransitionDuration;

        public float speed { get; set; } = 1f;

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime) => Record(stateName, layer, normalizedTime, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, -1);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Record(stateName, layer, 0f, fixedTransitionDuration);

        private void Record(string stateName, int layer, float normalizedTime, float transition)
        {
            lastState = stateName;
            lastLayer = layer;
            lastNormalizedTime = normalizedTime;
            lastTransitionDuration = transition;
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    // straight lines between the keys
    public class AnimationCurve
    {
        private Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;

        public Keyframe[] keys
        {
            get { return (Keyframe[])keyframes.Clone(); }
            set
            {
                keyframes = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(keyframes, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => keyframes.Length;

        public float Evaluate(float time)
        {
            if (keyframes.Length == 0) return 0f;
            if (time <= keyframes[0].time) return keyframes[0].value;
            for (int i = 1; i < keyframes.Length; i++)
            {
                Keyframe a = keyframes[i - 1];
                Keyframe b = keyframes[i];
                if (time > b.time) continue;
                return b.time > a.time ? Mathf.LerpUnclamped(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
            }
            return keyframes[keyframes.Length - 1].value;
        }
    }
}
