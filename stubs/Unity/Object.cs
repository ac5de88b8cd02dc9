// Stand-in for Unity's UnityEngine.Object, ScriptableObject and Resources, for running Rain Cycler without the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId = 1;
        internal int instanceId;
        internal bool destroyed;
        internal bool dying;
        private string objectName = string.Empty;

        public Object() => Register();

        private void Register()
        {
            instanceId = nextId++;
            destroyed = false;
            dying = false;
            Engine.registry.Add(instanceId, this);
        }

        public string name { get { return NameHolder.objectName; } set { NameHolder.objectName = value; } }

        // components share their GameObject's name
        internal virtual Object NameHolder => this;

        public override int GetHashCode() => instanceId;

        public override bool Equals(object other)
        {
            Object obj = other as Object;
            if (obj is null && other != null) return false;
            return this == obj;
        }

        private static bool IsNull(Object obj) => obj is null || obj.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a);
            bool bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, Vector3.zero, Quaternion.identity);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!CanDestroy(obj)) return;
            Engine.pendingDestroys.Add(new KeyValuePair<Object, double>(obj, t > 0f ? Time.now + t : double.NegativeInfinity));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (CanDestroy(obj)) obj.DestroyNow();
        }

        private static bool CanDestroy(Object obj)
        {
            if (IsNull(obj)) return false;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                return false;
            }
            return true;
        }

        internal virtual void DestroyNow() => MarkDestroyed();

        internal void MarkDestroyed()
        {
            destroyed = true;
            Engine.registry.Remove(instanceId);
        }

        internal Object CloneRaw()
        {
            Object copy = (Object)MemberwiseClone();
            copy.Register();
            return copy;
        }

        private static Object Clone(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CopyTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (Object copy in map.Values)
            {
                if (copy is Component component) RemapFields(component, map);
            }

            Transform to = root.transformRef;
            to.Attach(parent);
            if (placed)
            {
                to.rotation = rotation;
                to.position = position;
            }
            if (root.activeInHierarchy) root.Activate();
            return original is Component ? map[original] : root;
        }

        // a copy of the object and its children, each component field by field, not yet placed anywhere
        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source);
            map[source] = copy;
            foreach (Component component in source.components)
            {
                // MemberwiseClone copies every field, private and non-serialized ones included,
                // and RemapFields then only redirects references; Unity's Instantiate copies
                // serialized fields alone, so a private field without SerializeField starts at its
                // default in a Unity clone but keeps the source's value here.
                Component twin = (Component)component.CloneRaw();
                twin.ResetCopy(copy);
                copy.components.Add(twin);
                map[component] = twin;
            }
            copy.transformRef = (Transform)copy.components[0];
            foreach (Transform child in source.transformRef.children)
            {
                GameObject childCopy = CopyTree(child.owner, map);
                childCopy.transformRef.parentRef = copy.transformRef;
                copy.transformRef.children.Add(childCopy.transformRef);
            }
            return copy;
        }

        // points every reference into the source tree at the copy's own counterpart; arrays and lists get their own copy
        private static void RemapFields(Component target, Dictionary<Object, Object> map)
        {
            for (Type type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                if (type == typeof(Component) || type == typeof(Behaviour) || type == typeof(MonoBehaviour) || type == typeof(Transform)) continue;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(target);
                    object remapped = RemapValue(value, map);
                    if (!ReferenceEquals(value, remapped)) field.SetValue(target, remapped);
                }
            }
        }

        private static object RemapValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object obj) return map.TryGetValue(obj, out Object twin) ? twin : obj;
            if (value is Array array)
            {
                Array copy = (Array)array.Clone();
                if (copy.Rank == 1 && !copy.GetType().GetElementType().IsValueType)
                {
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy.GetValue(i) is Object item && map.TryGetValue(item, out Object twin)) copy.SetValue(twin, i);
                    }
                }
                return copy;
            }
            if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType(), value);
                for (int i = 0; i < copy.Count; i++)
                {
                    if (copy[i] is Object item && map.TryGetValue(item, out Object twin)) copy[i] = twin;
                }
                return copy;
            }
            return value;
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only the constructor runs, public or not; Unity's CreateInstance also calls Awake and
        /// OnEnable on the new object, which this stub never does.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    public static class Resources
    {
        // every live object of the type, active or not
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object obj in Engine.registry.Values)
            {
                if (obj is T match && !obj.destroyed) found.Add(match);
            }
            return found.ToArray();
        }
    }
}
