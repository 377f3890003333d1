/*
 * Chooses one of two shared codecs, a FlatBuffers one or a JSON one. Callers can pick by a
 * response's media type string or by a SerializationFormat value. The static fields are the only
 * state and are created once.
 */
using System;
using System.Net.Http.Headers;
using System.Collections.Generic;
using ClientNetworking.Models;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Codecs
{
    internal static class CodecUtil
    {
        private static readonly ICodec FlatBuffers = new FlatbuffersCodec();
        private static readonly ICodec Json = new JsonCodec();

        /// <summary>
        /// Static fields initialize in textual order, so this map must stay below FlatBuffers and
        /// Json or it would store nulls. Keys are each codec's bare MediaType, matched
        /// case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, ICodec> Codecs = new Dictionary<string, ICodec>{
            { FlatBuffers.GetMediaType().MediaType, FlatBuffers },
            { Json.GetMediaType().MediaType, Json }
        };

        /// <summary>
        /// An unregistered type throws KeyNotFoundException from the indexer, so callers should
        /// check IsSupportedMediaType first.
        /// </summary>
        private static ICodec ForMediaType(string mediaType)
        {
            return Codecs[mediaType];
        }

        public static bool IsSupportedMediaType(string mediaType)
        {
            return Codecs.ContainsKey(mediaType);
        }

        public static TResponse Deserialize<TResponse>(string mediaType, ReusableBuffer receiveBuffer) where TResponse : class
        {
            return ForMediaType(mediaType).Deserialize<TResponse>(receiveBuffer);
        }

        public static ICodec Codec(SerializationFormat format)
        {
            switch (format)
            {
                case SerializationFormat.FlatBuffers:
                    return FlatBuffers;
                case SerializationFormat.JSON:
                    return Json;
                default:
                    // Any enum value other than the two handled here is rejected rather than
                    // falling back to a default codec.
                    throw new ArgumentOutOfRangeException("format", format, "unknown serialization format");
            }
        }
    }
}
