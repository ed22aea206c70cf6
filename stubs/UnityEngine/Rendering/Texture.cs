// Stand-in for Unity's UnityEngine.Texture, Texture2D and their enums: sizes and pixels kept, nothing drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RGBAHalf = 17, RGBAFloat = 20, ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_6x6 = 50 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width; m_Height = height; format = textureFormat;
            m_Pixels = new Color32[Math.Max(0, width * height)];
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }

        public TextureFormat format { get; private set; }

        // Blank texture for an image file: the size is read from a PNG header, else 2x2.
        internal static Texture2D Placeholder(string file)
        {
            int w = 2, h = 2;
            try
            {
                using (var fs = File.OpenRead(file))
                {
                    var b = new byte[24];
                    if (fs.Read(b, 0, 24) == 24 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                    {
                        w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
                        h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
                    }
                }
            }
            catch (IOException) { }
            return new Texture2D(w, h) { name = Path.GetFileNameWithoutExtension(file) };
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0) return Color.clear;
            // Out-of-range coordinates are always clamped to the edge here, where Unity clamps or
            // repeats them according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
        /// <summary>
        /// This reads the single nearest pixel with no interpolation, where Unity blends the
        /// neighbouring pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel(Mathf.FloorToInt(u * m_Width), Mathf.FloorToInt(v * m_Height));
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            m_Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() { var a = new Color[m_Pixels.Length]; for (int i = 0; i < a.Length; i++) a[i] = m_Pixels[i]; return a; }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var a = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) a[j * blockWidth + i] = GetPixel(x + i, y + j);
            return a;
        }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++) m_Pixels[i] = colors[i]; }
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height)
        {
            m_Width = width; m_Height = height; m_Pixels = new Color32[Math.Max(0, width * height)];
            return true;
        }
        /// <summary>
        /// These do nothing and leave the kept pixels unchanged, where Unity copies pixels from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }
        // A real PNG of the kept pixels (RGBA, 8 bits, rows bottom-up as Unity stores them).
        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++) { Color32 c = m_Pixels[y * m_Width + x]; raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a); }
            }
            var z = new MemoryStream();
            using (var zs = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Fastest, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            BigEndian(ihdr, 0, m_Width); BigEndian(ihdr, 4, m_Height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFF;
            void Add(byte v) { crc ^= v; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1; }
            for (int i = 4; i < 8; i++) Add(head[i]);
            foreach (byte v in data) Add(v);
            var c = new byte[4];
            BigEndian(c, 0, (int)~crc);
            s.Write(c, 0, 4);
        }
        /// <summary>
        /// These return an empty array, where Unity returns encoded JPG bytes.
        /// </summary>
        public byte[] EncodeToJPG() => new byte[0];
        public byte[] EncodeToJPG(int quality) => new byte[0];
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            // Only a PNG header is read, so the texture takes its size with all pixels cleared,
            // and JPG data is rejected; Unity decodes the pixels from either format.
            Resize((data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19], (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23]);
            return true;
        }
    }
}
