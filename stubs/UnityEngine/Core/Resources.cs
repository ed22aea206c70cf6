// Stand-in for Unity's UnityEngine.Resources and ResourceRequest: reads from a "Resources" folder under Application.DataRoot
// and from the folders listed in UNITY_STANDIN_RESOURCES; text files become TextAssets, images, sounds and prefabs placeholders
// (a prefab file may list the components it carries, an .asset file a ScriptableObject's fields; a .mixer file is an audio mixer), other paths null.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class ResourceRequest : AsyncOperation
    {
        internal Object m_Asset;
        public Object asset => m_Asset;
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly string[] s_TextExt = { ".txt", ".bytes", ".xml", ".json", ".csv", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd", ".gif", ".bmp", ".tif", ".exr" };
        static readonly string[] s_AudioExt = { ".wav", ".mp3", ".ogg", ".aif", ".aiff" };

        static IEnumerable<string> Roots()
        {
            yield return Path.Combine(Application.DataRoot, "Resources");
            string extra = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
            if (string.IsNullOrEmpty(extra)) yield break;
            foreach (string p in extra.Split(Path.PathSeparator))
                if (p.Length > 0) yield return p;
        }

        static IEnumerable<string> FilesFor(string path)
        {
            path = path.Replace('\\', '/').Trim('/');
            string dirPart = Path.GetDirectoryName(path) ?? "", namePart = Path.GetFileName(path);
            foreach (string root in Roots())
            {
                string dir = Path.Combine(root, dirPart);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir))
                    if (Path.GetFileNameWithoutExtension(f) == namePart && !f.EndsWith(".meta")) yield return f;
            }
        }

        static bool Has(string[] list, string ext) => Array.IndexOf(list, ext) >= 0;

        // Makes the asset of a file, as the requested type; null where the file can't be that type.
        static Object Make(string file, Type type)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            Object o = null;
            if (Has(s_TextExt, ext))
            {
                if (type.IsAssignableFrom(typeof(TextAsset))) o = new TextAsset(File.ReadAllBytes(file));
            }
            else if (Has(s_ImageExt, ext))
            {
                Texture2D tex = Texture2D.Placeholder(file);
                // Any image gives a Sprite of the whole placeholder texture with its pivot at the
                // centre, whatever the file's import settings; in Unity a Sprite loads only from a
                // texture imported as one.
                if (type == typeof(Sprite)) o = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                else if (type.IsAssignableFrom(typeof(Texture2D))) o = tex;
            }
            else if (Has(s_AudioExt, ext))
            {
                if (type.IsAssignableFrom(typeof(AudioClip))) o = AudioClip.Placeholder(file);
            }
            else if (ext == ".mixer")
            {
                // An audio mixer: the file lists its snapshot names, one a line (the first is current).
                if (type.IsAssignableFrom(typeof(Audio.AudioMixer)))
                    o = new Audio.AudioMixer(Array.FindAll(File.ReadAllLines(file), l => l.Trim().Length > 0));
            }
            else if (ext == ".prefab")
            {
                GameObject prefab = Prefab(file, name);
                if (type.IsAssignableFrom(typeof(GameObject))) o = prefab;
                else if (typeof(Component).IsAssignableFrom(type)) o = prefab.GetComponent(type);
            }
            else if (type != typeof(Object) && typeof(Object).IsAssignableFrom(type) && !type.IsAbstract && !typeof(Component).IsAssignableFrom(type))
            {
                // Any other file, asked for as such a type, gives a fresh default instance of that
                // type whatever the file holds, and only a ScriptableObject's .asset lines are
                // read into it; in Unity the loaded asset carries its serialized data.
                o = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
                // A ScriptableObject's .asset file may list serialized fields, "field=value" a line, valued as in a prefab.
                if (o is ScriptableObject && ext == ".asset")
                    foreach (string raw in File.ReadAllLines(file))
                    {
                        string line = raw.Trim();
                        int eq = line.IndexOf('=');
                        if (line.StartsWith("#") || eq <= 0) continue;
                        if (!SetField(null, o, line.Substring(0, eq), line.Substring(eq + 1))) Debug.LogWarning("Asset " + file + ": can't set " + line);
                    }
            }
            if (o != null) o.name = name;
            return o;
        }

        // A prefab file in its plainest form: each line "[child/path/]ComponentType [field=value ...]" adds that
        // component (full or simple type name) to the root or to the named child, made as needed, and sets serialized
        // fields (or public properties): a number, true/false, an enum name or text, or for an object field the "[child/path/]Type" of a
        // component in the prefab (a path alone names a child object; an array field takes such names comma-separated), or "@path" for an asset in Resources; an event field takes persistent calls (see AddCalls). '#' starts a comment. An empty file (or a Unity
        // YAML one, which can't be read here) gives a blank object.
        static GameObject Prefab(string file, string name)
        {
            var root = new GameObject(name, true);
            var assignments = new List<(Object target, string field, string value)>();
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.StartsWith("%YAML")) break;
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int slash = words[0].LastIndexOf('/');
                Transform t = Child(root.transform, slash < 0 ? "" : words[0].Substring(0, slash), true);
                string typeName = words[0].Substring(slash + 1);
                if (typeName.Length == 0) continue;
                // "[child/path/]GameObject active=false" sets that object's own properties: a child inactive in the prefab.
                Object target = t.gameObject;
                if (typeName != "GameObject")
                {
                    Type type = ComponentType(typeName);
                    if (type == null) { Debug.LogWarning("Prefab " + file + ": no component type " + typeName); continue; }
                    target = t.GetComponent(type) ?? t.gameObject.AddComponent(type);
                }
                for (int i = 1; i < words.Length; i++)
                {
                    int eq = words[i].IndexOf('=');
                    if (eq > 0) assignments.Add((target, words[i].Substring(0, eq), words[i].Substring(eq + 1)));
                }
            }
            foreach (var (target, field, value) in assignments)
                if (!SetField(root.transform, target, field, value)) Debug.LogWarning("Prefab " + file + ": can't set " + target.GetType().Name + "." + field + " to " + value);
            return root;
        }

        static Transform Child(Transform t, string path, bool make)
        {
            foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                Transform child = t.Find(part);
                if (child == null)
                {
                    if (!make) return null;
                    child = new GameObject(part, true).transform;
                    child.SetParent(t, false);
                }
                t = child;
            }
            return t;
        }

        static bool SetField(Transform root, object target, string field, string value)
        {
            System.Reflection.FieldInfo f = null;
            int dot = field.IndexOf('.');
            for (Type t = target.GetType(); t != null && f == null; t = t.BaseType)
                f = t.GetField(dot > 0 ? field.Substring(0, dot) : field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            // A property the engine serializes through a field of its own (AudioSource.outputAudioMixerGroup ...).
            System.Reflection.PropertyInfo prop = f != null ? null : target.GetType().GetProperty(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            if (f == null && (prop == null || !prop.CanWrite)) return false;
            // "field.inner=value" sets a field of a nested [Serializable] object.
            if (dot > 0)
                return f != null && f.GetValue(target) is object inner && !(inner is Object) && SetField(root, inner, field.Substring(dot + 1), value);
            Type ft = f != null ? f.FieldType : prop.PropertyType;
            if (typeof(Events.UnityEventBase).IsAssignableFrom(ft))
                return AddCalls(root, (Events.UnityEventBase)(f != null ? f.GetValue(target) : prop.GetValue(target)), value);
            if (!Value(root, ft, value, out object v)) return false;
            if (f != null) f.SetValue(target, v);
            else prop.SetValue(target, v);
            return true;
        }

        // A value of type ft in the prefab's value forms.
        static bool Value(Transform root, Type ft, string value, out object v)
        {
            v = null;
            Type pt = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (value.StartsWith("@") && typeof(Object).IsAssignableFrom(ft))
            {
                // An asset from Resources; a mixer group field takes that mixer's first group.
                v = ft == typeof(Audio.AudioMixerGroup) ? Load<Audio.AudioMixer>(value.Substring(1))?.FindMatchingGroups("")[0] : Load(value.Substring(1), ft);
                if (v == null) return false;
            }
            else if (value.StartsWith("{") && value.EndsWith("}") && pt != null && pt.IsDefined(typeof(SerializableAttribute), false))
            {
                // A list or array of plain [Serializable] objects: "{field=value;field=value},{...}", each value in these forms.
                string[] parts = value.Substring(1, value.Length - 2).Split("},{");
                Array list = Array.CreateInstance(pt, parts.Length);
                for (int i = 0; i < parts.Length; i++)
                {
                    object o = Activator.CreateInstance(pt, true);
                    foreach (string pair in parts[i].Split(';', StringSplitOptions.RemoveEmptyEntries))
                        if (pair.IndexOf('=') <= 0 || !SetField(root, o, pair.Substring(0, pair.IndexOf('=')), pair.Substring(pair.IndexOf('=') + 1))) return false;
                    list.SetValue(o, i);
                }
                v = ft.IsArray ? list : Activator.CreateInstance(ft, list);
            }
            else if (pt != null && (ft.IsArray || typeof(Object).IsAssignableFrom(pt)))
            {
                // An array, or a list of objects, takes a comma-separated list of values in these forms:
                // "@path" assets, the prefab's own objects or plain values.
                string[] parts = value.Split(',');
                Array list = Array.CreateInstance(pt, parts.Length);
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!Value(root, pt, parts[i], out object e)) return false;
                    list.SetValue(e, i);
                }
                v = ft.IsArray ? list : Activator.CreateInstance(ft, list);
            }
            else if (root == null && typeof(Object).IsAssignableFrom(ft)) return false;
            else if (typeof(Object).IsAssignableFrom(ft))
            {
                v = PrefabObject(root, ft, value);
                if (v == null) return false;
            }
            else if (ft.IsEnum) { if (!Enum.TryParse(ft, value, out v)) return false; }
            else if (ft == typeof(string)) v = value;
            else
            {
                try { v = Convert.ChangeType(value, ft, System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException) { return false; }
            }
            return true;
        }

        // An event field takes persistent calls, comma-separated: "[child/path/]Type:Method" calls that component's public
        // method with the event's own values (or with none), "[child/path/]Type:Method(argument)" with that one argument;
        // Type GameObject names the object itself.
        static bool AddCalls(Transform root, Events.UnityEventBase ev, string value)
        {
            if (root == null || ev == null) return false;
            Type[] eventTypes = Array.ConvertAll(ev.GetType().GetMethod("Invoke").GetParameters(), p => p.ParameterType);
            foreach (string call in value.Split(','))
            {
                int colon = call.IndexOf(':'), paren = call.IndexOf('(');
                bool go = colon > 0 && ("/" + call.Substring(0, colon)).EndsWith("/GameObject");
                Object target = colon > 0 ? PrefabObject(root, go ? typeof(GameObject) : typeof(Component), go ? call.Substring(0, colon - "GameObject".Length) : call.Substring(0, colon)) : null;
                if (target == null || (paren >= 0 && !call.EndsWith(")"))) return false;
                string name = call.Substring(colon + 1, (paren < 0 ? call.Length : paren) - colon - 1);
                string argument = paren < 0 ? null : call.Substring(paren + 1, call.Length - paren - 2);
                System.Reflection.MethodInfo method = null;
                object[] arguments = null;
                foreach (System.Reflection.MethodInfo m in target.GetType().GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                {
                    if (m.Name != name || method != null) continue;
                    Type[] ps = Array.ConvertAll(m.GetParameters(), p => p.ParameterType);
                    bool dynamic = argument == null && ps.Length == eventTypes.Length && ps.Length > 0;
                    for (int i = 0; dynamic && i < ps.Length; i++) dynamic = ps[i].IsAssignableFrom(eventTypes[i]);
                    if (ps.Length == 0 && string.IsNullOrEmpty(argument)) { method = m; arguments = new object[0]; }
                    else if (dynamic) method = m;
                    else if (argument != null && ps.Length == 1 && Value(root, ps[0], argument, out object a)) { method = m; arguments = new[] { a }; }
                }
                if (method == null) return false;
                ev.AddPersistentCall(target, method, arguments);
            }
            return true;
        }

        // "[child/path/]Type" names a component in the prefab; a path alone names a child object (or its component of type ft).
        static Object PrefabObject(Transform root, Type ft, string value)
        {
            int slash = value.LastIndexOf('/');
            Transform at = Child(root, slash < 0 ? "" : value.Substring(0, slash), false);
            Type ct = at == null ? null : ComponentType(value.Substring(slash + 1));
            if (at == null || ct == null) at = Child(root, value, false);
            if (at == null) return null;
            Object v;
            if (ct != null) v = at.GetComponent(ct);
            else if (ft == typeof(GameObject)) v = at.gameObject;
            else v = at.GetComponent(ft);
            return v != null && ft.IsInstanceOfType(v) ? v : null;
        }

        static Type ComponentType(string typeName)
        {
            Type byName = null;
            foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (System.Reflection.ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (Type t in types)
                {
                    if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract) continue;
                    if (t.FullName == typeName) return t;
                    if (t.Name == typeName && byName == null) byName = t;
                }
            }
            return byName;
        }

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            string key = string.Join(Path.PathSeparator.ToString(), Roots()) + "|" + path.Replace('\\', '/').Trim('/') + "|" + systemTypeInstance.FullName;
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(key, out Object cached) && cached) return cached;
                foreach (string file in FilesFor(path))
                {
                    Object o = Make(file, systemTypeInstance);
                    if (o != null) { s_Cache[key] = o; return o; }
                }
            }
            return null;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static T[] LoadAll<T>(string path) where T : Object
        {
            var l = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) l.Add((T)o);
            return l.ToArray();
        }
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var l = new List<Object>();
            string rel = (path ?? "").Replace('\\', '/').Trim('/');
            foreach (string root in Roots())
            {
                string dir = Path.Combine(root, rel);
                if (!Directory.Exists(dir)) continue;
                foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta")) continue;
                    string inner = Path.GetRelativePath(root, f).Replace('\\', '/');
                    inner = inner.Substring(0, inner.Length - Path.GetExtension(inner).Length);
                    Object o = Load(inner, systemTypeInstance);
                    if (o != null && !l.Contains(o)) l.Add(o);
                }
            }
            return l.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            EngineLoop.OnNextFrame(() => { req.m_Asset = Load(path, type); req.Complete(); });
            return req;
        }

        internal static void ClearCache() { lock (s_Cache) s_Cache.Clear(); }

        public static void UnloadAsset(Object assetToUnload)
        {
            if (assetToUnload is GameObject || assetToUnload is Component)
                throw new ArgumentException("UnloadAsset may only be used on individual assets and can not be used on GameObject's / Components / AssetBundles or GameManagers");
            // The asset is only dropped from the cache, so the next Load makes a new object; Unity
            // instead frees the asset's loaded data.
            lock (s_Cache)
                foreach (var kv in new List<KeyValuePair<string, Object>>(s_Cache))
                    if (ReferenceEquals(kv.Value, assetToUnload)) s_Cache.Remove(kv.Key);
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            // Nothing is unloaded, and the operation is already complete when it is returned; in
            // Unity it finishes later.
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);
    }
}
