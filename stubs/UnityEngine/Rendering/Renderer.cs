// Stand-in for Unity's UnityEngine.Renderer family (Renderer, MeshRenderer, SpriteRenderer, SkinnedMeshRenderer, LineRenderer,
// TrailRenderer) and UnityEngine.Rendering's ShadowCastingMode / probe usage enums: values kept, nothing drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
}

namespace UnityEngine
{

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Instanced;
        MaterialPropertyBlock m_Block;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// This is true whenever the renderer is enabled and its object is active, where Unity's
        /// isVisible is true only while some camera sees the renderer.
        /// </summary>
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public virtual Bounds bounds => new Bounds(transform.position, lossySize);
        protected virtual Vector3 lossySize => transform.lossyScale;

        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { m_Materials = new[] { value }; m_Instanced = false; } }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = false; } }
        public Material material
        {
            get { Instance(); return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { m_Materials = new[] { value }; m_Instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])(value ?? new Material[0]).Clone(); m_Instanced = true; }
        }
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            if (m_Materials.Length == 0) m_Materials = new[] { new Material((Shader)null) { name = "Default-Material" } };
            for (int i = 0; i < m_Materials.Length; i++)
                if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { m_Block = properties; }
    }

    public class MeshRenderer : Renderer
    {
        protected override Vector3 lossySize
        {
            // The mesh's bounds size is scaled and centred on the transform's position, ignoring
            // the mesh's own centre and the rotation, which Unity's world bounds take into
            // account.
            get { var f = GetComponent<MeshFilter>(); return f != null && f.sharedMesh != null ? Vector3.Scale(f.sharedMesh.bounds.size, transform.lossyScale) : transform.lossyScale; }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }
        public Vector2 size { get => m_Size ?? (sprite != null ? (Vector2)sprite.bounds.size : Vector2.zero); set => m_Size = value; }
        Vector2? m_Size;
        public override Bounds bounds
        {
            get
            {
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Bounds b = sprite.bounds;
                return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        readonly Dictionary<int, float> m_Weights = new Dictionary<int, float>();
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public float GetBlendShapeWeight(int index) => m_Weights.TryGetValue(index, out float w) ? w : 0f;
        public void SetBlendShapeWeight(int index, float value) => m_Weights[index] = value;
    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];
        public int positionCount { get => m_Positions.Length; set => System.Array.Resize(ref m_Positions, System.Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i]; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool loop { get; set; }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public Gradient colorGradient { get; set; } = new Gradient();
        public bool emitting { get; set; } = true;
        /// <summary>
        /// No trail points are ever recorded, so positionCount stays 0 and Clear has nothing to do,
        /// where Unity records points as the object moves.
        /// </summary>
        public int positionCount => 0;
        public void Clear() { }
    }
}
