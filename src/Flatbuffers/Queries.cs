/*
 * Encodes a query request carrying an id and game context bytes, and decodes the query response
 * and the query message. Both decoded types carry player collections, which the private
 * ConvertPlayerCollection maps together with each collection's item vector. Byte payloads are
 * copied out of the buffer as arrays.
 */
using System;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Query;
using Google.FlatBuffers;

namespace ClientNetworking.Flatbuffers
{
    internal static class Queries
    {
        internal static void EncodeQueryRequest(FlatBufferBuilder builder, QueryRequest request)
        {
            // The context bytes and query id are written before the table. Here the context uses
            // CreateByteArray, not the OrNull helper other encoders use for context.
            var contextOffset = builder.CreateByteArray(request.gameContext);
            var queryIdOffset = builder.CreateString(request.queryId);

            var QueryRequestOffset = com.daldedor.studio.contracts.client_gameserver.QueryRequest.CreateQueryRequest(
                builder,
                queryIdOffset,
                contextOffset);

            builder.Finish(QueryRequestOffset.Value);
        }

        private static PlayerCollection ConvertPlayerCollection(com.daldedor.studio.contracts.client_models.PlayerCollection collection)
        {
            return new PlayerCollection(
                collection.Id,
                collection.Name,
                Decoding.ConvertList(collection.ItemsLength, collection.Items, arg => new PlayerItem(arg.Hi, arg.Lo, arg.Count)),
                collection.Metadata,
                collection.ServerAuthoritativeMetadata,
                collection.Version
            );
        }

        internal static QueryResponse DecodeQueryResponse(ByteBuffer bytes)
        {
            var queryResponse = com.daldedor.studio.contracts.client_gameserver.QueryResponse.GetRootAsQueryResponse(bytes);

            var response = new QueryResponse();

            // GetResultArray copies the result bytes out of the buffer, and their meaning is left
            // to the caller.
            response.result = queryResponse.GetResultArray();
            response.collections = Decoding.ConvertList(
                queryResponse.CollectionsLength,
                queryResponse.Collections,
                ConvertPlayerCollection);
            
            return response;
        }

        internal static QueryMessage DecodeQueryMessage(ByteBuffer bytes)
        {
            var queryMessage = com.daldedor.studio.contracts.client_gameserver.QueryMessage.GetRootAsQueryMessage(bytes);

            var response = new QueryMessage();

            // Unlike QueryResponse, this type also carries a queryId, the same field name the
            // request sends.
            response.message = queryMessage.GetMessageArray();
            response.queryId = queryMessage.QueryId;
            response.collections = Decoding.ConvertList(
                queryMessage.CollectionsLength,
                queryMessage.Collections,
                ConvertPlayerCollection);

            return response;
        }
    }
}
