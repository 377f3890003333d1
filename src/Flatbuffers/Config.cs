/*
 * Encodes config document requests into FlatBuffers and decodes the responses into model objects.
 * The single-document and multi-document encoders use the same id and ifNewerThan layout; the
 * multi variant wraps one request table per entry in a vector. When decoding, the private
 * table-level decoder converts one document. It is called directly for a single response and once
 * per entry for a multi-document response, so both paths build documents the same way. Empty maps
 * come back as null rather than as empty dictionaries.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Config;
using com.daldedor.studio.contracts.client_config;
using Google.FlatBuffers;
using ConfigDocumentResponseValue = ClientNetworking.Models.Config.ConfigDocumentResponseValue;
using ListClientVersionsResponse = ClientNetworking.Models.Config.ListClientVersionsResponse;

namespace ClientNetworking.Flatbuffers
{
    internal static class Config
    {
        /// <summary>
        /// Both strings are created before the request table, because the table can only refer to
        /// offsets that already exist.
        /// </summary>
        internal static void EncodeConfigDocumentGetRequest(FlatBufferBuilder builder, ConfigDocumentGetRequest request)
        {
            var idOffset = builder.CreateString(request.id);
            var ifNewerThanOffset = builder.CreateString(request.ifNewerThan);
            var offset = global::com.daldedor.studio.contracts.client_config.GetConfigDocumentRequest
                .CreateGetConfigDocumentRequest(
                    builder,
                    idOffset,
                    ifNewerThanOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Builds one GetConfigDocumentRequest table per entry in list order, creating that entry's
        /// two strings just before it. It then wraps the tables in a vector and adds the root table
        /// around it.
        /// </summary>
        internal static void EncodeConfigDocumentGetMultipleRequest(FlatBufferBuilder builder, ConfigDocumentGetMultipleRequest request)
        {
            var requestsOffset = new Offset<GetConfigDocumentRequest>[request.requests.Count];
            for (var i = 0; i < request.requests.Count; i++)
            {
                var r = request.requests[i];
                var idOffset = builder.CreateString(r.id);
                var ifNewerThanOffset = builder.CreateString(r.ifNewerThan);
                requestsOffset[i] = GetConfigDocumentRequest.CreateGetConfigDocumentRequest(
                    builder,
                    idOffset,
                    ifNewerThanOffset);
            }
            var vector = GetConfigDocumentsRequest.CreateRequestsVector(builder, requestsOffset);
            var offset = GetConfigDocumentsRequest.CreateGetConfigDocumentsRequest(builder, vector);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Converts one document table. When the data map is empty, data stays null, so callers
        /// must check for null rather than for zero entries. An entry's value is null when the wire
        /// value is absent; otherwise its content type, string content and binary content are
        /// copied.
        /// </summary>
        private static ConfigDocumentGetResponse DecodeConfigDocumentGetResponse(GetConfigDocumentResponse table)
        {
            Dictionary<string, ConfigDocumentResponseValue> data = null;

            var count = table.DataLength;
            if (count > 0)
            {
                data = new Dictionary<string, ConfigDocumentResponseValue>();
                // Dictionary.Add throws ArgumentException when the wire map repeats a key, so a
                // duplicate key fails the whole decode instead of overwriting the earlier value.
                for (var i = 0; i < count; i++)
                {
                    var item = table.Data(i).Value;
                    var key = item.Key;
                    ConfigDocumentResponseValue value = null;
                    if (item.Value.HasValue)
                    {
                        var responseValue = item.Value.Value;
                        value = new ConfigDocumentResponseValue
                        {
                            contentType = responseValue.ContentType,
                            contentString = responseValue.ContentString,
                            contentBinary = responseValue.GetContentBinaryArray()
                        };
                    }
                    data.Add(key, value);
                }
            }

            var result = new ConfigDocumentGetResponse
            {
                id = table.Id,
                revision = table.Revision,
                data = data
            };
            return result;
        }

        /// <summary>
        /// Reads the root table from the buffer and passes it to the table-level overload.
        /// </summary>
        internal static ConfigDocumentGetResponse DecodeConfigDocumentGetResponse(ByteBuffer bytes)
        {
            var table = GetConfigDocumentResponse.GetRootAsGetConfigDocumentResponse(bytes);
            return DecodeConfigDocumentGetResponse(table);
        }

        /// <summary>
        /// Decodes a map of documents by key. An empty map gives a null documents field, an absent
        /// value gives a null entry, and a repeated key makes Add throw, just as with the data map.
        /// </summary>
        internal static ConfigDocumentGetMultipleResponse DecodeConfigDocumentGetMultipleResponse(ByteBuffer bytes)
        {
            var table = GetConfigDocumentsResponse.GetRootAsGetConfigDocumentsResponse(bytes);
            Dictionary<string, ConfigDocumentGetResponse> documents = null;

            var count = table.DocumentsLength;
            if (count > 0)
            {
                documents = new Dictionary<string, ConfigDocumentGetResponse>();
                for (var i = 0; i < count; i++)
                {
                    var item = table.Documents(i).Value;
                    var key = item.Key;
                    ConfigDocumentGetResponse value = null;
                    if (item.Value.HasValue)
                    {
                        value = DecodeConfigDocumentGetResponse(item.Value.Value);
                    }
                    documents.Add(key, value);
                }
            }

            return new ConfigDocumentGetMultipleResponse
            {
                documents = documents
            };
        }

        /// <summary>
        /// Converts the version id list with ConvertStringList and the alias map with
        /// ConvertMapStringString.
        /// </summary>
        internal static ListClientVersionsResponse DecodeListClientVersionsResponse(ByteBuffer bytes)
        {
            var response = global::com.daldedor.studio.contracts.client_config.ListClientVersionsResponse
                .GetRootAsListClientVersionsResponse(bytes);
            return new ListClientVersionsResponse(
                response.ClientVersionIdsLength.ConvertStringList(response.ClientVersionIds),
                response.AliasesLength.ConvertMapStringString(response.Aliases));
        }
    }
}
