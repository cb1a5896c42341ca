// Stand-in for Unity's player loop and Time: frames of fixed game time, Start/Update, coroutines, Invoke,
// then the per-frame hooks of other stand-ins (tweens, Spine), then WaitForEndOfFrame. Driven by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0 ? 0 : value; }
        }
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>
    /// Nothing here treats this yield specially, so a coroutine yielding it resumes in the next
    /// frame's ordinary coroutine pass; Unity resumes it after the next FixedUpdate.
    /// </summary>
    public class WaitForFixedUpdate : YieldInstruction
    {
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class PlayerLoop
    {
        public const float FrameTime = 1f / 60f;

        static readonly List<Behaviour> behaviours = new List<Behaviour>();
        static readonly List<Action> nextFrame = new List<Action>();
        static readonly List<KeyValuePair<float, Action>> later = new List<KeyValuePair<float, Action>>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Other stand-ins advance here each frame, after coroutines and Invoke (DOTween, Spine).</summary>
        public static event Action FrameUpdate;

        /// <summary>Other stand-ins drop their state here when the host starts over.</summary>
        public static event Action Resetting;

        public static bool QuitRequested { get; internal set; }

        /// <summary>The loaded scene's name (SceneManager.GetActiveScene), set by whoever loads it.</summary>
        public static string SceneName { get; set; } = "Main";

        internal static void Register(Behaviour b)
        {
            behaviours.Add(b);
        }

        /// <summary>Runs an action on the next frame, as a device's callback would arrive.</summary>
        internal static void NextFrame(Action action)
        {
            nextFrame.Add(action);
        }

        /// <summary>Runs an action after some seconds of unscaled time, as a network service's answer would arrive.</summary>
        internal static void After(float seconds, Action action)
        {
            later.Add(new KeyValuePair<float, Action>(Time.unscaledTime + seconds, action));
        }

        internal static MethodInfo FindMessage(Type type, string name, int argc)
        {
            var key = (type, name, argc);
            if (messages.TryGetValue(key, out MethodInfo found))
                return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name == name && m.GetParameters().Length == argc)
                    {
                        found = m;
                        break;
                    }
                }
            }
            messages[key] = found;
            return found;
        }

        /// <summary>Runs the given seconds of game time in frames of 1/60 s.</summary>
        public static void Advance(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
            for (int i = 0; i < frames && !QuitRequested; i++)
                Frame();
        }

        public static void Frame()
        {
            Time.frameCount++;
            Input.BeginFrame();
            // Every frame here lasts exactly FrameTime, so deltaTime is 1/60 s times timeScale (0
            // at timeScale 0); Unity measures the real length of each frame.
            Time.unscaledDeltaTime = FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            Time.unscaledTime += FrameTime;
            Time.time += Time.deltaTime;

            behaviours.RemoveAll(b => b.destroyed);
            Behaviour[] list = behaviours.ToArray();

            foreach (Behaviour b in list)
            {
                if (!b.started && b.Running)
                {
                    b.started = true;
                    b.Message("Start");
                }
            }
            // Of the per-frame messages, only Start and Update are sent here; FixedUpdate and
            // LateUpdate, which Unity also calls, never run.
            foreach (Behaviour b in list)
            {
                if (b.started && b.Running)
                    b.Message("Update");
            }
            foreach (Behaviour b in list)
            {
                if (b is MonoBehaviour mb)
                {
                    foreach (Coroutine co in mb.coroutines.ToArray())
                    {
                        if (!co.finished && co.lastStepFrame != Time.frameCount && Ready(co))
                            Step(co);
                    }
                }
            }
            foreach (Behaviour b in list)
            {
                if (b is MonoBehaviour mb && mb.invokes.Count > 0 && !mb.destroyed)
                    RunInvokes(mb);
            }
            Action[] queued = nextFrame.ToArray();
            nextFrame.Clear();
            if (later.Count > 0)
            {
                foreach (var due in later.Where(p => p.Key <= Time.unscaledTime).ToArray())
                {
                    later.Remove(due);
                    try { due.Value(); } catch (Exception e) { Debug.LogException(e); }
                }
            }
            foreach (Action a in queued)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
            FrameUpdate?.Invoke();
            foreach (Behaviour b in list)
            {
                if (b is MonoBehaviour mb)
                {
                    foreach (Coroutine co in mb.coroutines.ToArray())
                    {
                        if (!co.finished && co.waitingFor is WaitForEndOfFrame && co.lastStepFrame != -2 - Time.frameCount)
                            Step(co, -2 - Time.frameCount);
                    }
                }
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitingFor)
            {
                case WaitForEndOfFrame _:
                    return false;
                case WaitForSeconds _:
                    return Time.time >= co.waitUntil;
                case WaitUntil w:
                    try
                    {
                        return w.predicate();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        End(co);
                        return false;
                    }
                case Coroutine other:
                    return other.finished;
                default:
                    return true;
            }
        }

        static void RunInvokes(MonoBehaviour mb)
        {
            foreach (var pair in mb.invokes.ToArray())
            {
                if (pair.Value > Time.time || !mb.invokes.Remove(pair))
                    continue;
                MethodInfo m = FindMessage(mb.GetType(), pair.Key, 0);
                if (m == null)
                {
                    Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + pair.Key + " couldn't be called.");
                    continue;
                }
                try
                {
                    m.Invoke(mb, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                }
            }
        }

        internal static void Step(Coroutine co)
        {
            Step(co, Time.frameCount);
        }

        static void Step(Coroutine co, int stamp)
        {
            co.lastStepFrame = stamp;
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || co.finished)
            {
                End(co);
                return;
            }
            co.waitingFor = co.routine.Current;
            if (co.waitingFor is WaitForSeconds w)
                co.waitUntil = Time.time + w.seconds;
            if (co.waitingFor is WaitUntil)
                co.lastStepFrame = stamp;
        }

        static void End(Coroutine co)
        {
            co.finished = true;
            co.owner.coroutines.Remove(co);
        }

        /// <summary>Sends a message (OnApplicationPause, OnApplicationQuit) to every live behaviour.</summary>
        public static void SendToAll(string method, params object[] args)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (!b.destroyed)
                    b.Message(method, args);
            }
        }

        /// <summary>Destroys every object and clears all state, so a host can load a scene anew.</summary>
        public static void Reset()
        {
            GameObject.DestroyAll();
            behaviours.Clear();
            nextFrame.Clear();
            later.Clear();
            Time.timeScale = 1f;
            Time.time = 0;
            Time.unscaledTime = 0;
            Time.frameCount = 0;
            QuitRequested = false;
            Input.Reset();
            Resetting?.Invoke();
        }
    }
}
