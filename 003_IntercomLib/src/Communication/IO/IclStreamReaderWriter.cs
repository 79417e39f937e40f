/*
 * Reads and writes UTF-8 text lines and length-prefixed binary data blocks over one stream,
 * through separate buffered wrappers for input and output. Reads serialize on a per-instance lock.
 * Writes serialize on a static lock shared by every instance, so only one write from any instance
 * runs at a time. A data block is one marker byte naming the size of the length field (1 for four
 * bytes, 2 for two, 3 for one), then the big-endian length, then the payload. ReadDataBlock parses
 * exactly this layout.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace IntercomLib.Communication.IO
{
    public class IclStreamReaderWriter : IDisposable
    {
        private const byte LineFeed = 0x0A;
        private const byte CarriageReturn = 0x0D;
        private static readonly object StreamWriterLock = new object();
        public Stream Stream { get; }
        /// <summary>
        /// The input wrapper may read ahead, so reading from Stream directly would skip bytes this
        /// buffer already holds.
        /// </summary>
        private readonly BufferedStream _bufferedInputStream;
        private readonly BufferedStream _bufferedOutputStream;
        private readonly object _streamReaderLock = new object();
        /// <summary>
        /// Reused by every ReadLine call and emptied at the start of each call, under the reader
        /// lock.
        /// </summary>
        private readonly MemoryStream _lineBuffer = new MemoryStream();

        public IclStreamReaderWriter(Stream stream)
        {
            Stream = stream;
            _bufferedInputStream = new BufferedStream(stream);
            _bufferedOutputStream = new BufferedStream(stream);
        }

        /// <summary>
        /// Writes the UTF-8 bytes followed by a single LF, then flushes, so the whole line reaches
        /// the stream before the lock is released.
        /// </summary>
        public void WriteLine(string value)
        {
            lock (StreamWriterLock)
            {
                var valueBytes = Encoding.UTF8.GetBytes(value);
                _bufferedOutputStream.Write(valueBytes, 0, valueBytes.Length);
                _bufferedOutputStream.WriteByte(LineFeed);
                _bufferedOutputStream.Flush();
            }
        }

        /// <summary>
        /// Reads one byte at a time until LF and drops CR bytes anywhere in the line, so "ab\r\n"
        /// gives "ab" and a bare "\n" gives "". At end of stream, a partial line is returned
        /// without its LF, and null is returned only when no byte was read.
        /// </summary>
        public string ReadLine()
        {
            lock (_streamReaderLock)
            {
                _lineBuffer.SetLength(0);
                int b;
                while ((b = _bufferedInputStream.ReadByte()) != -1)
                {
                    if (b == LineFeed)
                    {
                        // GetBuffer exposes the whole internal array, which can be longer than the
                        // data, so only Length bytes are decoded.
                        return Encoding.UTF8.GetString(_lineBuffer.GetBuffer(), 0, (int)_lineBuffer.Length);
                    }
                    if (b != CarriageReturn)
                    {
                        _lineBuffer.WriteByte((byte)b);
                    }
                }
                return _lineBuffer.Length == 0L ? null : Encoding.UTF8.GetString(_lineBuffer.GetBuffer(), 0, (int)_lineBuffer.Length);
            }
        }

        public void WriteDataBlock(byte[] data, bool variableLengthHeader)
        {
            lock (StreamWriterLock)
            {
                var dataBlockLength = data.Length;
                // With variableLengthHeader false the marker is always 1 (a four-byte length).
                // Otherwise a 200-byte block gets marker 3 (one byte), a 300-byte block gets 2
                // (two bytes), and a 70000-byte block gets 1.
                var dataBlockLengthByteCount = (byte)(variableLengthHeader ? dataBlockLength > 0xFF ?
                    (dataBlockLength > 0xFFFF ? 1 : 2) : 3 : 1);
                _bufferedOutputStream.WriteByte(dataBlockLengthByteCount);
                switch (dataBlockLengthByteCount)
                {
                    // Each case writes the length big-endian, most significant byte first; marker
                    // 2 for 300 writes 0x01 0x2C.
                    case 1:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) (dataBlockLength >> 24), (byte) (dataBlockLength >> 16), (byte) (dataBlockLength >> 8),
                        (byte) dataBlockLength
                    }, 0, 4);
                        break;
                    case 2:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) (dataBlockLength >> 8),
                        (byte) dataBlockLength
                    }, 0, 2);
                        break;
                    case 3:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) dataBlockLength
                    }, 0, 1);
                        break;
                }
                _bufferedOutputStream.Write(data, 0, data.Length);
                // The flush sends the header and payload before the lock is released, so another
                // writer cannot interleave with them.
                _bufferedOutputStream.Flush();
            }
        }

        /// <summary>
        /// Uses the same framing as the single-array overload, but the length is the sum of all the
        /// parts. The parts follow the header back to back, so the reader receives them as one
        /// block.
        /// </summary>
        public void WriteDataBlock(System.Collections.Generic.ICollection<byte[]> data, bool variableLengthHeader)
        {
            lock (StreamWriterLock)
            {
                var dataBlockLength = data.Sum(x => x.Length);
                var dataBlockLengthByteCount = (byte)(variableLengthHeader ? dataBlockLength > 0xFF ?
                    (dataBlockLength > 0xFFFF ? 1 : 2) : 3 : 1);
                _bufferedOutputStream.WriteByte(dataBlockLengthByteCount);
                switch (dataBlockLengthByteCount)
                {
                    case 1:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) (dataBlockLength >> 24), (byte) (dataBlockLength >> 16), (byte) (dataBlockLength >> 8),
                        (byte) dataBlockLength
                    }, 0, 4);
                        break;
                    case 2:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) (dataBlockLength >> 8),
                        (byte) dataBlockLength
                    }, 0, 2);
                        break;
                    case 3:
                        _bufferedOutputStream.Write(new[]
                        {
                        (byte) dataBlockLength
                    }, 0, 1);
                        break;
                }
                foreach (var o in data)
                {
                    _bufferedOutputStream.Write(o, 0, o.Length);
                }
                _bufferedOutputStream.Flush();
            }
        }

        public byte[] ReadDataBlock()
        {
            lock (_streamReaderLock)
            {
                // ReadByte returns -1 when the stream ends before a marker byte arrives.
                var dataBlockLengthByteCountInt = _bufferedInputStream.ReadByte();
                if (dataBlockLengthByteCountInt == -1)
                {
                    throw new EndOfStreamException("Invalid data block signature (end of stream)");
                }
                // Marker 0 is rejected. For any other marker only the low two bits count: 2 means
                // two length bytes, 1 means four, and 3 (or a value whose low bits are 0) means
                // one.
                if (dataBlockLengthByteCountInt == 0)
                {
                    throw new Exception("Invalid data block signature (0)");
                }
                int dataBlockHeaderByteCount;
                switch (dataBlockLengthByteCountInt & 0x03)
                {
                    case 2:
                        dataBlockHeaderByteCount = 2;
                        break;
                    case 1:
                        dataBlockHeaderByteCount = 4;
                        break;
                    default:
                        dataBlockHeaderByteCount = 1;
                        break;
                }
                // The length field is read in full first, and then exactly that many payload
                // bytes.
                var dataBlockLength = GetDataBlockLength(ReadExactly(dataBlockHeaderByteCount));
                return ReadExactly(dataBlockLength);
            }
        }

        /// <summary>
        /// Rejects negative counts, which arise when a four-byte length has its top bit set, and
        /// returns an empty array for 0. The payload is read in chunks of at most 81920 bytes, so
        /// memory grows only as data arrives. If the stream ends early, it throws
        /// EndOfStreamException with the expected and received counts.
        /// </summary>
        private byte[] ReadExactly(int count)
        {
            if (count < 0)
            {
                throw new InvalidDataException(String.Format("Invalid data block length ({0}).", count));
            }
            const int chunkSize = 81920;
            using (var output = new MemoryStream(Math.Min(count, chunkSize)))
            {
                var chunk = new byte[Math.Min(count, chunkSize)];
                var offset = 0;
                while (offset < count)
                {
                    var bytesRead = _bufferedInputStream.Read(chunk, 0, Math.Min(chunk.Length, count - offset));
                    if (bytesRead <= 0)
                    {
                        throw new EndOfStreamException(String.Format("Unexpected end of stream (expected {0} bytes, received {1}).", count, offset));
                    }
                    output.Write(chunk, 0, bytesRead);
                    offset += bytesRead;
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// Disposing a BufferedStream also disposes the stream it wraps, so the underlying Stream
        /// is disposed here too.
        /// </summary>
        public void Dispose()
        {
            _bufferedInputStream.Dispose();
            _bufferedOutputStream.Dispose();
        }

        /// <summary>
        /// Rebuilds a big-endian length from 1, 2 or 4 bytes; 0x01 0x2C gives 300. A four-byte
        /// value with its high bit set comes out negative, and ReadExactly rejects it.
        /// </summary>
        private static int GetDataBlockLength(byte[] dataBlockLengthByteArray)
        {
            switch (dataBlockLengthByteArray.Length)
            {
                case 4:
                    return (dataBlockLengthByteArray[0] & 0xFF) << 24 | (dataBlockLengthByteArray[1] & 0xFF) << 16 | (dataBlockLengthByteArray[2] & 0xFF) << 8 | (dataBlockLengthByteArray[3] & 0xFF);
                case 2:
                    return (dataBlockLengthByteArray[0] & 0xFF) << 8 | (dataBlockLengthByteArray[1] & 0xFF);
                case 1:
                    return dataBlockLengthByteArray[0] & 0xFF;
                default:
                    throw new InvalidDataException("Invalid data block length byte array size");
            }
        }
    }
}
