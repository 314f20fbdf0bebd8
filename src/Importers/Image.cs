using System;
using System.IO;

using BCnEncoder.Decoder;
using BCnEncoder.Encoder;
using BCnEncoder.Shared;
using BCnEncoder.Shared.ImageFiles;

using UnityEngine;

namespace ColossalFramework.Importers
{
    /// <summary>
    /// An RGBA image, top row first as image files keep it, taken from a texture or read from a DDS file.
    /// GetFormattedImage writes it as a file; after Compress the DDS is block compressed (BC1, or BC3 when
    /// any pixel is not opaque). The DDS work is done by the BCnEncoder.Net package.
    /// </summary>
    public class Image
    {
        public enum BufferFileFormat
        {
            DDS
        }

        private readonly int m_Width;
        private readonly int m_Height;
        private readonly byte[] m_Pixels;
        private bool m_Compress;

        public Image(Texture texture)
        {
            var texture2D = (Texture2D)texture;
            m_Width = texture2D.width;
            m_Height = texture2D.height;
            m_Pixels = new byte[m_Width * m_Height * 4];
            var colors = texture2D.GetPixels32();
            for (var y = 0; y < m_Height; ++y)
            {
                for (var x = 0; x < m_Width; ++x)
                {
                    var c = colors[(m_Height - 1 - y) * m_Width + x];
                    var i = (y * m_Width + x) * 4;
                    m_Pixels[i] = c.r;
                    m_Pixels[i + 1] = c.g;
                    m_Pixels[i + 2] = c.b;
                    m_Pixels[i + 3] = c.a;
                }
            }
        }

        /// <summary>
        /// An image read from the bytes of a DDS file, compressed or not.
        /// </summary>
        public Image(byte[] fileData)
        {
            using (var stream = new MemoryStream(fileData))
            {
                var dds = DdsFile.Load(stream);
                m_Width = (int)dds.header.dwWidth;
                m_Height = (int)dds.header.dwHeight;
                var colors = new BcDecoder().Decode(dds);
                m_Pixels = new byte[m_Width * m_Height * 4];
                for (var i = 0; i < colors.Length; ++i)
                {
                    m_Pixels[i * 4] = colors[i].r;
                    m_Pixels[i * 4 + 1] = colors[i].g;
                    m_Pixels[i * 4 + 2] = colors[i].b;
                    m_Pixels[i * 4 + 3] = colors[i].a;
                }
            }
        }

        public void Compress()
        {
            m_Compress = true;
        }

        public byte[] GetFormattedImage(BufferFileFormat format)
        {
            var encoder = new BcEncoder();
            encoder.OutputOptions.GenerateMipMaps = false;
            encoder.OutputOptions.FileFormat = OutputFileFormat.Dds;
            encoder.OutputOptions.Format = !m_Compress ? CompressionFormat.Rgba : HasAlpha() ? CompressionFormat.Bc3 : CompressionFormat.Bc1;
            using (var stream = new MemoryStream())
            {
                encoder.EncodeToDds(m_Pixels, m_Width, m_Height, PixelFormat.Rgba32).Write(stream);
                return stream.ToArray();
            }
        }

        private bool HasAlpha()
        {
            for (var i = 3; i < m_Pixels.Length; i += 4)
            {
                if (m_Pixels[i] != 255)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A texture with the image's pixels, bottom row first as textures keep them.
        /// </summary>
        public Texture2D CreateTexture(bool linear)
        {
            var texture = new Texture2D(m_Width, m_Height, TextureFormat.RGBA32, false, linear);
            var colors = new Color32[m_Width * m_Height];
            for (var y = 0; y < m_Height; ++y)
            {
                for (var x = 0; x < m_Width; ++x)
                {
                    var i = (y * m_Width + x) * 4;
                    colors[(m_Height - 1 - y) * m_Width + x] = new Color32(m_Pixels[i], m_Pixels[i + 1], m_Pixels[i + 2], m_Pixels[i + 3]);
                }
            }
            texture.SetPixels32(colors);
            texture.Apply();
            return texture;
        }
    }
}
