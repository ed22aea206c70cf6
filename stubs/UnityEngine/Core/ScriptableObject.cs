// Stand-in for Unity's UnityEngine.ScriptableObject: data objects made by CreateInstance, found by FindObjectsOfType, with Awake/OnEnable called.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public ScriptableObject() { lock (s_Live) s_Live.Add(this); }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(className, false);
                if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            }
            return null;
        }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Message(so, "Awake");
            Message(so, "OnEnable");
            return so;
        }
        static void Message(ScriptableObject so, string name)
        {
            MethodInfo m = EngineLoop.FindMethod(so.GetType(), name, 0);
            try { m?.Invoke(so, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        internal override Object CloneAsset()
        {
            var copy = (ScriptableObject)MemberwiseCloneWithNewId();
            lock (s_Live) s_Live.Add(copy);
            return copy;
        }
        internal static IEnumerable<ScriptableObject> Live() { lock (s_Live) return s_Live.FindAll(s => !s.m_Destroyed); }
        internal static void Forget(Object o) { if (o is ScriptableObject so) lock (s_Live) s_Live.Remove(so); }
        internal static void ForgetAll() { lock (s_Live) s_Live.Clear(); }
    }
}
