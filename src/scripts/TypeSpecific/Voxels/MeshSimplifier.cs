/*
 * Shrinks a mesh in place to the triangles lying flat at its highest y level. A triangle is kept
 * only if all three of its vertices are within 0.01 of the maximum y. The kept vertices and their
 * UVs are copied into compact arrays, and the kept triangles are re-indexed to point into them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

public static class MeshSimplifier
{
    public static void CutMesh([NotNull] Mesh mesh)
    {
        if (mesh == null) throw new ArgumentNullException(nameof(mesh));
        var meshVertices = mesh.vertices;
        if (meshVertices == null) throw new ArgumentNullException("meshVertices");
        var max = meshVertices.Select(v => v.y)
            .Biggest();
        var newVerts = new List<Vector3>();
        var newUVs = new List<Vector2>();
        var newTris = new List<int>();
        var indexDictionary = new Dictionary<int,int>();
        var ValidVertices = new List<int>();
        var triangles = mesh.triangles;
        if (triangles == null) throw new ArgumentNullException("meshTriangles");
        var TriangleCandidates = new List<int>();
        for (var w = 0; w < triangles.Length; w += 3)
        {
            // Example: with a maximum y of 2.0, a triangle at heights 2.0, 1.995 and 2.0 is kept,
            // while one with a vertex at 1.98 is dropped.
            if (Math.Abs(meshVertices[triangles[w]].y - max) < 0.01f &&
                Math.Abs(meshVertices[triangles[w + 1]].y - max) < 0.01f &&
                Math.Abs(meshVertices[triangles[w + 2]].y - max) < 0.01f)
            {
                TriangleCandidates.Add(w);
                ValidVertices.SafeAdd(triangles[w]);
                ValidVertices.SafeAdd(triangles[w + 1]);
                ValidVertices.SafeAdd(triangles[w + 2]);
            }
        }
        foreach (var x in ValidVertices)
        {
            // New indices follow the order of ValidVertices: original vertices 7, 9 and 12 become
            // 0, 1 and 2. Each original index must appear only once, or Dictionary.Add throws.
            indexDictionary.Add(x, newVerts.Count);
            newVerts.Add(meshVertices[x]);
            var meshUv = mesh.uv;
            if (meshUv == null) throw new ArgumentNullException("meshUv");
            newUVs.Add(meshUv[x]);
        }
        foreach (var t in TriangleCandidates)
        {
            newTris.Add(indexDictionary[triangles[t]]);
            newTris.Add(indexDictionary[triangles[t + 1]]);
            newTris.Add(indexDictionary[triangles[t + 2]]);
        }
        // Clear comes first so that the shorter vertex array is not assigned while the old
        // triangles still point past its end.
        mesh.Clear();
        mesh.vertices = newVerts.ToArray();
        mesh.uv = newUVs.ToArray();
        mesh.triangles = newTris.ToArray();
        // Normals are rebuilt because Clear removed them along with the other mesh data.
        mesh.RecalculateNormals();
    }
}
