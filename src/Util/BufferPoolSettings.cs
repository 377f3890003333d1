namespace ClientNetworking.Util
{
    /// <summary>
    /// nb: These settings are intentionally not documented so external users
    /// cannot rely on them as they are likely to show up in a future release.
    /// </summary>
    public class BufferPoolSettings
    {
        /// <summary>
        /// Size used by the pool when no settings are given, and the default for MaxBufferSize.
        /// </summary>
        public const int DefaultBufferSize = 8192;
        /// <summary>
        /// A value of 0 or less turns pooling off. GetBuffer then always allocates.
        /// </summary>
        public int MaxBuffers = 5;
        public int MaxBufferSize = DefaultBufferSize;
    }
}
