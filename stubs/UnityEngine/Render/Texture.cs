// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: textures keep their size, settings and (for
// Texture2D) their pixels, rows from the bottom up as in Unity; PNG encoding and decoding are real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public class Texture : Object
    {
        private int m_Width, m_Height;

        internal Texture() { }

        public virtual int width
        {
            get => m_Width;
            set => m_Width = value;
        }

        public virtual int height
        {
            get => m_Height;
            set => m_Height = value;
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        internal void SetSize(int w, int h)
        {
            m_Width = w;
            m_Height = h;
        }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;

        // A blank placeholder: 1x1 white.
        internal Texture2D() : this(1, 1)
        {
            m_Pixels[0] = new Color32(255, 255, 255, 255);
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: the width and height must be positive.");
            SetSize(width, height);
            m_Pixels = new Color32[width * height];
        }

        public override int width
        {
            get => base.width;
            set => throw new InvalidOperationException("Texture2D.width cannot be set; use Reinitialize.");
        }

        public override int height
        {
            get => base.height;
            set => throw new InvalidOperationException("Texture2D.height cannot be set; use Reinitialize.");
        }

        public bool isReadable => true;

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= width || y >= height) return;
            m_Pixels[y * width + x] = color;
        }

        public Color[] GetPixels()
        {
            var result = new Color[m_Pixels.Length];
            for (int i = 0; i < result.Length; i++) result[i] = m_Pixels[i];
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels: the array must hold width * height colours.");
            for (int i = 0; i < colors.Length; i++) m_Pixels[i] = colors[i];
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length != m_Pixels.Length)
                throw new ArgumentException("Texture2D.SetPixels32: the array must hold width * height colours.");
            Array.Copy(colors, m_Pixels, colors.Length);
        }

        public void Apply() { }

        /// <summary>
        /// Both Apply overloads do nothing. In particular, makeNoLongerReadable is ignored, so
        /// isReadable stays true and pixel reads keep working; in Unity they would throw after the
        /// CPU copy is freed.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        // Resizes to the new size; the pixels become blank.
        public bool Reinitialize(int width, int height)
        {
            if (width <= 0 || height <= 0) return false;
            SetSize(width, height);
            m_Pixels = new Color32[width * height];
            return true;
        }

        // Copies from the active render texture; nothing is drawn here, so that is its blank (clear) content.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int j = 0; j < (int)source.height; j++)
            for (int i = 0; i < (int)source.width; i++)
                SetPixel(destX + i, destY + j, Color.clear);
        }

        // Packs the textures into this one, shelf by shelf, largest first; returns their rects in uv space.
        // If they do not fit in maximumAtlasSize, all are scaled down by the same power of two.
        public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize)
        {
            var rects = new Rect[textures.Length];
            for (int scaleDown = 1; ; scaleDown *= 2)
            {
                if (TryLayout(textures, padding, maximumAtlasSize, scaleDown, out Slot[] places, out int atlasW, out int atlasH))
                {
                    Reinitialize(atlasW, atlasH);
                    for (int k = 0; k < textures.Length; k++)
                    {
                        if (textures[k] == null) continue;
                        Slot p = places[k];
                        for (int y = 0; y < p.height; y++)
                        for (int x = 0; x < p.width; x++)
                        {
                            Texture2D t = textures[k];
                            m_Pixels[(p.y + y) * atlasW + p.x + x] = t.m_Pixels[Math.Min(t.height - 1, y * scaleDown) * t.width + Math.Min(t.width - 1, x * scaleDown)];
                        }
                        rects[k] = new Rect((float)p.x / atlasW, (float)p.y / atlasH, (float)p.width / atlasW, (float)p.height / atlasH);
                    }
                    return rects;
                }
            }
        }

        private struct Slot
        {
            public int x, y, width, height;
        }

        private static bool TryLayout(Texture2D[] textures, int padding, int maxSize, int scaleDown, out Slot[] places, out int atlasW, out int atlasH)
        {
            places = new Slot[textures.Length];
            var order = new List<int>();
            for (int k = 0; k < textures.Length; k++)
                if (textures[k] != null) order.Add(k);
            order.Sort((a, b) => textures[b].height.CompareTo(textures[a].height));
            int x = 0, y = 0, shelf = 0, usedW = 1, usedH = 1;
            foreach (int k in order)
            {
                int w = Math.Max(1, textures[k].width / scaleDown), h = Math.Max(1, textures[k].height / scaleDown);
                if (w > maxSize || h > maxSize)
                {
                    atlasW = atlasH = 0;
                    return false;
                }
                if (x + w > maxSize)
                {
                    x = 0;
                    y += shelf + padding;
                    shelf = 0;
                }
                if (y + h > maxSize)
                {
                    atlasW = atlasH = 0;
                    return false;
                }
                places[k] = new Slot { x = x, y = y, width = w, height = h };
                usedW = Math.Max(usedW, x + w);
                usedH = Math.Max(usedH, y + h);
                x += w + padding;
                shelf = Math.Max(shelf, h);
            }
            atlasW = Math.Min(maxSize, Mathf.NextPowerOfTwo(usedW));
            atlasH = Math.Min(maxSize, Mathf.NextPowerOfTwo(usedH));
            return true;
        }

        // Replaces size and pixels with the PNG's; returns false (and keeps the texture) if the data is not a PNG this reads.
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            // Only PNG data is read, because markNonReadable is ignored and there is no JPG path.
            // JPG bytes, which Unity's LoadImage accepts, return false here and leave the texture
            // unchanged.
            if (!PngCodec.TryDecode(data, out int w, out int h, out Color32[] topDown)) return false;
            Reinitialize(w, h);
            for (int y = 0; y < h; y++) Array.Copy(topDown, (h - 1 - y) * w, m_Pixels, y * w, w);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            int w = width, h = height;
            var topDown = new Color32[w * h];
            for (int y = 0; y < h; y++) Array.Copy(m_Pixels, y * w, topDown, (h - 1 - y) * w, w);
            return PngCodec.Encode(w, h, topDown);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        internal RenderTexture() : this(1, 1, 0) { }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            // The depth and format arguments are dropped; only the size is kept. Unity stores both
            // on the RenderTexture.
            SetSize(width, height);
        }

        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
    }
}
