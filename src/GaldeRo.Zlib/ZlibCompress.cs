/*
 * Converts text to and from zlib-compressed Base64 for transport. The two methods are inverses, so
 * DecompressString(CompressString(s)) returns s.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace GaldeRo.Zlib
{
    /// <summary>
    /// zlib 压缩，Base64 传输
    /// </summary>
    public static class ZlibCompress
    {
        /// <summary>
        /// UTF-8 文本 -> zlib -> Base64
        /// </summary>
        public static string CompressString(string text)
        {
            using MemoryStream output = new MemoryStream();
            // The zlib stream has to be disposed before ToArray so that the last block and the
            // checksum are flushed. That is why its using block ends first.
            using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);
                zlib.Write(bytes, 0, bytes.Length);
            }
            // MemoryStream.ToArray still works after the stream is disposed.
            return Convert.ToBase64String(output.ToArray());
        }

        /// <summary>
        /// Base64 -> zlib 解压 -> UTF-8 文本
        /// </summary>
        public static string DecompressString(string text)
        {
            using ZLibStream zlib = new ZLibStream(new MemoryStream(Convert.FromBase64String(text)), CompressionMode.Decompress);
            using StreamReader reader = new StreamReader(zlib, Encoding.UTF8);
            // Invalid Base64 throws FormatException, and data that is not zlib throws
            // InvalidDataException.
            return reader.ReadToEnd();
        }
    }
}
