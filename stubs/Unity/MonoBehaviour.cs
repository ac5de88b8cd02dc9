// Stand-in for Unity's UnityEngine.MonoBehaviour and coroutines, for running Rain Cycler without the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal List<Coroutine> routines = new List<Coroutine>();

        public MonoBehaviour() => Engine.behaviours.Add(this);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (destroyed || owner is null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(routine);
            routines.Add(coroutine);
            coroutine.Step();
            if (coroutine.done) routines.Remove(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in routines) coroutine.done = true;
            routines.Clear();
        }

        internal bool CanStart => !destroyed && !started && awoken && enabled && owner is object && owner.activeInHierarchy;
        internal bool CanUpdate => !destroyed && started && enabled && owner is object && owner.activeInHierarchy;

        // resumes the coroutines whose wait is over; those started this frame wait for the next
        internal void ResumeCoroutines()
        {
            if (destroyed || routines.Count == 0) return;
            foreach (Coroutine coroutine in routines.ToArray())
            {
                if (destroyed || !owner.activeInHierarchy) break;
                if (coroutine.done || coroutine.startFrame == Time.frameCount || !coroutine.Ready) continue;
                coroutine.Step();
            }
            routines.RemoveAll(c => c.done);
        }

        internal override void OnActivated()
        {
            // Only Awake is called, once; Unity also calls OnEnable here and each time the object
            // becomes active again.
            if (!awoken)
            {
                awoken = true;
                Magic.Call(this, "Awake");
            }
        }

        internal override void OnDeactivated() => StopAllCoroutines();

        internal override void ResetCopy(GameObject newOwner)
        {
            base.ResetCopy(newOwner);
            awoken = false;
            started = false;
            routines = new List<Coroutine>();
            Engine.behaviours.Add(this);
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            // Unity calls OnDisable before OnDestroy; only OnDestroy is called here.
            if (awoken) Magic.Call(this, "OnDestroy");
            StopAllCoroutines();
            Engine.behaviours.Remove(this);
            base.DestroyNow();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        internal readonly int startFrame;
        internal bool done;
        private double resumeAt = double.NegativeInfinity;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
            startFrame = Time.frameCount;
        }

        internal bool Ready => Time.now + Engine.TimeEpsilon >= resumeAt;

        // runs up to the next yield
        internal void Step()
        {
            resumeAt = double.NegativeInfinity;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                done = true;
                Engine.Report(e);
                return;
            }
            if (done) return;
            // Only WaitForSeconds delays the resume; anything else yielded, even a Coroutine or
            // nested IEnumerator that Unity would wait on, resumes next frame.
            if (!more) done = true;
            else if (routine.Current is WaitForSeconds wait) resumeAt = Time.now + wait.seconds;
        }
    }

    // finds Awake, Start, Update, ... by name anywhere in the type's hierarchy, as the engine does
    internal static class Magic
    {
        private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> cache = new Dictionary<Type, Dictionary<string, MethodInfo>>();

        internal static void Call(Object target, string name)
        {
            MethodInfo method = Find(target.GetType(), name);
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Engine.Report(e.InnerException ?? e);
            }
        }

        private static MethodInfo Find(Type type, string name)
        {
            if (!cache.TryGetValue(type, out Dictionary<string, MethodInfo> methods)) cache[type] = methods = new Dictionary<string, MethodInfo>();
            if (methods.TryGetValue(name, out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            methods[name] = found;
            return found;
        }
    }
}
