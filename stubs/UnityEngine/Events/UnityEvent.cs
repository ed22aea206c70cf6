// Stand-in for Unity's UnityEngine.Events: UnityAction delegates and UnityEvent with runtime listeners
// that are really kept and invoked, and persistent (inspector) listeners that a prefab file sets (see Resources).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        readonly List<Delegate> m_Calls = new List<Delegate>();
        // The persistent calls: a target object, its method and the static arguments (null: the event's own values).
        readonly List<(Object target, MethodInfo method, object[] arguments)> m_PersistentCalls = new List<(Object, MethodInfo, object[])>();

        protected void AddCall(Delegate call) { if (call != null) m_Calls.Add(call); }
        protected void RemoveCall(Delegate call) => m_Calls.Remove(call);
        // a copy, so that a listener may add or remove listeners while the event runs
        protected Delegate[] Calls => m_Calls.ToArray();

        internal void AddPersistentCall(Object target, MethodInfo method, object[] arguments) => m_PersistentCalls.Add((target, method, arguments));

        // An instantiated copy's calls target the copies of the original's objects.
        internal void CopyPersistentCalls(UnityEventBase from, Func<Object, Object> map)
        {
            foreach (var (target, method, arguments) in from.m_PersistentCalls)
                m_PersistentCalls.Add((map(target), method, arguments == null ? null : Array.ConvertAll(arguments, a => a is Object o ? map(o) : a)));
        }

        // As in Unity, the persistent calls run before the runtime listeners, and not once their target is destroyed.
        protected void InvokePersistent(params object[] args)
        {
            foreach (var (target, method, arguments) in m_PersistentCalls.ToArray())
                if (target != null) method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arguments ?? args, null);
        }

        public void RemoveAllListeners() => m_Calls.Clear();
        public int GetPersistentEventCount() => m_PersistentCalls.Count;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { InvokePersistent(); foreach (UnityAction c in Calls) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { InvokePersistent(arg0); foreach (UnityAction<T0> c in Calls) c(arg0); }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0, T1> call) => RemoveCall(call);
        public void Invoke(T0 arg0, T1 arg1) { InvokePersistent(arg0, arg1); foreach (UnityAction<T0, T1> c in Calls) c(arg0, arg1); }
    }
}
