// Stand-in for Unity's UnityEngine.GameObject: a real object with a Transform hierarchy, components, activity, tags and messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        internal bool m_IsAsset;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_IsAsset = asset;
            m_Transform = new Transform();
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            if (!asset)
            {
                m_SceneHandle = SceneManager.ActiveHandle;
                EngineLoop.Register(this);
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project's tag settings.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any number is stored as a layer here, unlike Unity, which accepts only 0 to 31 and logs
        /// an error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => new Scene(m_SceneHandle);
        public bool activeSelf => m_ActiveSelf;
        // A prefab asset is never active in a hierarchy, but lookups inside it follow its activeSelf flags.
        public bool activeInHierarchy => !m_IsAsset && ActiveChain;
        internal bool ActiveChain
        {
            get
            {
                if (m_Destroyed) return false;
                for (Transform t = m_Transform; t != null; t = t.m_Parent)
                    if (!t.m_GameObject.m_ActiveSelf) return false;
                return true;
            }
        }
        [Obsolete] public bool active { get => activeInHierarchy; set => SetActive(value); }

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            // A destroyed object is left as it is without complaint here, unlike Unity, which
            // throws a MissingReferenceException when a destroyed object is used.
            if (m_Destroyed || m_ActiveSelf == value) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was != now && !m_IsAsset) EngineLoop.ActivationChanged(this, now);
        }

        internal void MoveToScene(int handle)
        {
            m_SceneHandle = handle;
            foreach (Transform c in m_Transform.m_Children) c.m_GameObject.MoveToScene(handle);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return m_Transform;
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
                return m_Transform.GetType() == componentType ? m_Transform : ReplaceTransform(componentType);
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.m_GameObject = this;
            CreateSerializedFields(c, 0);
            m_Components.Add(c);
            if (!m_IsAsset && activeInHierarchy) EngineLoop.ComponentAdded(c);
            return c;
        }

        // As the engine's serializer makes a new component: each serialized field (public or [SerializeField], not static,
        // readonly or [NonSerialized]) left null gets "" as text, an empty array or list of a serialized type, or a new event,
        // gradient, curve or [Serializable] object of the game's own, whose fields are made so in turn (10 levels deep at most).
        static void CreateSerializedFields(object o, int depth)
        {
            if (depth > 10) return;
            for (Type t = o.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsNotSerialized || f.GetValue(o) != null) continue;
                    Type ft = f.FieldType;
                    Type e = ft.IsSZArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                    if (ft == typeof(string)) f.SetValue(o, "");
                    else if (e != null && (e.IsValueType || e == typeof(string) || typeof(Object).IsAssignableFrom(e) || SerializedObject(e)))
                        f.SetValue(o, ft.IsArray ? Array.CreateInstance(e, 0) : Activator.CreateInstance(ft));
                    else if (SerializedObject(ft))
                    {
                        f.SetValue(o, Activator.CreateInstance(ft));
                        CreateSerializedFields(f.GetValue(o), depth + 1);
                    }
                }
        }

        // An event, gradient or curve, or a plain [Serializable] class of the game's own (not an engine object, collection or system type).
        static bool SerializedObject(Type t)
            => !t.IsAbstract && (typeof(Events.UnityEventBase).IsAssignableFrom(t) || t == typeof(Gradient) || t == typeof(AnimationCurve)
               || t.IsClass && !t.IsGenericType && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t)
                  && t.Assembly != typeof(object).Assembly && t.Assembly != typeof(Object).Assembly && t.GetConstructor(Type.EmptyTypes) != null);

        Transform ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = this;
            t.CopyFrom(old);
            m_Components[m_Components.IndexOf(old)] = t;
            m_Transform = t;
            old.m_Destroyed = true;
            return t;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_Components) if (c.GetType().Name == type && !c.m_Destroyed) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { var l = new List<T>(); GetComponents(l); return l.ToArray(); }
        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in m_Components) if (c is T t && !c.m_Destroyed) results.Add(t);
        }
        public Component[] GetComponents(Type type)
        {
            var l = new List<Component>();
            foreach (Component c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) l.Add(c);
            return l.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);
        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in m_Transform.m_Children)
            {
                if (!includeInactive && !child.m_GameObject.ActiveChain) continue;
                c = child.m_GameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); GetComponentsInChildren(includeInactive, l); return l.ToArray(); }
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in CollectInChildren(typeof(T), includeInactive)) results.Add((T)(object)c);
        }
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => CollectInChildren(type, includeInactive).ToArray();
        List<Component> CollectInChildren(Type type, bool includeInactive)
        {
            var l = new List<Component>();
            void Walk(GameObject go)
            {
                if (!includeInactive && !go.ActiveChain) return;
                foreach (Component c in go.m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) l.Add(c);
                foreach (Transform child in go.m_Transform.m_Children.ToArray()) Walk(child.m_GameObject);
            }
            Walk(this);
            return l;
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type) => GetComponentInParent(type, false);
        public Component GetComponentInParent(Type type, bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveChain) continue;
                Component c = t.m_GameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveChain) continue;
                foreach (Component c in t.m_GameObject.m_Components) if (c is T x && !c.m_Destroyed) l.Add(x);
            }
            return l.ToArray();
        }
        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var l = new List<Component>();
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                if (!includeInactive && !t.m_GameObject.ActiveChain) continue;
                l.AddRange(t.m_GameObject.GetComponents(type));
            }
            return l.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour mb && !c.m_Destroyed) received |= EngineLoop.SendMessage(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName) => SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, object value) => SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessageUpwards(string methodName, SendMessageOptions options) => SendMessageUpwards(methodName, null, options);
        /// <summary>
        /// The options argument is ignored here. Each object on the way up gets the message with
        /// DontRequireReceiver, so nothing is logged when no script receives it, unlike Unity,
        /// which logs an error under RequireReceiver.
        /// </summary>
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
                t.m_GameObject.SendMessage(methodName, value, SendMessageOptions.DontRequireReceiver);
        }
        public void BroadcastMessage(string methodName) => BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, object parameter) => BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => BroadcastMessage(methodName, null, options);
        /// <summary>
        /// As in SendMessageUpwards, the options argument is ignored and a missing receiver is
        /// never reported, unlike Unity under RequireReceiver.
        /// </summary>
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            SendMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
            foreach (Transform child in m_Transform.m_Children.ToArray())
                child.m_GameObject.BroadcastMessage(methodName, parameter, SendMessageOptions.DontRequireReceiver);
        }

        // ---- finding ----
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in EngineLoop.LiveGameObjects())
                {
                    if (go.m_Transform.m_Parent != null || go.name != rootName) continue;
                    Transform t = slash < 0 ? go.m_Transform : go.m_Transform.Find(path.Substring(slash + 1));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, unlike Unity, which throws for such a tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
                if (go.tag == tag && go.activeInHierarchy) l.Add(go);
            return l.ToArray();
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed) return;
            bool wasActive = activeInHierarchy;
            if (wasActive && !m_IsAsset) EngineLoop.ActivationChanged(this, false);
            foreach (Transform child in m_Transform.m_Children.ToArray()) child.m_GameObject.DestroyNow();
            for (int i = m_Components.Count - 1; i >= 0; i--)
            {
                Component c = m_Components[i];
                if (c is MonoBehaviour mb) EngineLoop.Teardown(mb);
                c.m_Destroyed = true;
            }
            m_Transform.DetachFromParent();
            m_Destroyed = true;
            EngineLoop.Unregister(this);
        }
    }
}
