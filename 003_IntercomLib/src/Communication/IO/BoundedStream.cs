/*
 * Wraps another stream and passes every call through to it. It also counts bytes read and, when
 * BoundedWrite is set, bytes written, and throws BoundedStreamOverflowException once a running
 * total passes the limit. The check runs only after the inner Read or Write has finished, so the
 * bytes that cross the limit have already been transferred. A limit of zero or less, or
 * int.MaxValue, turns the check off; the one-argument constructor passes -1, which gives a plain
 * pass-through.
 */
using System.IO;

namespace IntercomLib.Communication.IO
{
    public class BoundedStream : Stream
    {
        private readonly int _maxTotalBytes;
        public bool BoundedWrite { get; }
        private int _totalBytesRead;
        private int _totalBytesWritten;
        private readonly Stream _stream;

        public BoundedStream(Stream stream) : this(stream, -1, false) { }

        public BoundedStream(Stream stream, int maxTotalBytes, bool boundedWrite)
        {
            _stream = stream;
            _maxTotalBytes = maxTotalBytes;
            BoundedWrite = boundedWrite;
        }

        public override void Flush() => _stream.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _stream.Seek(offset, origin);

        public override void SetLength(long value) => _stream.SetLength(value);

        /// <summary>
        /// Counts the bytes actually returned, not the bytes requested. With a limit of 10, reads
        /// that return 6 and then 5 bytes bring the total to 11, and the second call throws after
        /// it has already filled the buffer.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            var readBytes = _stream.Read(buffer, offset, count);
            _totalBytesRead += readBytes;
            CheckByteCounters();
            return readBytes;
        }

        /// <summary>
        /// When BoundedWrite is false, writes are not counted at all, so the write total stays at
        /// zero.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            _stream.Write(buffer, offset, count);
            if (!BoundedWrite)
            {
                return;
            }
            _totalBytesWritten += count;
            CheckByteCounters();
        }

        /// <summary>
        /// Checks the read total every time, but the write total only when BoundedWrite is set.
        /// With a limit of 100, a total of exactly 100 passes and 101 throws.
        /// </summary>
        private void CheckByteCounters()
        {
            if (_totalBytesRead > _maxTotalBytes && _maxTotalBytes != int.MaxValue && _maxTotalBytes > 0)
            {
                throw new BoundedStreamOverflowException($"Total read bytes counter overflow ({_totalBytesRead}/{_maxTotalBytes}).");
            }
            if (!BoundedWrite)
            {
                return;
            }
            if (_totalBytesWritten > _maxTotalBytes && _maxTotalBytes != int.MaxValue && _maxTotalBytes > 0)
            {
                throw new BoundedStreamOverflowException($"Total write bytes counter overflow ({_totalBytesWritten}/{_maxTotalBytes}).");
            }
        }

        public override bool CanRead => _stream.CanRead;
        public override int ReadTimeout
        {
            set => _stream.ReadTimeout = value;
            get => _stream.ReadTimeout;
        }
        public override int WriteTimeout
        {
            set => _stream.WriteTimeout = value;
            get => _stream.WriteTimeout;
        }

        public override bool CanSeek => _stream.CanSeek;

        public override bool CanWrite => _stream.CanWrite;

        public override long Length => _stream.Length;

        public override long Position
        {
            get => _stream.Position;
            set => _stream.Position = value;
        }
    }
}
