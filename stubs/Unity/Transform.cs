// Stand-in for Unity's UnityEngine.Transform, for running Rain Cycler without the game.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps a parent chain in which world position, rotation and scale are recomputed on each read
    /// by walking up parentRef. SetParent, Detach and Attach move the owner between Engine.roots
    /// and a parent's children list.
    /// </summary>
    public class Transform : Component
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPositionValue;
        private Quaternion localRotationValue = Quaternion.identity;
        private Vector3 localScaleValue = Vector3.one;

        internal virtual Vector3 GetLocalPosition() => localPositionValue;
        internal virtual void SetLocalPosition(Vector3 value) => localPositionValue = value;
        public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); } }
        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; } }
        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; } }
        /// <summary>
        /// This stub gives localEulerAngles only a setter, which converts the value through
        /// Quaternion.Euler. Unity's property can also be read.
        /// </summary>
        public Vector3 localEulerAngles { set { localRotationValue = Quaternion.Euler(value); } }

        // world = the parents' transforms composed with the local one
        public Vector3 position
        {
            get { return parentRef is null ? localPosition : parentRef.TransformPoint(localPosition); }
            set { localPosition = parentRef is null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentRef is null ? localRotationValue : parentRef.rotation * localRotationValue; }
            set { localRotationValue = parentRef is null ? value : Quaternion.Inverse(parentRef.rotation) * value; }
        }

        // like Unity's, exact only without rotated non-uniform scale up the hierarchy
        public Vector3 lossyScale => parentRef is null ? localScaleValue : Vector3.Scale(parentRef.lossyScale, localScaleValue);

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotationValue * Vector3.Scale(localScaleValue, point);
            return parentRef is null ? local : parentRef.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = parentRef is null ? point : parentRef.InverseTransformPoint(point);
            return Divide(Quaternion.Inverse(localRotationValue) * (local - localPosition), localScaleValue);
        }

        private static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Transform parent { get { return parentRef; } set { SetParent(value, true); } }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentRef)) return;
            for (Transform t = parent; t is object; t = t.parentRef)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make '" + name + "' a child of itself or of one of its children.");
                    return;
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = owner.activeInHierarchy;
            Detach();
            Attach(parent);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                localScale = parent is null ? worldScale : Divide(worldScale, parent.lossyScale);
                position = worldPosition;
            }
            owner.HierarchyChanged(wasActive);
        }

        internal void Detach()
        {
            if (parentRef is null) Engine.roots.Remove(owner);
            else parentRef.children.Remove(this);
            parentRef = null;
        }

        internal void Attach(Transform parent)
        {
            parentRef = parent;
            if (parent is null) Engine.roots.Add(owner);
            else parent.children.Add(this);
        }

        public int GetSiblingIndex() => parentRef is null ? Engine.roots.IndexOf(owner) : parentRef.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentRef is null) Move(Engine.roots, owner, index);
            else Move(parentRef.children, this, index);
        }

        private static void Move<T>(List<T> list, T item, int index)
        {
            if (!list.Remove(item)) return;
            list.Insert(Mathf.Clamp(index, 0, list.Count), item);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // true for itself and for any of its descendants
        public bool IsChildOf(Transform parent)
        {
            if (parent is null) return false;
            for (Transform t = this; t is object; t = t.parentRef)
            {
                if (ReferenceEquals(t, parent)) return true;
            }
            return false;
        }

        internal override void ResetCopy(GameObject newOwner)
        {
            base.ResetCopy(newOwner);
            parentRef = null;
            children = new List<Transform>();
        }
    }
}
