// Stand-in for the Voxel2Unity importer's file side (VoxFile, VoxData): reads MagicaVoxel .vox files.
// The format is RIFF-like: "VOX " and a version, then a MAIN chunk whose children are an optional PACK,
// a SIZE and XYZI chunk per model, and an optional RGBA palette; other chunks are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Voxel2Unity
{
    /// <summary>One model of a .vox file: its size and the palette index of every voxel (0 = empty), in the file's axes (z up).</summary>
    public class VoxData
    {
        /// <summary>How many models (animation frames) the file holds.</summary>
        public int modelcount;
        public int sizeX, sizeY, sizeZ;
        public byte[,,] voxels;
        /// <summary>256 colours; palette[i] is the colour of palette index i (index 0 is empty).</summary>
        public Color32[] palette;
    }

    public static class VoxFile
    {
        /// <summary>Reads the given model (1 for the first) of a .vox file.</summary>
        public static VoxData LoadVoxel(string path, int frame)
        {
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (ReadId(reader) != "VOX ")
                    throw new InvalidDataException("Not a MagicaVoxel file: " + path);
                reader.ReadInt32(); // version
                if (ReadId(reader) != "MAIN")
                    throw new InvalidDataException("No MAIN chunk in " + path);
                int mainContent = reader.ReadInt32();
                int mainChildren = reader.ReadInt32();
                reader.BaseStream.Seek(mainContent, SeekOrigin.Current);
                long end = reader.BaseStream.Position + mainChildren;

                var sizes = new List<(int x, int y, int z)>();
                var models = new List<byte[]>();
                Color32[] palette = null;
                while (reader.BaseStream.Position + 12 <= end)
                {
                    string id = ReadId(reader);
                    int content = reader.ReadInt32();
                    int children = reader.ReadInt32();
                    long next = reader.BaseStream.Position + content + children;
                    switch (id)
                    {
                        case "SIZE":
                            sizes.Add((reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32()));
                            break;
                        case "XYZI":
                            int count = reader.ReadInt32();
                            models.Add(reader.ReadBytes(count * 4));
                            break;
                        case "RGBA":
                            palette = new Color32[256];
                            for (int i = 0; i < 255; i++)
                                palette[i + 1] = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                            break;
                    }
                    reader.BaseStream.Seek(next, SeekOrigin.Begin);
                }

                int modelcount = Math.Min(sizes.Count, models.Count);
                if (modelcount == 0)
                    throw new InvalidDataException("No model in " + path);
                if (frame < 1 || frame > modelcount)
                    throw new ArgumentOutOfRangeException(nameof(frame), $"{path} has {modelcount} models, not {frame}");

                var (sx, sy, sz) = sizes[frame - 1];
                var voxels = new byte[sx, sy, sz];
                byte[] xyzi = models[frame - 1];
                for (int i = 0; i + 3 < xyzi.Length; i += 4)
                {
                    int x = xyzi[i], y = xyzi[i + 1], z = xyzi[i + 2];
                    if (x < sx && y < sy && z < sz)
                        voxels[x, y, z] = xyzi[i + 3];
                }

                return new VoxData
                {
                    modelcount = modelcount,
                    sizeX = sx,
                    sizeY = sy,
                    sizeZ = sz,
                    voxels = voxels,
                    palette = palette ?? DefaultPalette(),
                };
            }
        }

        private static string ReadId(BinaryReader reader) => Encoding.ASCII.GetString(reader.ReadBytes(4));

        /// <summary>
        /// The palette a file without an RGBA chunk uses: a 6x6x6 colour cube (blue varying fastest, black left out),
        /// then ramps of ten shades of red, green, blue and grey.
        /// </summary>
        private static Color32[] DefaultPalette()
        {
            var palette = new Color32[256];
            byte[] cube = { 0xff, 0xcc, 0x99, 0x66, 0x33, 0x00 };
            byte[] ramp = { 0xee, 0xdd, 0xbb, 0xaa, 0x88, 0x77, 0x55, 0x44, 0x22, 0x11 };
            int n = 1;
            foreach (byte r in cube)
                foreach (byte g in cube)
                    foreach (byte b in cube)
                        if (r != 0 || g != 0 || b != 0)
                            palette[n++] = new Color32(r, g, b, 0xff);
            foreach (byte v in ramp)
                palette[n++] = new Color32(v, 0, 0, 0xff);
            foreach (byte v in ramp)
                palette[n++] = new Color32(0, v, 0, 0xff);
            foreach (byte v in ramp)
                palette[n++] = new Color32(0, 0, v, 0xff);
            foreach (byte v in ramp)
                palette[n++] = new Color32(v, v, v, 0xff);
            return palette;
        }
    }
}
