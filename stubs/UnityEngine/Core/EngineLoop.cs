// Stand-in for Unity's player loop: the frame loop that runs MonoBehaviour messages, coroutines, Invoke timers and pending Destroy.
// Used by the start program (stubs/Player) and by the tests: Step() runs one frame, Run(n) up to n frames, Reset() starts clean.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>Unscaled seconds that one frame lasts.</summary>
        public static float FrameTime = 1f / 60f;
        public static bool QuitRequested { get; internal set; }
        /// <summary>The exit code given to Application.Quit.</summary>
        public static int ExitCode { get; internal set; }
        /// <summary>Per-frame tick for engine components that advance on their own (directors), after Update.</summary>
        internal static event Action EngineUpdate;

        static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> s_Invokes = new List<InvokeEntry>();
        static readonly List<(Object obj, float due, int frame)> s_PendingDestroy = new List<(Object, float, int)>();
        static readonly List<Action> s_FrameStartActions = new List<Action>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly object s_NextFrame = new object();

        sealed class InvokeEntry { public MonoBehaviour owner; public string method; public float due; public float rate; public int frame; }

        // ---- the loop ----
        public static void Step()
        {
            Time.Advance(FrameTime);
            int frame = Time.frameCount;
            RunFrameStartActions();

            // Start, before the first Update of each behaviour (also for behaviours enabled during Start)
            for (int guard = 0; guard < 100; guard++)
            {
                var toStart = new List<MonoBehaviour>();
                foreach (MonoBehaviour mb in Behaviours())
                    if (!mb.m_Started && mb.m_Awoken && mb.isActiveAndEnabled) toStart.Add(mb);
                if (toStart.Count == 0) break;
                foreach (MonoBehaviour mb in toStart)
                {
                    if (mb.m_Started || !mb.isActiveAndEnabled) continue;
                    mb.m_Started = true;
                    if (Call(mb, "Start") is IEnumerator routine && mb.isActiveAndEnabled) StartCoroutine(mb, routine, null);
                }
            }

            // Here FixedUpdate runs exactly once per frame, and WaitForFixedUpdate resumes before
            // it. Unity runs FixedUpdate once per fixed timestep, zero or more times a frame, and
            // resumes WaitForFixedUpdate after FixedUpdate and physics.
            ResumeCoroutines(frame, c => c.m_Wait is WaitForFixedUpdate);
            CallAll("FixedUpdate");
            CallAll("Update");
            Raise(EngineUpdate);
            ResumeCoroutines(frame, c => c.m_Wait == s_NextFrame || (c.m_Wait is WaitForSeconds && Time.time >= c.m_WaitUntil)
                || (c.m_Wait is Coroutine other && other.m_Done) || (c.m_Wait is AsyncOperation op && op.isDone));
            RunInvokes(frame);
            CallAll("LateUpdate");
            ResumeCoroutines(frame + 1, c => c.m_Wait is WaitForEndOfFrame);
            RunPendingDestroys(frame);
        }

        public static int Run(int frames)
        {
            int run = 0;
            while (run < frames && !QuitRequested)
            {
                Step();
                run++;
            }
            return run;
        }

        /// <summary>Destroys every object; clears scenes (with sceneBuilder and buildScenes), time, the mouse, cached resources and the quit flag.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_GameObjects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null) go.DestroyNow();
            s_GameObjects.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_PendingDestroy.Clear();
            lock (s_FrameStartActions) s_FrameStartActions.Clear();
            EngineUpdate = null;
            ScriptableObject.ForgetAll();
            Resources.ClearCache();
            SceneManager.ResetScenes();
            Time.ResetClock();
            Input.ResetMouse();
            QuitRequested = false;
            ExitCode = 0;
        }

        /// <summary>Runs an action at the start of the next frame (used for asynchronous operations that complete on the next frame).</summary>
        public static void OnNextFrame(Action action) { lock (s_FrameStartActions) s_FrameStartActions.Add(action); }

        static void RunFrameStartActions()
        {
            Action[] actions;
            lock (s_FrameStartActions) { actions = s_FrameStartActions.ToArray(); s_FrameStartActions.Clear(); }
            foreach (Action a in actions)
            {
                try { a(); } catch (Exception e) { Debug.LogException(e); }
            }
        }

        /// <summary>Calls every handler of an event; one that throws is logged and the others still run, as in Unity.</summary>
        internal static void Raise(Delegate handlers, params object[] args)
        {
            if (handlers == null) return;
            foreach (Delegate d in handlers.GetInvocationList())
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        // ---- registry ----
        internal static void Register(GameObject go) => s_GameObjects.Add(go);
        internal static void Unregister(GameObject go) => s_GameObjects.Remove(go);
        internal static int RootIndex(GameObject go)
        {
            int i = 0;
            foreach (GameObject g in s_GameObjects)
            {
                if (g == go) return i;
                if (g.m_Transform.m_Parent == null && g.m_SceneHandle == go.m_SceneHandle) i++;
            }
            return 0;
        }
        internal static List<GameObject> LiveGameObjects()
        {
            var l = new List<GameObject>(s_GameObjects.Count);
            foreach (GameObject go in s_GameObjects) if (!go.m_Destroyed) l.Add(go);
            return l;
        }
        internal static IEnumerable<Object> AllObjects(Type type, bool includeInactive)
        {
            foreach (GameObject go in LiveGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_Components.ToArray())
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
            }
            foreach (Object o in ScriptableObject.Live())
                if (type.IsInstanceOfType(o)) yield return o;
        }
        static List<MonoBehaviour> Behaviours()
        {
            var l = new List<MonoBehaviour>();
            foreach (GameObject go in LiveGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_Components)
                    if (c is MonoBehaviour mb && !mb.m_Destroyed) l.Add(mb);
            }
            return l;
        }

        // ---- lifecycle ----
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour mb) Activate(mb);
        }
        static void Activate(MonoBehaviour mb)
        {
            // Awake runs here as soon as a behaviour is added, even on an inactive GameObject,
            // whereas Unity waits until that GameObject is first active in the hierarchy.
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Call(mb, "Awake");
            }
            if (mb.m_Enabled && !mb.m_OnEnableCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_OnEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }
        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.m_OnEnableCalled)
            {
                mb.m_OnEnableCalled = false;
                Call(mb, "OnDisable");
            }
            StopCoroutines(mb, c => true);
        }
        internal static void ActivationChanged(GameObject go, bool active)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (active) Activate(mb); else Deactivate(mb);
                if (active != go.activeInHierarchy) return;
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf) ActivationChanged(child.m_GameObject, active);
        }
        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy || !mb.m_Awoken) return;
            if (mb.m_Enabled && !mb.m_OnEnableCalled) { mb.m_OnEnableCalled = true; Call(mb, "OnEnable"); }
            else if (!mb.m_Enabled && mb.m_OnEnableCalled) { mb.m_OnEnableCalled = false; Call(mb, "OnDisable"); }
        }
        internal static void Teardown(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            Deactivate(mb);
            CancelInvoke(mb, null);
            if (mb.m_Awoken) Call(mb, "OnDestroy");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            foreach (var p in s_PendingDestroy) if (ReferenceEquals(p.obj, obj) && delay <= 0f) return;
            s_PendingDestroy.Add((obj, Time.time + delay, delay > 0f ? -1 : Time.frameCount));
        }
        static void RunPendingDestroys(int frame)
        {
            var due = s_PendingDestroy.FindAll(p => p.due <= Time.time);
            s_PendingDestroy.RemoveAll(p => p.due <= Time.time);
            foreach (var p in due) if (!p.obj.m_Destroyed) p.obj.DestroyNow();
        }

        // ---- messages by reflection ----
        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_Methods) if (s_Methods.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == argCount && !m.ContainsGenericParameters) { found = m; break; }
                if (found != null) break;
            }
            lock (s_Methods) s_Methods[key] = found;
            return found;
        }
        static object Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return null;
            return Invoke(mb, m, null);
        }
        static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try { return m.Invoke(mb, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
            catch (ArgumentException e) { Debug.LogException(e, mb); }
            return null;
        }
        static void CallAll(string name)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.m_Started || !mb.isActiveAndEnabled) continue;
                MethodInfo m = FindMethod(mb.GetType(), name, 0);
                if (m != null) Invoke(mb, m, null);
            }
        }
        internal static bool SendMessage(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, 1);
            if (m != null && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)))
            {
                Invoke(mb, m, new[] { value });
                return true;
            }
            m = FindMethod(mb.GetType(), name, 0);
            if (m == null) return false;
            Invoke(mb, m, null);
            return true;
        }
        /// <summary>Calls a message (e.g. OnApplicationQuit, OnApplicationPause) on every active behaviour.</summary>
        public static void Broadcast(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                MethodInfo m = FindMethod(mb.GetType(), name, args.Length);
                if (m != null) Invoke(mb, m, args.Length == 0 ? null : args);
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.m_Owner == (object)owner && !c.m_Done && match(c)) Finish(c);
        }
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            c.m_Stack.Clear();
            s_Coroutines.Remove(c);
        }
        static void ResumeCoroutines(int frame, Predicate<Coroutine> ready)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { Finish(c); continue; }
                if (c.m_WaitFrame >= frame || !ready(c)) continue;
                Advance(c);
            }
        }
        static void Advance(Coroutine c)
        {
            while (!c.m_Done && c.m_Stack.Count > 0)
            {
                IEnumerator top = c.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, c.m_Owner); Finish(c); return; }
                if (c.m_Done) return;
                if (!moved)
                {
                    c.m_Stack.Pop();
                    continue;
                }
                object y = top.Current;
                c.m_WaitFrame = Time.frameCount;
                switch (y)
                {
                    case null: c.m_Wait = s_NextFrame; return;
                    case WaitForSeconds w: c.m_Wait = w; c.m_WaitUntil = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: c.m_Wait = y; c.m_WaitFrame = -1; return;
                    case WaitForFixedUpdate _: c.m_Wait = y; return;
                    case Coroutine other: if (other.m_Done) continue; c.m_Wait = other; c.m_WaitFrame = -1; return;
                    case AsyncOperation op: if (op.isDone) continue; c.m_Wait = op; c.m_WaitFrame = -1; return;
                    case IEnumerator nested: c.m_Stack.Push(nested); continue;
                    default: c.m_Wait = s_NextFrame; return;
                }
            }
            Finish(c);
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float rate)
        {
            if (FindMethod(owner.GetType(), method, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + owner.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            s_Invokes.Add(new InvokeEntry { owner = owner, method = method, due = Time.time + Math.Max(0f, delay), rate = rate, frame = Time.frameCount });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string method)
            => s_Invokes.RemoveAll(e => e.owner == (object)owner && (method == null || e.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method)
            => s_Invokes.Exists(e => e.owner == (object)owner && (method == null || e.method == method));
        static void RunInvokes(int frame)
        {
            foreach (InvokeEntry e in s_Invokes.ToArray())
            {
                if (!s_Invokes.Contains(e)) continue;
                if (e.owner.m_Destroyed) { s_Invokes.Remove(e); continue; }
                if (e.frame >= frame || e.due > Time.time) continue;
                if (e.rate > 0f) e.due += e.rate; else s_Invokes.Remove(e);
                Call(e.owner, e.method);
            }
        }
    }
}
