// Stand-in for Unity's UnityEngine.Component and Behaviour, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject => owner;
        public Transform transform => owner?.transformRef;
        internal override Object NameHolder => (Object)owner ?? this;
        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(string type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            owner.Collect(includeInactive, results, false);
        }

        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>(false);

        // the engine's hooks: the object became active or inactive in the hierarchy, or was copied
        internal virtual void OnActivated() { }

        internal virtual void OnDeactivated() { }

        internal virtual void ResetCopy(GameObject newOwner) => owner = newOwner;

        internal override void DestroyNow()
        {
            if (destroyed) return;
            owner?.components.Remove(this);
            MarkDestroyed();
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting it calls no OnEnable or OnDisable as Unity does; here it only stops Start,
        /// Update and LateUpdate from running.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        /// <summary>
        /// Takes one type; Unity's has constructors for up to three.
        /// </summary>
        public RequireComponent(Type requiredComponent) => types = new[] { requiredComponent };
    }
}
