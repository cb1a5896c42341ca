// Stand-in for UnityEngine.Transform: local position/rotation/scale, the parent chain and child lookup.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentValue;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
            set
            {
                SetParentInternal(value, true);
                gameObject.RefreshActive();
            }
        }

        internal void SetParentInternal(Transform value, bool keepWorld)
        {
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            if (parentValue != null)
                parentValue.children.Remove(this);
            else
                GameObject.RemoveRoot(gameObject);
            parentValue = value;
            if (value != null)
                value.children.Add(this);
            else
                GameObject.AddRoot(gameObject);
            if (keepWorld)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = value == null ? Vector3.one : value.lossyScale;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
        }

        static float Div(float a, float b)
        {
            return b == 0 ? a : a / b;
        }

        /// <summary>
        /// Multiplying local scales up the chain ignores rotation; Unity's lossyScale is taken from
        /// the world matrix, so the two differ under a rotated parent with uneven scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (parentValue == null)
                    return localScale;
                Vector3 p = parentValue.lossyScale;
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Vector3 TransformPoint(Vector3 local)
        {
            Vector3 s = lossyScale;
            Vector3 scaled = new Vector3(local.x * s.x, local.y * s.y, local.z * s.z);
            return position + rotation * scaled;
        }

        public Vector3 InverseTransformPoint(Vector3 world)
        {
            Vector3 s = lossyScale;
            Vector3 v = Quaternion.Inverse(rotation) * (world - position);
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public int childCount { get { return children.Count; } }

        public void SetAsLastSibling()
        {
            // A transform without a parent is left where it is, while Unity moves a root object to
            // the end of the scene's root order.
            if (parentValue != null && parentValue.children.Remove(this))
                parentValue.children.Add(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (next == null)
                    return null;
                current = next;
            }
            return current;
        }

        internal T[] CollectInChildren<T>()
        {
            var result = new List<T>();
            Collect(this, result, true);
            return result.ToArray();
        }

        static void Collect<T>(Transform t, List<T> result, bool self)
        {
            if (!self && !t.gameObject.activeSelf)
                return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T found && Alive(c))
                    result.Add(found);
            }
            foreach (Transform child in t.children)
                Collect(child, result, false);
        }
    }
}
