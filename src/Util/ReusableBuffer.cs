namespace ClientNetworking.Util
{
    using System;
    using System.IO;
    using System.Text;
    using Google.FlatBuffers;

    /// <summary>
    /// This represents a memory allocation that's intended to be reused. <br />
    /// To dispose, return to the <see cref="BufferPool"/>.
    /// </summary>
    /// <remarks>Represents 1 large allocation and offers a movable view onto a segment.</remarks>
    public sealed class ReusableBuffer : IDisposable
    {
        public MemoryStream Stream { get; }

        private ByteBuffer _flatbuffer;

        public ArraySegment<byte> ContentSegment;

        /// <summary>
        /// This is the whole underlying array, which can be longer than Length. Only the first
        /// Length bytes are content.
        /// </summary>
        public byte[] Array => Stream.GetBuffer();
        public long Length => Stream.Length;
        public int StreamPosition { get => (int) Stream.Position; set => Stream.Position = value; }

        public ReusableBuffer(int capacity) { Stream = new MemoryStream(capacity); }

        /// <summary>
        /// Dispose sends the buffer back to the pool, so it must not be used after disposal.
        /// </summary>
        public void Dispose() => BufferPool.ReturnBuffer(this);

        /// <summary>
        /// Prepare for reuse by reseting Position and Length to 0. Will not change Capacity.
        /// </summary>
        public void Reset()
        {
            Stream.Position = 0;
            Stream.SetLength(0);
            // The FlatBuffers view is cleared because it wraps the old array and position.
            _flatbuffer = null;
        }

        /// <summary>
        /// Seek back to start of Array. Will not reset length or change Capacity.
        /// </summary>
        public void Rewind() { Stream.Position = 0; }

        public ByteBuffer AttachByteBuffer()
        {
            // Wraps the stream's array with no copy, starting at the current position. It must be
            // re-attached if the stream grows, since growing replaces the array.
            _flatbuffer = new ByteBuffer(Stream.GetBuffer(), (int) Stream.Position);
            return _flatbuffer;
        }

        internal ByteBuffer GetByteBuffer() => _flatbuffer;

        public void ExposeByteBufferContent()
        {
            // Requires AttachByteBuffer to have run first, otherwise _flatbuffer is null.
            ContentSegment = _flatbuffer.ToArraySegment(_flatbuffer.Position, _flatbuffer.Length - _flatbuffer.Position);
        }

        public string ReadString()
        {
            // Decodes from the current position to the end of the content, not to the end of the
            // array.
            return Encoding.UTF8.GetString(Stream.GetBuffer(), (int)Stream.Position, (int)(Stream.Length-Stream.Position));
        }

        public void ExposeMemoryStreamContent()
        {
            // Exposes the whole written content from offset 0, whatever the current position is.
            ContentSegment = new ArraySegment<byte>(Stream.GetBuffer(), 0, (int) Stream.Length);
        }
    }
}
