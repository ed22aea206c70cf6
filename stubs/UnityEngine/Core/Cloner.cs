// Part of the Unity stand-in: what Object.Instantiate does. Clones a GameObject with its hierarchy and components, copying
// serialized fields (public, [SerializeField] or [SerializeReference]) as Unity does, with references inside the clone pointed
// at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly HashSet<string> s_Bookkeeping = new HashSet<string> { "m_GameObject", "m_Awoken", "m_Started", "m_OnEnableCalled", "m_Destroyed", "m_InstanceID", "m_Parent", "m_Children" };

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = original.CloneAsset();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(srcGo, map);
            foreach (var kv in new List<KeyValuePair<Object, Object>>(map))
                if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);
            clone.name = srcGo.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, worldSpace || position.HasValue);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            if (clone.activeInHierarchy) EngineLoop.ActivationChanged(clone, true);
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, false) { tag = src.tag, layer = src.layer, isStatic = src.isStatic, hideFlags = src.hideFlags };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            Transform st = src.transform;
            if (st is RectTransform srt)
            {
                var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
                rt.CopyRectFrom(srt);
            }
            Transform t = go.transform;
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            map[st] = t;
            foreach (Component sc in src.m_Components)
            {
                if (sc is Transform || sc.m_Destroyed) continue;
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.m_GameObject = go;
                go.m_Components.Add(c);
                map[sc] = c;
            }
            foreach (Transform child in st.m_Children)
            {
                GameObject cc = CloneTree(child.m_GameObject, map);
                cc.m_Transform.m_Parent = t;
                t.m_Children.Add(cc.m_Transform);
            }
            return go;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            // The component's [SerializeReference] objects, each copied once: the engine keeps one table of them per object.
            var refs = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            for (Type type = src.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool engine = type.Assembly == s_Engine;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (engine ? s_Bookkeeping.Contains(f.Name) : !IsSerialized(f)) continue;
                    if (f.IsInitOnly && !engine) continue;
                    object value = f.GetValue(src);
                    if (TryCopy(value, f.FieldType, map, engine, 0, refs, IsReference(f), out object copy)) f.SetValue(dst, copy);
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
            => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || IsReference(f)) && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static bool IsReference(FieldInfo f) => f.IsDefined(typeof(SerializeReference), true);

        // Copies a field's value for the clone; false where Unity would not serialize it (the clone keeps its own initial value).
        // A [SerializeReference] object is copied once into refs and shared by every field holding it, so links and cycles
        // survive; its own fields count their depth afresh, as the engine stores each such object apart.
        static bool TryCopy(object value, Type declared, Dictionary<Object, Object> map, bool engine, int depth, Dictionary<object, object> refs, bool reference, out object copy)
        {
            copy = value;
            // Here a null field of a plain [Serializable] class stays null in the clone. Unity has
            // no null for such fields without [SerializeReference], so its clone gets a new
            // default instance instead.
            if (value == null) return true;
            if (value is Object o) { if (map.TryGetValue(o, out Object m)) copy = m; return true; }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is decimal) return true;
            if (reference && refs.TryGetValue(value, out object shared)) { copy = shared; return true; }
            if (depth > 10 && !reference) return engine;
            if (value is Delegate) return engine;
            if (type.FullName.StartsWith("UnityEngine.Events.UnityEvent", StringComparison.Ordinal) || IsUnityEvent(type))
            {
                copy = Activator.CreateInstance(type, true);
                // Its persistent calls are serialized, pointed at the copies as other references are.
                if (copy is Events.UnityEventBase ev) ev.CopyPersistentCalls((Events.UnityEventBase)value, t => t is not null && map.TryGetValue(t, out Object m) ? m : t);
                return true;
            }
            // Nested containers, such as an array of arrays or a List of Lists, are copied element
            // by element here. Unity does not serialize such fields, so in Unity the clone keeps
            // its own initial value for them.
            if (value is Array arr)
            {
                Type et = type.GetElementType();
                var a = Array.CreateInstance(et, arr.Length);
                for (int i = 0; i < arr.Length; i++)
                {
                    if (!TryCopy(arr.GetValue(i), et, map, engine, depth + 1, refs, reference, out object e)) return engine;
                    a.SetValue(e, i);
                }
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = type.GetGenericArguments()[0];
                var l = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    if (!TryCopy(item, et, map, engine, depth + 1, refs, reference, out object e)) return engine;
                    l.Add(e);
                }
                copy = l;
                return true;
            }
            if (type.IsValueType && type.Assembly == s_Engine) return true;
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return engine;
            object obj = type.IsValueType ? Activator.CreateInstance(type) : RuntimeHelpers.GetUninitializedObject(type);
            if (reference) refs[value] = obj;
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = engine || IsSerialized(f);
                    object fv = f.GetValue(value);
                    if (serialized && TryCopy(fv, f.FieldType, map, engine, reference ? 1 : depth + 1, refs, IsReference(f), out object c)) f.SetValue(obj, c);
                    else f.SetValue(obj, fv);
                }
            copy = obj;
            return true;
        }

        static bool IsUnityEvent(Type t)
        {
            for (; t != null; t = t.BaseType) if (t.Name == "UnityEventBase") return true;
            return false;
        }
    }
}
