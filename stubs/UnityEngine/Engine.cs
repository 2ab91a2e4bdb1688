// Plain stand-in for Unity's player loop, for the host (example/) and the tests only: Step runs frames,
// Reset clears the scene. Messages are found by reflection; coroutines wait on yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> pendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<GameObject> SceneObjects { get { return objects.Where(o => !o.destroyed).ToList(); } }

        static IEnumerable<Behaviour> LiveBehaviours()
        {
            return SceneObjects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>().ToList()).ToList();
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        static void Frame()
        {
            Time.Advance();
            SceneManager.LoadPending();
            foreach (var b in LiveBehaviours())
            {
                if (b.started || !b.awoken || !b.isActiveAndEnabled) continue;
                b.started = true;
                var result = Call(b, "Start");
                if (result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            // FixedUpdate runs at most once per frame here, and only while timeScale is above
            // zero. Unity runs it as many times as whole fixed timesteps fit into the elapsed
            // time, so code that counts fixed steps per second will see different numbers.
            if (Time.timeScale > 0)
            {
                Run("FixedUpdate");
                Resume(co => co.wait is WaitForFixedUpdate);
                Physics.SendCollisionMessages();
            }
            // This frame sends no LateUpdate. Unity's player loop calls LateUpdate after Update
            // and after the coroutines resumed just below.
            Run("Update");
            Resume(co => co.wait == null || co.wait is WaitForSeconds || co.wait is Coroutine || co.wait is AsyncOperation);
            Resume(co => co.wait is WaitForEndOfFrame);
            DestroyPending();
            Input.EndFrame();
        }

        /// <summary>
        /// Reset marks every object and component destroyed without sending OnDestroy. A Unity
        /// scene unload calls OnDestroy on its awakened components.
        /// </summary>
        public static void Reset()
        {
            foreach (var o in objects)
            {
                o.destroyed = true;
                o.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            pendingDestroy.Clear();
            coroutines.Clear();
            SceneManager.Reset();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.Reset();
        }

        static void Run(string message)
        {
            foreach (var b in LiveBehaviours())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, message);
        }

        internal static void Send(GameObject go, string message, object arg)
        {
            foreach (var b in go.components.OfType<Behaviour>().ToList())
                if (b.isActiveAndEnabled) Call(b, message, arg);
        }

        static MethodInfo FindMessage(Type type, string name, int argc)
        {
            if (messages.TryGetValue((type, name), out var found)) return found;
            for (var t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
                if (found != null) break;
            }
            return messages[(type, name)] = found;
        }

        static object Call(Component c, string message, params object[] args)
        {
            var method = FindMessage(c.GetType(), message, args.Length);
            if (method == null) return null;
            try
            {
                return method.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Awake(Component c)
        {
            if (c.awoken) return;
            c.awoken = true;
            Call(c, "Awake");
        }

        internal static void AwakeHierarchy(GameObject go)
        {
            foreach (var o in go.Descendants(false).ToList())
                foreach (var c in o.components.ToList()) Awake(c);
        }

        internal static void StopInactiveCoroutines()
        {
            foreach (var co in coroutines)
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy) co.done = true;
        }

        internal static void Advance(Coroutine co)
        {
            co.wait = null;
            co.yieldFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                var current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (current is Coroutine other && other.done) continue;
                co.wait = current as YieldInstruction;
                if (current is WaitForSeconds w) co.resumeAt = Time.timeAsDouble + w.seconds;
                if (current is WaitForSecondsRealtime r) co.resumeAt = Time.unscaledTimeAsDouble + r.seconds;
                return;
            }
            co.done = true;
        }

        static bool Ready(Coroutine co)
        {
            switch (co.wait)
            {
                case WaitForSecondsRealtime _: return Time.unscaledTimeAsDouble + 1e-6 >= co.resumeAt;
                case WaitForSeconds _: return Time.timeAsDouble + 1e-6 >= co.resumeAt;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                case WaitForEndOfFrame _: return true;
                default: return co.yieldFrame < Time.frameCount;
            }
        }

        static void Resume(Func<Coroutine, bool> phase)
        {
            StopInactiveCoroutines();
            foreach (var co in coroutines.Where(c => !c.done && phase(c)).ToList())
                if (!co.done && Ready(co)) Advance(co);
            coroutines.RemoveAll(c => c.done);
        }

        static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                var batch = pendingDestroy.ToList();
                pendingDestroy.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.isAsset) return;
                foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToList()) DestroyComponent(c);
                go.destroyed = true;
                go.transform._parent?.children.Remove(go.transform);
                objects.Remove(go);
                StopInactiveCoroutines();
            }
            else if (obj is Component c && !(c is Transform) && !c.gameObject.isAsset)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c.awoken) Call(c, "OnDestroy");
            c.destroyed = true;
        }
    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal YieldInstruction wait;
        internal int yieldFrame;
        internal double resumeAt;
        internal bool done;
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>
    /// In Unity, WaitForSecondsRealtime is a CustomYieldInstruction, not a WaitForSeconds. Here it
    /// derives from WaitForSeconds, so Ready tests it first, and Advance replaces the scaled resume
    /// time with the unscaled one.
    /// </summary>
    public sealed class WaitForSecondsRealtime : WaitForSeconds
    {
        public WaitForSecondsRealtime(float time) : base(time) { }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}
