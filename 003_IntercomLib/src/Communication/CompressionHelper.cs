using System;
using System.IO;
using System.IO.Compression;

namespace IntercomLib.Communication
{
    /// <summary>
    /// Builds and reads zlib-style streams: a two-byte header, the raw deflate data, then a
    /// big-endian Adler-32 trailer.
    /// </summary>
    public static class CompressionHelper
    {
        private static readonly byte[] ZlibHeader = { 0x78, 0xDA }; //btw.: 0x78, 0x01 means no compression/fastest level, 0x78, 0xDA means "max compression"

        public static byte[] Deflate(byte[] data)
        {
            byte[] output;

            using (var outputStream = new MemoryStream())
            {
                // The header is written before DeflateStream, which emits raw deflate with no zlib
                // framing of its own.
                outputStream.Write(ZlibHeader, 0, ZlibHeader.Length);

                // leaveOpen is true so that disposing the deflate stream flushes its last block
                // without closing outputStream, which still needs the trailer.
                using (var compressedStream =
                    new DeflateStream(outputStream, CompressionLevel.Optimal, true))
                {
                    compressedStream.Write(data, 0, data.Length);
                }

                // Adler-32 over the uncompressed input, with s1 starting at 1 and s2 at 0, both
                // kept modulo 65521. For the input {1, 2}, s1 = 4 and s2 = 6, giving 0x00060004.
                uint s1 = 1;
                uint s2 = 0;
                const int BASE = 65521;
                foreach (var i in data)
                {
                    s1 = (s1 + i) % BASE;
                    s2 = (s2 + s1) % BASE;
                }

                var adlerChecksum = ((s2 << 16) | s1);

                // Written most significant byte first, as zlib expects.
                outputStream.WriteByte((byte)(adlerChecksum >> 24 & 255));
                outputStream.WriteByte((byte)(adlerChecksum >> 16 & 255));
                outputStream.WriteByte((byte)(adlerChecksum >> 8 & 255));
                outputStream.WriteByte((byte)(adlerChecksum >> 0 & 255));

                output = outputStream.ToArray();
            }

            return output;
        }

        /// <summary>
        /// offset lets the caller skip leading bytes before what Deflate wrote; it must lie between
        /// 0 and data.Length - 2.
        /// </summary>
        public static byte[] Inflate(byte[] data, int offset = 0)
        {
            // The zlib header is skipped and the raw deflate data read; the Adler-32 trailer is left.
            using (var inputStream = new MemoryStream(data, offset + ZlibHeader.Length, data.Length - offset - ZlibHeader.Length))
            {
                using (var deflateMemoryStream = new MemoryStream())
                {
                    using (var deflateStream = new DeflateStream(inputStream, CompressionMode.Decompress))
                    {
                        deflateStream.CopyTo(deflateMemoryStream);

                        /*
                        Do NOT check AdlerCheckSum here! - This method probably also gets called with data of data in between one Adler32 checksum and next... 
                        (we don't know where data ending/starting with Adler32 checksum are...)
                        */
                        return deflateMemoryStream.ToArray();
                    }
                }
            }
        }
    }
}
