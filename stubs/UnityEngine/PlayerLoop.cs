// Stand-in for the Unity engine (not rebuilt here): the frame loop that the host calls once a frame.
// It runs queued UnitySendMessage calls, Start and Update, coroutines, then end-of-frame
// coroutines and destroys, and calls Awake/OnEnable/OnDisable/OnDestroy as objects change state.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly ConcurrentQueue<string[]> messages = new ConcurrentQueue<string[]>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        private static bool inEndOfFrame;

        /// <summary>Runs one frame that advances the game clock by deltaTime seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            string[] message;
            while (messages.TryDequeue(out message))
            {
                GameObject target = GameObject.Find(message[0]);
                if (target != null) target.SendMessage(message[1], message[2]);
                else Debug.LogError("UnitySendMessage: no object named " + message[0]);
            }

            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (!behaviour.started && IsRunning(behaviour))
                {
                    behaviour.started = true;
                    Invoke(behaviour, "Start", null);
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.started && IsRunning(behaviour)) Invoke(behaviour, "Update", null);
            }

            RunCoroutines(false);
            inEndOfFrame = true;
            RunCoroutines(true);
            inEndOfFrame = false;

            Object[] toDestroy = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object obj in toDestroy) Object.DestroyImmediate(obj);
        }

        /// <summary>Queues a SendMessage for the next frame, from any thread (UnityPlayer.UnitySendMessage).</summary>
        public static void QueueMessage(string objectName, string methodName, string argument)
        {
            messages.Enqueue(new string[] { objectName, methodName, argument });
        }

        /// <summary>Destroys every object, for a host that builds a new scene.</summary>
        public static void Clear()
        {
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (go.transform.parent == null) Object.DestroyImmediate(go);
            }
            coroutines.Clear();
            destroyQueue.Clear();
            string[] ignored;
            while (messages.TryDequeue(out ignored)) { }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
        }

        private static bool IsRunning(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            List<MonoBehaviour> result = new List<MonoBehaviour>();
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component component in go.components)
                {
                    MonoBehaviour behaviour = component as MonoBehaviour;
                    if (behaviour != null && behaviour.awoken) result.Add(behaviour);
                }
            }
            return result;
        }

        /// <summary>Called after an object's active state in the hierarchy may have changed.</summary>
        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool isActive = go.activeInHierarchy;
            if (wasActive == isActive) return;
            if (isActive) ActivateHierarchy(go);
            else DeactivateHierarchy(go);
        }

        private static void ActivateHierarchy(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (Component component in go.components.ToArray()) Activate(component);
            foreach (Transform child in go.transform.children.ToArray()) ActivateHierarchy(child.gameObject);
        }

        private static void DeactivateHierarchy(GameObject go)
        {
            foreach (Component component in go.components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour != null && behaviour.awoken && behaviour.enabled) Invoke(behaviour, "OnDisable", null);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) DeactivateHierarchy(child.gameObject);
            }
        }

        internal static void Activate(Component component)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour == null || behaviour.destroyed) return;
            if (!behaviour.awoken)
            {
                behaviour.awoken = true;
                Invoke(behaviour, "Awake", null);
            }
            if (!behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy) Invoke(behaviour, "OnEnable", null);
        }

        internal static void Destroyed(Component component, bool wasActive)
        {
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null && behaviour.awoken)
            {
                if (wasActive && behaviour.enabled) Invoke(behaviour, "OnDisable", null);
                Invoke(behaviour, "OnDestroy", null);
            }
            component.destroyed = true;
        }

        /// <summary>The method of that name on the most derived type that declares one, of any access.</summary>
        internal static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (method.Name == name && method.GetParameters().Length <= 2 && !method.IsGenericMethodDefinition)
                    {
                        found = method;
                        if (method.GetParameters().Length == 0) break;
                    }
                }
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Calls a method by name; an exception it throws is logged, as Unity does.</summary>
        internal static bool Invoke(Component target, string name, object value)
        {
            MethodInfo method = FindMethod(target.GetType(), name);
            if (method == null) return false;
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                if (i == 0 && value != null) args[i] = value;
                else if (parameters[i].HasDefaultValue) args[i] = parameters[i].DefaultValue;
            }
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
            catch (ArgumentException ex)
            {
                Debug.LogException(ex);
            }
            return true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine);
            Step(coroutine);
            if (!coroutine.done) coroutines.Add(coroutine);
            return coroutine;
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (coroutine.done) continue;
                if (coroutine.owner.destroyed || !coroutine.owner.gameObject.activeInHierarchy)
                {
                    coroutine.done = true;
                    continue;
                }
                if (IsReady(coroutine, endOfFrame)) Step(coroutine);
            }
            coroutines.RemoveAll(c => c.done);
        }

        private static bool IsReady(Coroutine coroutine, bool endOfFrame)
        {
            object waitFor = coroutine.waitFor;
            if (waitFor is WaitForEndOfFrame) return endOfFrame && Time.frameCount >= coroutine.resumeFrame;
            if (endOfFrame) return false;
            if (waitFor == null) return Time.frameCount >= coroutine.resumeFrame;
            if (waitFor is WaitForSeconds) return Time.time >= ((WaitForSeconds)waitFor).resumeTime;
            if (waitFor is WWW) return ((WWW)waitFor).isDone;
            if (waitFor is Coroutine) return ((Coroutine)waitFor).done;
            return true;
        }

        private static void Step(Coroutine coroutine)
        {
            bool moved;
            try
            {
                moved = coroutine.routine.MoveNext();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                moved = false;
            }
            if (!moved)
            {
                coroutine.done = true;
                return;
            }
            coroutine.waitFor = coroutine.routine.Current;
            WaitForSeconds seconds = coroutine.waitFor as WaitForSeconds;
            if (seconds != null) seconds.resumeTime = Time.time + seconds.seconds;
            bool sameFrame = coroutine.waitFor is WaitForEndOfFrame && !inEndOfFrame;
            coroutine.resumeFrame = sameFrame ? Time.frameCount : Time.frameCount + 1;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        internal object waitFor;
        internal int resumeFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        internal float resumeTime;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        /// <summary>
        /// This stopwatch starts when the Time class is initialized, not when the process starts,
        /// so realtimeSinceStartup counts from then. Unity counts it from application start.
        /// </summary>
        private static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        /// <summary>
        /// Only RunFrame moves the clock here. The given delta becomes deltaTime unchanged and is
        /// added to time, with no timeScale or maximumDeltaTime cap. A host passing 0.5 gets
        /// deltaTime 0.5, where Unity would clamp it to its default limit of a third of a second.
        /// </summary>
        internal static void Advance(float delta)
        {
            deltaTime = delta;
            time += delta;
            frameCount++;
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>Makes an asset loadable by name, as the built project's Resources folder does.</summary>
        public static void Register(string name, Object asset)
        {
            assets[name] = asset;
        }

        public static Object Load(string name)
        {
            Object asset;
            return assets.TryGetValue(name, out asset) ? asset : null;
        }
    }

    /// <summary>
    /// Each call writes one plain line to standard error, with an Error: or Exception: prefix for
    /// the last two. Unity instead passes messages to its log handler with a log type and stack
    /// trace, for its console and player log.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine("Exception: " + exception);
        }
    }
}
