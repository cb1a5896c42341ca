// Stand-in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable) and the scene's root list.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> roots = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        bool activeSelfValue = true;
        bool wasActive;
        Transform transformValue;

        public GameObject()
        {
            transformValue = new Transform();
            transformValue.Attach(this);
            components.Add(transformValue);
            roots.Add(this);
            wasActive = true;
        }

        public GameObject(string name) : this()
        {
            this.name = name;
        }

        public Transform transform { get { return transformValue; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue)
                    return false;
                Transform parent = transformValue.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal static IEnumerable<GameObject> AllObjects()
        {
            var stack = new List<GameObject>(roots);
            for (int i = 0; i < stack.Count; i++)
            {
                GameObject go = stack[i];
                yield return go;
                foreach (Transform child in go.transform.children)
                    stack.Add(child.gameObject);
            }
        }

        internal static void RemoveRoot(GameObject go)
        {
            roots.Remove(go);
        }

        internal static void AddRoot(GameObject go)
        {
            if (!roots.Contains(go))
                roots.Add(go);
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in roots)
                go.MarkDestroyed();
            roots.Clear();
        }

        public void SetActive(bool value)
        {
            if (destroyed)
                return;
            activeSelfValue = value;
            RefreshActive();
        }

        // Runs Awake/OnEnable or OnDisable on this object and its children when their state changes.
        internal void RefreshActive()
        {
            bool now = activeInHierarchy;
            if (now == wasActive)
            {
                if (now)
                    foreach (Transform child in transformValue.children.ToArray())
                        child.gameObject.RefreshActive();
                return;
            }
            wasActive = now;
            if (now)
            {
                foreach (Component c in components.ToArray())
                    if (c is Behaviour b) b.BecameActive();
                foreach (Transform child in transformValue.children.ToArray())
                    child.gameObject.RefreshActive();
            }
            else
            {
                foreach (Transform child in transformValue.children.ToArray())
                    child.gameObject.RefreshActive();
                foreach (Component c in components.ToArray())
                    if (c is Behaviour b) b.BecameInactive();
            }
        }

        internal bool WasActive { get { return wasActive; } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            components.Add(c);
            if (c is Behaviour b && wasActive)
                b.BecameActive();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T found && Alive(c))
                    return found;
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (Component c in components)
            {
                if (c is T t && Alive(c))
                    found.Add(t);
            }
            return found.ToArray();
        }

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name)
        {
            // Only an exact name matches here, so a path such as Parent/Child finds nothing;
            // Unity's Find also resolves such paths through the hierarchy.
            foreach (GameObject go in AllObjects())
            {
                if (go.name == name && go.activeInHierarchy)
                    return go;
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transformValue.CollectInChildren<T>();
        }

        internal void DestroyObject()
        {
            if (wasActive)
            {
                activeSelfValue = false;
                RefreshActive();
            }
            MarkDestroyed();
            if (transformValue.parent != null)
                transformValue.parent.children.Remove(transformValue);
            RemoveRoot(this);
        }

        // This object, its components and everything below it compare equal to null from now on.
        void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component c in components)
                c.destroyed = true;
            foreach (Transform child in transformValue.children)
                child.gameObject.MarkDestroyed();
        }

        // Copies this hierarchy (objects and empty components, none of them awake yet); the caller fills in
        // component fields, then wakes the copy with RefreshActive.
        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name);
            copy.activeSelfValue = activeSelfValue;
            copy.wasActive = false;
            map[this] = copy;
            map[transformValue] = copy.transformValue;
            foreach (Component c in components)
            {
                if (c is Transform)
                    continue;
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.Attach(copy);
                if (c is Behaviour b)
                    ((Behaviour)cc).enabledValue = b.enabledValue;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (Transform child in transformValue.children)
            {
                GameObject childCopy = child.gameObject.CloneTree(map);
                childCopy.transform.SetParentInternal(copy.transformValue, false);
                childCopy.transform.localPosition = child.localPosition;
                childCopy.transform.localRotation = child.localRotation;
                childCopy.transform.localScale = child.localScale;
            }
            return copy;
        }
    }
}
