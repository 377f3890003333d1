/*
 * Wraps the hand-written FlatBuffers encoders and decoders behind ICodec and labels its payloads
 * as raw octet-stream bytes. Serializing is delegated to a per-instance Encoders object, and
 * decoding to the static Decoders.
 */
using System.Net.Http.Headers;
using ClientNetworking.Util;
using ClientNetworking.Flatbuffers;
using ClientNetworking.Models;
using Google.FlatBuffers;

namespace ClientNetworking.Codecs
{
    internal class FlatbuffersCodec : ICodec
    {
        private readonly Encoders _encoders = new Encoders();
        
        
        private static readonly MediaTypeHeaderValue MimeTypeFlatBuffers = new MediaTypeHeaderValue("application/octet-stream");

        public MediaTypeHeaderValue GetMediaType()
        {
            return MimeTypeFlatBuffers;
        }

        public ReusableBuffer Serialize(object value)
        {
            if (value == null) return null;
            return _encoders.Encode(value);
        }

        public TResponse Deserialize<TResponse>(ReusableBuffer buffer) where TResponse : class
        {
            // A missing or zero-length buffer yields null instead of an exception, so an empty
            // response body decodes to no object.
            if (buffer == null || buffer.Length == 0) return null;
            return Decoders.Decode<TResponse>(buffer.AttachByteBuffer());
        }
    }
}
