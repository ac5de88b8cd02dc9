// Stand-in for Unity's UnityEngine.Animator and AnimationCurve, for running Rain Cycler without the game.
using System.Collections.Generic;

namespace UnityEngine
{
    // plain data: nothing animates, the state last asked for is kept for the host to show
    public class Animator : Behaviour
    {
        // the controller's layers; the host may set them
        public List<string> layerNames = new List<string> { "Base Layer" };

        public string lastState;
        public float lastNormalizedTime;

        public float speed { get; set; } = 1f;

        public int GetLayerIndex(string layerName) => layerNames.IndexOf(layerName);
        public void Play(string stateName, int layer, float normalizedTime) => Record(stateName, normalizedTime);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => Record(stateName, 0f);

        private void Record(string stateName, float normalizedTime)
        {
            lastState = stateName;
            lastNormalizedTime = normalizedTime;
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

    // plain data: the keys are kept, nothing evaluates them
    public class AnimationCurve
    {
        private Keyframe[] keyframes;

        public AnimationCurve(params Keyframe[] keys) => keyframes = keys;
    }
}
