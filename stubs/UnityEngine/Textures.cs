// Stand-in for the Unity engine (UnityEngine): textures and sprites as blank images of a size.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        private int widthValue;
        private int heightValue;
        private FilterMode filterModeValue;

        public int width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public FilterMode filterMode
        {
            get { return filterModeValue; }
            set { filterModeValue = value; }
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is dropped here, unlike Unity, where it stays on the texture as the depth buffer's
        /// bit count.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // A PNG of the texture's size, every pixel black: the stand-in keeps no pixels.
        public byte[] EncodeToPNG()
        {
            int w = Math.Max(width, 1);
            int h = Math.Max(height, 1);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, w);
            WriteBigEndian(header, 4, h);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * 3];
                for (int y = 0; y < h; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Takes the size of a PNG or JPEG image; anything else is refused.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 24)
            {
                return false;
            }
            if (data[0] == 0x89 && data[1] == 0x50 && data[2] == 0x4E && data[3] == 0x47)
            {
                // Unity decodes the pixels and may change the format; this stub only reads the
                // size, from the IHDR width and height at bytes 16 and 20, or from a JPEG
                // start-of-frame marker.
                width = ReadBigEndian(data, 16, 4);
                height = ReadBigEndian(data, 20, 4);
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length && data[i] == 0xFF)
                {
                    byte marker = data[i + 1];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        height = ReadBigEndian(data, i + 5, 2);
                        width = ReadBigEndian(data, i + 7, 2);
                        return true;
                    }
                    i += 2 + ReadBigEndian(data, i + 2, 2);
                }
            }
            return false;
        }

        private static int ReadBigEndian(byte[] data, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                v = (v << 8) | data[at + i];
            }
            return v;
        }

        private static void WriteBigEndian(byte[] data, int at, int value)
        {
            data[at] = (byte)(value >> 24);
            data[at + 1] = (byte)(value >> 16);
            data[at + 2] = (byte)(value >> 8);
            data[at + 3] = (byte)value;
        }

        private static void WriteChunk(Stream png, string type, byte[] body)
        {
            byte[] head = new byte[8];
            WriteBigEndian(head, 0, body.Length);
            for (int i = 0; i < 4; i++)
            {
                head[4 + i] = (byte)type[i];
            }
            png.Write(head, 0, 8);
            png.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            crc = Crc(crc, head, 4, 4);
            crc = Crc(crc, body, 0, body.Length);
            byte[] tail = new byte[4];
            WriteBigEndian(tail, 0, (int)~crc);
            png.Write(tail, 0, 4);
        }

        private static uint Crc(uint crc, byte[] data, int start, int count)
        {
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }

    public class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // Every argument is ignored: unlike Unity, whose sprite keeps the texture, rect, pivot
            // and pixels per unit, this one holds nothing.
            return new Sprite();
        }
    }
}
