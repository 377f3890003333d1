/*
 * Serializes objects to JSON into pooled buffers and reads JSON back from a buffer's stream, using
 * one Newtonsoft JsonSerializer per codec instance.
 */
using Google.FlatBuffers;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using ClientNetworking.Util;
using System.IO;

namespace ClientNetworking.Codecs
{
    internal class JsonCodec : ICodec
    {
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private static readonly MediaTypeHeaderValue MimeTypeJson = new MediaTypeHeaderValue("application/json");

        public MediaTypeHeaderValue GetMediaType()
        {
            return MimeTypeJson;
        }

        public ReusableBuffer Serialize(object value)
        {
            // A null value yields a null buffer rather than the JSON text null.
            if (value == null) return null;
            var buffer = BufferPool.GetBuffer();
            // The writer is deliberately not disposed, because disposing a StreamWriter also
            // closes buffer.Stream, which the returned buffer still needs.
            var writer = new StreamWriter(buffer.Stream);
            _serializer.Serialize(writer, value);
            // StreamWriter holds text in its own buffer, and without Flush the stream could be
            // empty or truncated when it is handed back.
            writer.Flush();
            buffer.Rewind();
            buffer.ExposeMemoryStreamContent();
            return buffer;
        }

        public TResponse Deserialize<TResponse>(ReusableBuffer buffer) where TResponse : class
        {
            // As in the FlatBuffers codec, a missing or empty buffer returns null. Reading starts
            // from the stream's current position.
            if (buffer == null || buffer.Length == 0) return null;
            var jsonTextReader = new JsonTextReader(new StreamReader(buffer.Stream));
            return _serializer.Deserialize<TResponse>(jsonTextReader);
        }
    }
}
