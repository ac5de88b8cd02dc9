// Stand-in for Unity's UnityEngine.GameObject, for running Rain Cycler without the game.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool active = true;

        public GameObject(string name) : this(name, new Type[0]) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            transformRef = rect ? new RectTransform() : new Transform();
            transformRef.owner = this;
            this.components.Add(transformRef);
            Engine.roots.Add(this);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        // a bare copy for Instantiate: no transform yet, not a root
        internal GameObject(GameObject source)
        {
            name = source.name;
            active = source.active;
            layer = source.layer;
        }

        public Transform transform => transformRef;
        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transformRef; t is object; t = t.parentRef)
                {
                    if (!t.owner.active) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            HierarchyChanged(was);
        }

        // runs Awake or stops coroutines when the object's place in an active hierarchy changed
        internal void HierarchyChanged(bool was)
        {
            bool now = activeInHierarchy;
            if (!was && now) Activate();
            else if (was && !now) Deactivate();
        }

        internal void Activate()
        {
            foreach (Component component in components.ToArray())
            {
                if (!component.destroyed && activeInHierarchy) component.OnActivated();
            }
            foreach (Transform child in transformRef.children.ToArray())
            {
                if (child.owner.active && activeInHierarchy) child.owner.Activate();
            }
        }

        internal void Deactivate()
        {
            foreach (Component component in components.ToArray())
            {
                if (!component.destroyed) component.OnDeactivated();
            }
            foreach (Transform child in transformRef.children.ToArray())
            {
                if (child.owner.active) child.owner.Deactivate();
            }
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// This stub never checks for [DisallowMultipleComponent], so a second copy of such a type
        /// is always added, where Unity refuses it, logs an error and returns null.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in require.types)
                {
                    if (needed != null && GetComponent(needed) is null) AddComponent(needed);
                }
            }
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            if (activeInHierarchy) component.OnActivated();
            return component;
        }

        // a RectTransform takes the plain Transform's place, its parent, children and sibling index
        private Transform ReplaceTransform(Type type)
        {
            Transform old = transformRef;
            if (type.IsInstanceOfType(old)) return old;
            Transform replacement = (Transform)Activator.CreateInstance(type, true);
            replacement.owner = this;
            replacement.parentRef = old.parentRef;
            if (old.parentRef is object) old.parentRef.children[old.parentRef.children.IndexOf(old)] = replacement;
            replacement.children = old.children;
            foreach (Transform child in replacement.children) child.parentRef = replacement;
            old.children = new List<Transform>();
            old.parentRef = null;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            replacement.localPosition = old.localPosition;
            components[0] = replacement;
            transformRef = replacement;
            old.MarkDestroyed();
            return replacement;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component)) return component;
            }
            return null;
        }

        // by the type's name or a base type's name, eg "CharacterMotor"
        public Component GetComponent(string type)
        {
            foreach (Component component in components)
            {
                for (Type t = component.GetType(); t != null; t = t.BaseType)
                {
                    if (t.Name == type) return component;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match) found.Add(match);
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(includeInactive, found, true);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(includeInactive, found, false);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformRef; t is object; t = t.parentRef)
            {
                if (!includeInactive && !t.owner.activeInHierarchy) continue;
                foreach (Component component in t.owner.components)
                {
                    if (component is T match) return match;
                }
            }
            return default(T);
        }

        // depth first in sibling order, self included; inactive objects only when asked
        internal bool Collect<T>(bool includeInactive, List<T> found, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (Component component in components)
            {
                if (!(component is T match)) continue;
                found.Add(match);
                if (firstOnly) return true;
            }
            foreach (Transform child in transformRef.children)
            {
                if (child.owner.Collect(includeInactive, found, firstOnly) && firstOnly) return true;
            }
            return false;
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying) return;
            dying = true;
            foreach (Component component in components.ToArray())
            {
                if (!(component is Transform)) component.DestroyNow();
            }
            foreach (Transform child in transformRef.children.ToArray()) child.owner.DestroyNow();
            transformRef.Detach();
            transformRef.MarkDestroyed();
            components.Clear();
            MarkDestroyed();
        }
    }
}
