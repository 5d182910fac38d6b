// Stand-in for the Unity engine: Texture, Texture2D (pixels kept in memory, PNG encode/decode), RenderTexture, Sprite.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14,
        RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62
    }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// This stub always reports a readable texture; in Unity, isReadable is false for a texture
        /// whose CPU copy was not kept, for example one imported without Read/Write enabled.
        /// </summary>
        public bool isReadable => true;
        internal override bool IsAsset => true;
        /// <summary>No graphics device here: the texture's instance id stands for its native handle.</summary>
        public IntPtr GetNativeTexturePtr() => (IntPtr)GetInstanceID();
    }

    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        public TextureFormat format { get; private set; }
        bool m_Mip;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear argument is ignored in this stub, so sampling and encoding never change with
        /// colour space; Unity uses it to store the texture without sRGB conversion.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height);
            format = textureFormat; m_Mip = mipChain;
            m_Pixels = new Color[m_Width * m_Height];
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color(0.804f, 0.804f, 0.804f, 1f);
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount > 1, linear) { }

        static Texture2D Solid(Color c)
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }
        static Texture2D s_White, s_Black, s_Gray, s_LinearGray, s_Red, s_Normal;
        public static Texture2D whiteTexture => s_White ??= Solid(Color.white);
        public static Texture2D linearGrayTexture => s_LinearGray ??= Solid(new Color(0.5f, 0.5f, 0.5f, 0.5f));

        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        /// <summary>
        /// The stub keeps a single pixel level, so every mipLevel overload reads or writes the
        /// full-size pixels; Unity addresses the requested mip level.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);
        public Color GetPixel(int x, int y) => m_Width == 0 || m_Height == 0 ? Color.clear : m_Pixels[Index(x, y)];
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Width == 0 || m_Height == 0) return Color.clear;
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = Color.LerpUnclamped(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color b = Color.LerpUnclamped(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.LerpUnclamped(a, b, ty);
        }
        public Color GetPixelBilinear(float u, float v, int mipLevel) => GetPixelBilinear(u, v);
        public Color[] GetPixels() => (Color[])m_Pixels.Clone();
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        /// <summary>
        /// Apply does nothing in this stub: pixels are already live for every reader. In Unity it
        /// uploads the pixels to the GPU, and makeNoLongerReadable frees the CPU copy afterwards.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) => Apply();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) => Apply();

        /// Reads the pixels of RenderTexture.active (the stand-in renders nothing: a cleared target).
        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        /// <summary>
        /// Unity copies the pixels of the active render target, or of the screen when none is
        /// active. This stub writes the target's ClearColor, or black when none is active, over the
        /// source rectangle, and ignores recalculateMipMaps.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                    SetPixel(destX + i, destY + j, rt != null ? rt.ClearColor : Color.black);
        }

        public byte[] EncodeToPNG() => Png.Encode(m_Width, m_Height, m_Pixels.Select(c => (Color32)c).ToArray());
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored here. Only PNG is decoded, whereas Unity's LoadImage also
        /// accepts JPG.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!Png.TryDecode(data, out int w, out int h, out Color32[] px)) return false;
            m_Width = w; m_Height = h; format = TextureFormat.RGBA32;
            m_Pixels = px.Select(c => (Color)c).ToArray();
            return true;
        }
        internal override Object CloneForInstantiate()
        {
            var t = new Texture2D(m_Width, m_Height, format, m_Mip) { name = name, filterMode = filterMode, wrapMode = wrapMode };
            t.m_Pixels = (Color[])m_Pixels.Clone();
            return t;
        }
    }

    /// PNG (8-bit RGBA, zlib) written and read with System.IO.Compression.
    internal static class Png
    {
        static readonly uint[] s_Crc = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        static uint Crc(byte[] data, int start, int len)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + len; i++) c = s_Crc[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            BE(s, (uint)data.Length);
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Buffer.BlockCopy(data, 0, buf, 4, data.Length);
            s.Write(buf, 0, buf.Length);
            BE(s, Crc(buf, 0, buf.Length));
        }

        public static byte[] Encode(int w, int h, Color32[] px)
        {
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new MemoryStream();
            BE(ihdr, (uint)w); BE(ihdr, (uint)h);
            ihdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
            Chunk(ms, "IHDR", ihdr.ToArray());
            var raw = new byte[(w * 4 + 1) * h];
            for (int y = 0; y < h; y++)
            {
                int row = (w * 4 + 1) * y;
                raw[row] = 0;
                int srcY = h - 1 - y; // Unity's pixel rows go bottom-up; PNG rows top-down.
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[srcY * w + x];
                    int o = row + 1 + x * 4;
                    raw[o] = c.r; raw[o + 1] = c.g; raw[o + 2] = c.b; raw[o + 3] = c.a;
                }
            }
            using (var z = new MemoryStream())
            {
                using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
                Chunk(ms, "IDAT", z.ToArray());
            }
            Chunk(ms, "IEND", Array.Empty<byte>());
            return ms.ToArray();
        }

        public static bool TryDecode(byte[] data, out int w, out int h, out Color32[] px)
        {
            w = h = 0; px = null;
            if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80) return false;
            int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            byte[] palette = null, trns = null;
            while (pos + 8 <= data.Length)
            {
                int len = (data[pos] << 24) | (data[pos + 1] << 16) | (data[pos + 2] << 8) | data[pos + 3];
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int d = pos + 8;
                if (type == "IHDR")
                {
                    w = (data[d] << 24) | (data[d + 1] << 16) | (data[d + 2] << 8) | data[d + 3];
                    h = (data[d + 4] << 24) | (data[d + 5] << 16) | (data[d + 6] << 8) | data[d + 7];
                    bitDepth = data[d + 8]; colorType = data[d + 9]; interlace = data[d + 12];
                }
                else if (type == "PLTE") palette = data.Skip(d).Take(len).ToArray();
                else if (type == "tRNS") trns = data.Skip(d).Take(len).ToArray();
                else if (type == "IDAT") idat.Write(data, d, len);
                else if (type == "IEND") break;
                pos = d + len + 4;
            }
            // This stub rejects PNGs with a bit depth other than 8 and interlaced PNGs, and
            // LoadImage returns false for them, although Unity loads such files.
            if (bitDepth != 8 || interlace != 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            byte[] raw;
            using (var zs = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress))
            using (var outMs = new MemoryStream()) { zs.CopyTo(outMs); raw = outMs.ToArray(); }
            int stride = w * channels;
            var cur = new byte[stride];
            var prev = new byte[stride];
            px = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int rp = y * (stride + 1);
                if (rp + stride >= raw.Length + 1) return false;
                byte filter = raw[rp];
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int x = raw[rp + 1 + i];
                    cur[i] = (byte)(filter switch
                    {
                        1 => x + a,
                        2 => x + b,
                        3 => x + ((a + b) >> 1),
                        4 => x + Paeth(a, b, c),
                        _ => x
                    });
                }
                int dstY = h - 1 - y;
                for (int xpx = 0; xpx < w; xpx++)
                {
                    int o = xpx * channels;
                    Color32 col = colorType switch
                    {
                        0 => new Color32(cur[o], cur[o], cur[o], 255),
                        2 => new Color32(cur[o], cur[o + 1], cur[o + 2], 255),
                        3 => palette != null && cur[o] * 3 + 2 < palette.Length
                            ? new Color32(palette[cur[o] * 3], palette[cur[o] * 3 + 1], palette[cur[o] * 3 + 2], trns != null && cur[o] < trns.Length ? trns[cur[o]] : (byte)255)
                            : new Color32(0, 0, 0, 255),
                        4 => new Color32(cur[o], cur[o], cur[o], cur[o + 1]),
                        _ => new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3])
                    };
                    px[dstY * w + xpx] = col;
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }
        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        internal Color ClearColor = Color.black;
        public RenderTexture(int width, int height, int depth) { m_Width = width; m_Height = height; this.depth = depth; }
        RenderTexture() : this(256, 256, 24) { } // a render texture asset read from its file, sized by its m_Width and m_Height
        public int depth { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool autoGenerateMips { get; set; } = true;
    }

    /// A sprite as data (no project code creates one; they come from serialized fields).
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        /// <summary>
        /// The centre here is always the origin, whatever the pivot; in Unity a sprite's bounds are
        /// offset by its pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f));
        internal override bool IsAsset => true;
    }
}
