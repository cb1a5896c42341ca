// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lifecycle messages, coroutines and Invoke.
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal void Attach(GameObject go)
        {
            owner = go;
        }

        public GameObject gameObject { get { return owner; } }

        public Transform transform { get { return owner == null ? null : owner.transform; } }

        public override string name
        {
            get { return owner == null ? base.name : owner.name; }
            set { if (owner == null) base.name = value; else owner.name = value; }
        }

        public T GetComponent<T>()
        {
            return owner == null ? default(T) : owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = transform.CollectInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return transform.CollectInChildren<T>();
        }

        /// <summary>
        /// Only OnDisable is sent when a component is destroyed here, never OnDestroy; Unity also
        /// calls OnDestroy on a destroyed behaviour.
        /// </summary>
        internal virtual void DestroyComponent()
        {
            if (this is Behaviour b && owner != null && owner.WasActive)
                b.BecameInactive();
            destroyed = true;
            if (owner != null)
                owner.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool awoken;
        internal bool started;
        bool enabledCalled;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                if (enabledValue == value)
                    return;
                enabledValue = value;
                if (gameObject != null && gameObject.WasActive)
                {
                    if (value) { if (!enabledCalled) { enabledCalled = true; Message("OnEnable"); } }
                    else if (enabledCalled) { enabledCalled = false; Message("OnDisable"); }
                }
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && gameObject != null && gameObject.activeInHierarchy; }
        }

        internal void BecameActive()
        {
            if (!awoken)
            {
                awoken = true;
                PlayerLoop.Register(this);
                Message("Awake");
            }
            if (enabledValue && !enabledCalled && !destroyed && gameObject.WasActive)
            {
                enabledCalled = true;
                Message("OnEnable");
            }
        }

        internal void BecameInactive()
        {
            if (this is MonoBehaviour mb)
                mb.StopAllCoroutines();
            if (enabledCalled)
            {
                enabledCalled = false;
                Message("OnDisable");
            }
        }

        internal bool Running { get { return !destroyed && enabledValue && gameObject != null && gameObject.activeInHierarchy; } }

        internal void Message(string method, params object[] args)
        {
            MethodInfo m = PlayerLoop.FindMessage(GetType(), method, args.Length);
            if (m == null)
                return;
            try
            {
                m.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal object waitingFor;
        internal float waitUntil;
        internal bool finished;
        internal int lastStepFrame = -1;
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();

        public static void print(object message)
        {
            Debug.Log(message);
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = this };
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                co.finished = true;
                return co;
            }
            coroutines.Add(co);
            PlayerLoop.Step(co);
            return co;
        }

        /// <summary>
        /// A name that matches no method leaves m null, so the Invoke call throws here; Unity only
        /// logs an error that the coroutine couldn't be started.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = PlayerLoop.FindMessage(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null)
                return;
            routine.finished = true;
            coroutines.Remove(routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.routine == routine)
                    StopCoroutine(co);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in coroutines)
                co.finished = true;
            coroutines.Clear();
        }

        public void Invoke(string methodName, float time)
        {
            invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
        }

        public void CancelInvoke()
        {
            invokes.Clear();
        }
    }
}
