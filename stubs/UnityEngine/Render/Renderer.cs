// Stand-in for UnityEngine.Shader, Material, Renderer and MeshRenderer: shaders are named placeholders, materials keep
// their properties (colours, textures, numbers; keywords and texture offsets change nothing since nothing is drawn),
// renderers keep their materials and settings and report their mesh's world bounds.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        internal Shader() { name = "Standard"; }

        /// <summary>
        /// This is fixed at 2000 for every shader. In Unity it comes from the shader's Queue tag,
        /// so transparent or overlay shaders sort no differently here.
        /// </summary>
        public int renderQueue => 2000;

        // Every name gives a placeholder shader of that name (the same one each time).
        public static Shader Find(string name)
        {
            if (name == null) return null;
            // Unlike Unity, where Find returns null for a shader it cannot find, any non-null name
            // here yields a shader, so a misspelt name goes unnoticed.
            if (!s_Shaders.TryGetValue(name, out Shader s) || s == null)
            {
                s = new Shader { name = name };
                s_Shaders[name] = s;
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!s_PropertyIds.TryGetValue(name, out int id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds.Add(name, id);
            }
            return id;
        }
    }

    public class Material : Object
    {
        private static readonly int MainTex = Shader.PropertyToID("_MainTex");
        private static readonly int ColorId = Shader.PropertyToID("_Color");

        private Dictionary<int, object> m_Properties = new Dictionary<int, object>();
        private int m_RenderQueue = -1;
        // The Renderer whose own material this is (see Renderer.material).
        internal Renderer m_Owner;

        internal Material() : this(Shader.Find("Standard")) { }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = "";
        }

        public Material(Material source)
        {
            CopyPropertiesFromMaterial(source);
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
        }

        public Shader shader { get; set; }

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : shader != null ? shader.renderQueue : 2000;
            set => m_RenderQueue = value;
        }

        public bool enableInstancing { get; set; }

        public Color color
        {
            get => GetColor(ColorId);
            set => SetColor(ColorId, value);
        }

        public Texture mainTexture
        {
            get => GetTexture(MainTex);
            set => SetTexture(MainTex, value);
        }

        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => m_Properties[nameID] = value;

        public void SetInt(string name, int value) => SetInt(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => m_Properties[nameID] = (float)value;
        public void SetColor(int nameID, Color value) => m_Properties[nameID] = value;
        public Color GetColor(int nameID) =>
            m_Properties.TryGetValue(nameID, out object v) && v is Color c ? c : v is Vector4 w ? (Color)w : nameID == ColorId ? Color.white : Color.clear;
        public void SetTexture(int nameID, Texture value) => m_Properties[nameID] = value;
        public Texture GetTexture(int nameID) => m_Properties.TryGetValue(nameID, out object v) ? v as Texture : null;
        public void SetTextureOffset(int nameID, Vector2 value) { }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Properties = new Dictionary<int, object>(mat.m_Properties);
            m_RenderQueue = mat.m_RenderQueue;
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                m_Materials = m_Materials.Length == 0 ? new Material[1] : (Material[])m_Materials.Clone();
                m_Materials[0] = value;
            }
        }

        // The renderer's own copies of its materials, made at the first read (a default material if it has none).
        public Material material
        {
            get
            {
                OwnMaterials();
                return m_Materials[0];
            }
            set => sharedMaterial = value;
        }

        private void OwnMaterials()
        {
            if (m_Materials.Length == 0 || m_Materials[0] is null) sharedMaterial = new Material { name = "Default-Material" };
            for (int i = 0; i < m_Materials.Length; i++)
            {
                Material m = m_Materials[i];
                if (m is null || m.m_Owner == this) continue;
                m_Materials[i] = new Material(m) { name = m.name + " (Instance)", m_Owner = this };
            }
        }

        // World-space box around the local bounds, moved by the transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Transform t = transform;
                if (t == null) return local;
                Matrix4x4 m = t.localToWorldMatrix;
                Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
                var ext = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(c, ext * 2f);
            }
        }

        /// <summary>
        /// Only MeshRenderer overrides this. Any other renderer, such as ParticleSystemRenderer,
        /// gets an empty box, so its bounds are a zero-size box at the object's world position.
        /// </summary>
        internal virtual Bounds LocalBounds => default;
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                Mesh m = f != null ? f.sharedMesh : null;
                return m != null ? m.bounds : default;
            }
        }
    }
}
