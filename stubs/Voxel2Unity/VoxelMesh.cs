// Stand-in for the Voxel2Unity importer's mesh side (VoxelMesh): builds a mesh of a model's visible voxel faces.
// Faces of one colour are merged into rectangles; the texture holds one texel per colour the model uses,
// and each face's UVs point at its colour's texel. MagicaVoxel's z-up axes become Unity's y-up axes.
using System.Collections.Generic;
using UnityEngine;

namespace Voxel2Unity
{
    public class VoxelMesh
    {
        /// <summary>
        /// Builds the model's mesh (meshes[0]) and palette texture. A vertex is placed at
        /// (voxel corner - pivot * model size) * scale, so a pivot of (0.5, 0, 0.5) centres the model on its base.
        /// </summary>
        public void CreateVoxelMesh(VoxData data, float scale, Vector3 pivot, ref Mesh[] meshes, ref Texture2D texture)
        {
            // Unity axis i takes the file's axis fileAxis[i]: x stays x, y (up) is the file's z, z is the file's y.
            int[] size = { data.sizeX, data.sizeZ, data.sizeY };
            float[] origin = { pivot.x * size[0], pivot.y * size[1], pivot.z * size[2] };

            var texel = new Dictionary<byte, int>();
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var colourOfQuad = new List<byte>();

            var cell = new int[3];
            for (int axis = 0; axis < 3; axis++)
            {
                int u = (axis + 1) % 3, v = (axis + 2) % 3;
                var mask = new byte[size[u], size[v]];
                for (int side = -1; side <= 1; side += 2)
                {
                    for (int layer = 0; layer < size[axis]; layer++)
                    {
                        // Which faces of this layer look out on the given side, by colour.
                        for (int a = 0; a < size[u]; a++)
                            for (int b = 0; b < size[v]; b++)
                            {
                                cell[axis] = layer;
                                cell[u] = a;
                                cell[v] = b;
                                byte colour = At(data, cell);
                                if (colour != 0)
                                {
                                    cell[axis] = layer + side;
                                    if (At(data, cell) != 0)
                                        colour = 0;
                                }
                                mask[a, b] = colour;
                            }

                        // Merge equal neighbours into rectangles.
                        for (int a = 0; a < size[u]; a++)
                            for (int b = 0; b < size[v]; b++)
                            {
                                byte colour = mask[a, b];
                                if (colour == 0)
                                    continue;
                                int height = 1;
                                while (b + height < size[v] && mask[a, b + height] == colour)
                                    height++;
                                int width = 1;
                                while (a + width < size[u] && RowMatches(mask, a + width, b, height, colour))
                                    width++;
                                for (int i = 0; i < width; i++)
                                    for (int j = 0; j < height; j++)
                                        mask[a + i, b + j] = 0;

                                float plane = side > 0 ? layer + 1 : layer;
                                AddQuad(vertices, triangles, axis, side, plane, a, b, width, height, origin, scale);
                                colourOfQuad.Add(colour);
                                if (!texel.ContainsKey(colour))
                                    texel.Add(colour, texel.Count);
                            }
                    }
                }
            }

            int texels = texel.Count == 0 ? 1 : texel.Count;
            var pixels = new Color[texels];
            foreach (var pair in texel)
            {
                Color32 c = data.palette[pair.Key];
                pixels[pair.Value] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
            }
            texture = new Texture2D(texels, 1) { filterMode = FilterMode.Point };
            texture.SetPixels(pixels);
            texture.Apply();

            var uv = new Vector2[vertices.Count];
            for (int q = 0; q < colourOfQuad.Count; q++)
            {
                var centre = new Vector2((texel[colourOfQuad[q]] + 0.5f) / texels, 0.5f);
                for (int k = 0; k < 4; k++)
                    uv[q * 4 + k] = centre;
            }

            var mesh = new Mesh();
            mesh.vertices = vertices.ToArray();
            mesh.uv = uv;
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            meshes = new[] { mesh };
        }

        /// <summary>The palette index at a cell in Unity axes, 0 outside the model.</summary>
        private static byte At(VoxData data, int[] cell)
        {
            int x = cell[0], y = cell[2], z = cell[1];
            if (x < 0 || y < 0 || z < 0 || x >= data.sizeX || y >= data.sizeY || z >= data.sizeZ)
                return 0;
            return data.voxels[x, y, z];
        }

        private static bool RowMatches(byte[,] mask, int a, int b, int height, byte colour)
        {
            for (int j = 0; j < height; j++)
                if (mask[a, b + j] != colour)
                    return false;
            return true;
        }

        /// <summary>Adds a rectangle on the plane axis = plane, spanning [a, a+width) on the next axis and [b, b+height) on the one after, facing side.</summary>
        private static void AddQuad(List<Vector3> vertices, List<int> triangles, int axis, int side, float plane,
            int a, int b, int width, int height, float[] origin, float scale)
        {
            int u = (axis + 1) % 3, v = (axis + 2) % 3;
            int first = vertices.Count;
            var p = new float[3];
            for (int k = 0; k < 4; k++)
            {
                p[axis] = plane;
                p[u] = k == 1 || k == 2 ? a + width : a;
                p[v] = k >= 2 ? b + height : b;
                vertices.Add(new Vector3((p[0] - origin[0]) * scale, (p[1] - origin[1]) * scale, (p[2] - origin[2]) * scale));
            }

            // Corners go u, then u+v, then v, so cross(u, v) points along +axis; Unity's front faces wind so that
            // cross(second - first, third - first) points outwards.
            if (side > 0)
                triangles.AddRange(new[] { first, first + 1, first + 2, first, first + 2, first + 3 });
            else
                triangles.AddRange(new[] { first, first + 2, first + 1, first, first + 3, first + 2 });
        }
    }
}
