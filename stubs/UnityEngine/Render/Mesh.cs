// Stand-in for UnityEngine.Mesh, CombineInstance and MeshFilter: mesh data kept in memory (vertices, triangles per
// sub-mesh, uv, bounds), with bounds and combining computed for real. Nothing is drawn, so no normals, tangents or
// colours are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        private Bounds m_Bounds;
        // The MeshFilter whose own mesh this is (see MeshFilter.mesh).
        internal MeshFilter m_Owner;

        public Mesh() { name = ""; }

        public int vertexCount => m_Vertices.Length;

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

        public Vector2[] uv
        {
            get => (Vector2[])m_UV.Clone();
            // The array is stored whatever its length; Unity logs an error and rejects uv arrays
            // whose size differs from the vertex count.
            set => m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone();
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

        /// <summary>
        /// keepVertexLayout is ignored in this stub; in Unity it decides whether the vertex
        /// attribute layout survives the clear. Here every array and the bounds are reset either
        /// way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_UV = new Vector2[0];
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

        // Nothing is lit or drawn, so no normals or tangents are kept.
        public void RecalculateNormals()
        {
        }

        public void RecalculateTangents()
        {
        }

        // Appends each instance's mesh (its chosen sub-mesh), moved by its matrix when useMatrices is set.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true, bool hasLightmapData = false)
        {
            // hasLightmapData is ignored here, and CombineInstance has no lightmap scale and
            // offset, so lightmap UVs are not remapped as Unity does when that flag is set.
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var subs = new List<List<int>>();
            bool anyUV = false;
            foreach (CombineInstance ci in combine)
            {
                if (ci.mesh == null) continue;
                anyUV |= ci.mesh.m_UV.Length > 0;
            }
            foreach (CombineInstance ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                Matrix4x4 matrix = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (Vector3 v in m.m_Vertices) verts.Add(matrix.MultiplyPoint3x4(v));
                if (anyUV)
                    for (int i = 0; i < m.m_Vertices.Length; i++) uvs.Add(i < m.m_UV.Length ? m.m_UV[i] : Vector2.zero);
                int subIndex = Mathf.Clamp(ci.subMeshIndex, 0, m.m_SubMeshes.Count - 1);
                if (!mergeSubMeshes || subs.Count == 0) subs.Add(new List<int>());
                List<int> target = subs[subs.Count - 1];
                foreach (int i in m.m_SubMeshes[subIndex]) target.Add(i + offset);
            }
            Clear();
            m_Vertices = verts.ToArray();
            m_UV = uvs.ToArray();
            m_SubMeshes = new List<int[]>();
            foreach (List<int> s in subs) m_SubMeshes.Add(s.ToArray());
            if (m_SubMeshes.Count == 0) m_SubMeshes.Add(new int[0]);
            RecalculateBounds();
        }

        internal Mesh Copy() => new Mesh
        {
            name = name,
            m_Vertices = m_Vertices,
            m_UV = m_UV,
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
