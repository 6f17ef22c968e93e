/*
 * Stores a Unity mesh as three raw binary files beside a base path, with the suffixes _vertices,
 * _triangles and _uvs, and rebuilds a mesh from them. Save copies each array's memory bytes
 * straight into its file. Load copies the bytes back into arrays of matching size, so both sides
 * must use the same struct layout. Normals, bounds and tangents are not stored; Load recomputes
 * them.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JetBrains.Annotations;
using UnityEngine;

internal static class MeshImporterExporter {
    public static unsafe Mesh Load([NotNull]string filename) {
        if(filename == null) throw new ArgumentNullException(nameof(filename));
        var buffer = File.ReadAllBytes(filename + "_vertices");
        // The element count is the byte length divided by the struct size; a Vector3 is three
        // floats, so a 36-byte file gives 3 vertices.
        var vertices = new Vector3[buffer.Length / sizeof(Vector3)];
        unsafe {
            // Pinning the first element keeps the array from moving while Marshal.Copy writes into
            // its memory.
            fixed(Vector3* v = &(vertices[0])) {
                Marshal.Copy(buffer, 0, new IntPtr(v), buffer.Length);
            }
        }

        buffer = File.ReadAllBytes(filename + "_triangles");
        var triangles = new int[buffer.Length / sizeof(int)];
        unsafe {
            fixed(int* v = &(triangles[0])) {
                Marshal.Copy(buffer, 0, new IntPtr(v), buffer.Length);
            }
        }

        buffer = File.ReadAllBytes(filename + "_uvs");
        var uvs = new Vector2[buffer.Length / sizeof(Vector2)];
        unsafe {
            fixed(Vector2* v = &(uvs[0])) {
                Marshal.Copy(buffer, 0, new IntPtr(v), buffer.Length);
            }
        }

        var mesh = new Mesh {vertices = vertices, triangles = triangles, uv = uvs};
        // Normals are computed before tangents because Unity builds tangents from the mesh's
        // normals and UVs.
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        mesh.RecalculateTangents();
        return mesh;
    }

    public static unsafe void Save([NotNull]string _name, [NotNull]Mesh mesh) {
        
        var dirname = Path.GetDirectoryName(_name);
        if(dirname == null) throw new NullReferenceException(nameof(dirname));
        // Creates the target folder, including any missing parent folders, so the three writes
        // below do not fail on a new path.
        Directory.CreateDirectory(dirname);
        var vertices = mesh.vertices.NN("mesh.vertices");
        var numVectBytes = vertices.Length * sizeof(Vector3);
        var buffer = new byte[numVectBytes];
        // The copy is skipped for an empty array, which has no first element to pin, but an empty
        // file is still written.
        if(numVectBytes > 0) unsafe {
            fixed(Vector3* v = &(vertices[0])) {
                Marshal.Copy(new IntPtr(v), buffer, 0, numVectBytes);
            }
        }

        File.WriteAllBytes(_name + "_vertices", buffer);

        var tris = mesh.triangles;
        if(tris == null) throw new NullReferenceException(nameof(tris));
        // Four bytes per index, matching the sizeof(int) that Load divides by.
        var numTriBytes = tris.Length * 4;
        buffer = new byte[numTriBytes];
        if(numTriBytes > 0) unsafe {
            fixed(int* v = &(tris[0])) {
                Marshal.Copy(new IntPtr(v), buffer, 0, numTriBytes);
            }
        }

        File.WriteAllBytes(_name + "_triangles", buffer);

        var uvs = mesh.uv;
        if(uvs == null) throw new NullReferenceException(nameof(uvs));
        var ubytes = uvs.Length * sizeof(Vector2);
        buffer = new byte[ubytes];
        if(ubytes > 0) unsafe {
            fixed(Vector2* v = &(uvs[0])) {
                Marshal.Copy(new IntPtr(v), buffer, 0, ubytes);
            }
        }

        File.WriteAllBytes(_name + "_uvs", buffer);
    }
}
