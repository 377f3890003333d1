namespace ClientNetworking.Util
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Manages reusable buffers. This reduces GC pressure, allowing for a GC-free update tick.
    /// One exception: the FlatBuffer codecs build their own new buffers to deserialize into,
    /// which are quite small and do allocate and GC on their own.
    /// </summary>
    internal static class BufferPool
    {
        /// <summary>
        /// Stays null until Init runs with positive limits, and null means no pooling. It also
        /// serves as the lock object.
        /// </summary>
        private static Stack<ReusableBuffer> _buffers;
        private static int _maxReusableBufferSize = BufferPoolSettings.DefaultBufferSize;
        private static int _maxBuffers;

        internal static void Init(BufferPoolSettings settings)
        {
            if (settings.MaxBufferSize <= 0)
            {
                throw new ArgumentException("MaxBufferSize must be positive", nameof(settings));
            }
            // Only the first successful Init takes effect. Later calls are ignored silently, even
            // with different settings.
            if (_buffers != null)
                return;  // Calling with different settings has no effect.
            _maxBuffers = settings.MaxBuffers;
            _maxReusableBufferSize = settings.MaxBufferSize;
            if (_maxBuffers > 0 && _maxReusableBufferSize > 0)
                _buffers = new Stack<ReusableBuffer>(_maxBuffers);
        }

        /// <summary>
        /// Gets a buffer either from the pool or a new one if the pool is not configured or is empty.
        /// </summary>
        /// <returns>A buffer of size BufferPoolSettings.MaxBufferSize, or the supplied size.</returns>
        internal static ReusableBuffer GetBuffer()
        {
            return GetBuffer(_maxReusableBufferSize);
        }

        /// <summary>
        /// Gets a buffer either from the pool or a new one if the pool is not configured or is empty.
        /// </summary>
        /// <returns>A buffer of at least the supplied size.</returns>
        internal static ReusableBuffer GetBuffer(int size)
        {
            // Oversized requests and an unconfigured pool get a new buffer of exactly the
            // requested size. Such buffers are never pooled later.
            if (size > _maxReusableBufferSize || _buffers == null)
            {
                return new ReusableBuffer(size);
            }

            lock (_buffers)
            {
                if (_buffers.Count > 0)
                {
                    return _buffers.Pop();
                }
            }

            // When the pool is empty, the new buffer gets the full reusable size even if a smaller
            // size was asked for, so it can be returned to the pool later.
            return new ReusableBuffer(_maxReusableBufferSize);
        }

        /// <summary>
        /// Resets and returns a buffer to the pool. This can fail in multiple ways:
        /// - Buffer is too large to reuse
        /// - Buffer pool is not configured
        /// - Buffer pool is full
        /// </summary>
        internal static void ReturnBuffer(ReusableBuffer buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            if (_buffers == null)
                return;

            // MemoryStream grows on writes, so a pooled buffer that grew past the limit is dropped
            // here rather than kept.
            if (buffer.Stream.Capacity > _maxReusableBufferSize)    // Too large, discard from pool.
                return;

            // The reset happens outside the lock and before the push, so no other caller can pop a
            // buffer that still holds data.
            buffer.Reset();
            
            lock (_buffers)
            {
                // When the pool is full, the buffer is simply dropped for the GC to collect.
                if (_buffers.Count < _maxBuffers)
                {
                    _buffers.Push(buffer);
                }
            }
        }
    }
}
