// Stand-in for Unity's UnityEngine.Material, Shader and MaterialPropertyBlock: properties kept by name, nothing rendered.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        /// <summary>
        /// A new shader comes back for any name; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }
        internal static string NameOf(int id)
        {
            lock (s_Ids) foreach (var kv in s_Ids) if (kv.Value == id) return kv.Key;
            return "#" + id;
        }
        /// <summary>
        /// Fixed at 2000 here, while Unity reads the shader's own queue.
        /// </summary>
        public int renderQueue => 2000;
    }

    public class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public bool isEmpty => m_Values.Count == 0;
        public void Clear() => m_Values.Clear();
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => m_Values[Shader.NameOf(nameID)] = value;
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => m_Values[Shader.NameOf(nameID)] = value;
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public float GetFloat(string name) => m_Values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public Color GetColor(string name) => m_Values.TryGetValue(name, out object v) && v is Color c ? c : default;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        // A material asset read from Resources (a .mat file), as saved with no shader of its own.
        Material() : this((Shader)null) { }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }
        internal override Object CloneAsset() => new Material(this);

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(string name, T def) => m_Values.TryGetValue(name, out object v) && v is T t ? t : def;
        /// <summary>
        /// _Color and _MainTex always count as present, and other names count once set, while Unity
        /// asks the shader which properties it declares.
        /// </summary>
        public bool HasProperty(string name) => m_Values.ContainsKey(name) || name == "_Color" || name == "_MainTex";
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));
        public void SetColor(string name, Color value) => m_Values[name] = value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);
        public Color GetColor(string name) => Get(name, name == "_Color" ? Color.white : default);
        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
        public void SetFloat(string name, float value) => m_Values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public float GetFloat(string name) => Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public void SetInt(string name, int value) => m_Values[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetVector(string name, Vector4 value) => m_Values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOf(nameID), value);
        public void SetTexture(string name, Texture value) => m_Values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
        public void SetTextureOffset(string name, Vector2 value) => m_Values[name + "_ST_offset"] = value;
        public Vector2 GetTextureOffset(string name) => Get(name + "_ST_offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Values[name + "_ST_scale"] = value;
        public Vector2 GetTextureScale(string name) => Get(name + "_ST_scale", Vector2.one);
        /// <summary>
        /// No pass is activated; true comes back for any index.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
