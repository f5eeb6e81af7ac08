// Stand-in for the Unity engine (UnityEngine): textures (sized, with no pixels kept), sprites, and PNG/JPEG size reading and blank PNG writing.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's textures and sprites with sizes and settings only: constructors record the
    /// width and height, pixel calls check and drop their data, and two internal helpers read an
    /// image's size from PNG or JPEG bytes and build a blank PNG.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// This stub ignores textureFormat and mipChain, unlike Unity, which keeps the format and
        /// mipmap count on the texture.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; name = ""; }

        // Nothing draws or reads pixels back, so they are only checked against the size.
        public void SetPixels32(Color32[] colors, int miplevel = 0)
        {
            if (colors == null || colors.Length != Math.Max(0, width * height)) throw new ArgumentException("Texture2D.SetPixels32: array size does not match the texture");
        }
        /// <summary>
        /// This does nothing here; in Unity, Apply uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        // The size written in a PNG (IHDR) or JPEG (SOFn) header; false for anything else.
        internal static bool Boyut(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if (b == null) return false;
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == (byte)'P' && b[2] == (byte)'N' && b[3] == (byte)'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return w > 0 && h > 0;
            }
            if (b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
            for (int i = 2; i + 9 < b.Length;)
            {
                if (b[i] != 0xFF) { i++; continue; }
                int m = b[i + 1];
                if (m == 0xFF || m == 0x01 || (m >= 0xD0 && m <= 0xD9)) { i += m == 0xFF ? 1 : 2; continue; }
                int boy = b[i + 2] << 8 | b[i + 3];
                if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    return w > 0 && h > 0;
                }
                i += 2 + boy;
            }
            return false;
        }

        // A valid PNG of w×h opaque black pixels (8-bit RGB).
        internal static byte[] BosPng(int w, int h)
        {
            var cikis = new MemoryStream();
            cikis.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var ihdr = new byte[13];
            Yaz32(ihdr, 0, (uint)w); Yaz32(ihdr, 4, (uint)h);
            ihdr[8] = 8; ihdr[9] = 2;
            Parca(cikis, "IHDR", ihdr);
            var veri = new MemoryStream();
            using (var z = new ZLibStream(veri, CompressionLevel.Fastest, true))
            {
                var satir = new byte[1 + w * 3];
                for (int y = 0; y < h; y++) z.Write(satir);
            }
            Parca(cikis, "IDAT", veri.ToArray());
            Parca(cikis, "IEND", new byte[0]);
            return cikis.ToArray();
        }

        static void Yaz32(byte[] b, int i, uint v) { b[i] = (byte)(v >> 24); b[i + 1] = (byte)(v >> 16); b[i + 2] = (byte)(v >> 8); b[i + 3] = (byte)v; }

        static void Parca(Stream s, string tur, byte[] veri)
        {
            var b = new byte[12 + veri.Length];
            Yaz32(b, 0, (uint)veri.Length);
            for (int i = 0; i < 4; i++) b[4 + i] = (byte)tur[i];
            Array.Copy(veri, 0, b, 8, veri.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + veri.Length; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            Yaz32(b, 8 + veri.Length, ~crc);
            s.Write(b);
        }
    }

    // Only handed to Images, which draw nothing: a sprite keeps just its texture's name.
    public sealed class Sprite : Object
    {
        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
                                    SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { name = texture ? texture.name : "" };
    }
}
