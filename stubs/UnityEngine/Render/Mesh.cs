// Stand-in for UnityEngine.Mesh, CombineInstance and MeshFilter: mesh data kept in memory (vertices, triangles per
// sub-mesh, uv, colours, normals, bounds), with normals, bounds and combining computed for real. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Vector2[] m_UV = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        // The MeshFilter whose own mesh this is (see MeshFilter.mesh).
        internal MeshFilter m_Owner;

        public Mesh() { name = ""; }

        public int vertexCount => m_Vertices.Length;

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
                if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
            }
        }

        public Bounds bounds
        {
            get => m_Bounds;
            set => m_Bounds = value;
        }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get => (Vector3[])m_Normals.Clone();
            set => m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone();
        }

        public Vector4[] tangents
        {
            get => (Vector4[])m_Tangents.Clone();
            set => m_Tangents = value == null ? new Vector4[0] : (Vector4[])value.Clone();
        }

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone();
        }

        public Color[] colors
        {
            get => (Color[])m_Colors.Clone();
            set => m_Colors = value == null ? new Color[0] : (Color[])value.Clone();
        }

        public Color32[] colors32
        {
            get => Array.ConvertAll(m_Colors, c => (Color32)c);
            set => m_Colors = value == null ? new Color[0] : Array.ConvertAll(value, c => (Color)c);
        }

        // All sub-meshes' triangles, one after the other; setting them makes a single sub-mesh.
        public int[] triangles
        {
            get
            {
                if (m_SubMeshes.Count == 1) return (int[])m_SubMeshes[0].Clone();
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                int[] tris = value == null ? new int[0] : (int[])value.Clone();
                if (CheckIndices(tris)) m_SubMeshes = new List<int[]> { tris };
            }
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh)
        {
            int[] tris = triangles == null ? new int[0] : (int[])triangles.Clone();
            if (!CheckIndices(tris)) return;
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_SubMeshes[submesh] = tris;
        }

        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs?.ToArray();
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();

        private bool CheckIndices(int[] tris)
        {
            if (tris.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in tris)
            {
                if (i >= 0 && i < m_Vertices.Length) continue;
                Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                return false;
            }
            return true;
        }

        public void Clear() => Clear(true);

        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_Colors = new Color[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = default;
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = default;
            m_Bounds.SetMinMax(min, max);
        }

        // Each vertex's normal is the normalized sum of its triangles' face normals (weighted by area).
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face;
                    n[b] += face;
                    n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        // Tangents along the uv's u direction, from each triangle's positions and uv.
        public void RecalculateTangents()
        {
            var t = new Vector3[m_Vertices.Length];
            if (m_UV.Length == m_Vertices.Length)
            {
                foreach (int[] tris in m_SubMeshes)
                {
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                        Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                        Vector2 d1 = m_UV[b] - m_UV[a], d2 = m_UV[c] - m_UV[a];
                        float den = d1.x * d2.y - d2.x * d1.y;
                        if (Math.Abs(den) < 1e-12f) continue;
                        Vector3 dir = (e1 * d2.y - e2 * d1.y) / den;
                        t[a] += dir;
                        t[b] += dir;
                        t[c] += dir;
                    }
                }
            }
            m_Tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < t.Length; i++)
            {
                Vector3 d = t[i].normalized;
                m_Tangents[i] = new Vector4(d.x, d.y, d.z, 1f);
            }
        }

        // Appends each instance's mesh (its chosen sub-mesh), moved by its matrix when useMatrices is set.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var uvs = new List<Vector2>();
            var cols = new List<Color>();
            var subs = new List<List<int>>();
            bool anyNormals = false, anyUV = false, anyColors = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                anyNormals |= ci.mesh.m_Normals.Length > 0;
                anyUV |= ci.mesh.m_UV.Length > 0;
                anyColors |= ci.mesh.m_Colors.Length > 0;
            }
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (Vector3 v in m.m_Vertices) verts.Add(matrix.MultiplyPoint3x4(v));
                if (anyNormals)
                    for (int i = 0; i < m.m_Vertices.Length; i++)
                        norms.Add(i < m.m_Normals.Length ? matrix.MultiplyVector(m.m_Normals[i]).normalized : Vector3.zero);
                if (anyUV)
                    for (int i = 0; i < m.m_Vertices.Length; i++) uvs.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
                if (anyColors)
                    for (int i = 0; i < m.m_Vertices.Length; i++) cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                int subIndex = Mathf.Clamp(ci.subMeshIndex, 0, m.m_SubMeshes.Count - 1);
                if (!mergeSubMeshes || subs.Count == 0) subs.Add(new List<int>());
                List<int> target = subs[subs.Count - 1];
                foreach (int i in m.m_SubMeshes[subIndex]) target.Add(i + offset);
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_UV = uvs.ToArray();
            m_Colors = cols.ToArray();
            m_SubMeshes = new List<int[]>();
            foreach (List<int> s in subs) m_SubMeshes.Add(s.ToArray());
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new int[0]);
            RecalculateBounds();
        }

        internal Mesh Copy() => new Mesh
        {
            name = name,
            m_Vertices = m_Vertices,
            m_Normals = m_Normals,
            m_Tangents = m_Tangents,
            m_UV = m_UV,
            m_Colors = m_Colors,
            m_SubMeshes = new List<int[]>(m_SubMeshes),
            m_Bounds = m_Bounds,
        };
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        private Mesh m_Mesh;

        public Mesh sharedMesh
        {
            get => m_Mesh;
            set => m_Mesh = value;
        }

        // The filter's own mesh: a copy of the shared one, made at the first read, unless it was set through here.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh is null) m_Mesh = new Mesh { m_Owner = this };
                else if (m_Mesh.m_Owner != this)
                {
                    m_Mesh = m_Mesh.Copy();
                    m_Mesh.name += " Instance";
                    m_Mesh.m_Owner = this;
                }
                return m_Mesh;
            }
            set
            {
                m_Mesh = value;
                if (!(value is null)) value.m_Owner = this;
            }
        }
    }
}
