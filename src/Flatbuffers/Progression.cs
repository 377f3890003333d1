/*
 * Encodes a request for a list of progression ids and decodes either a single progression response
 * or a batch of them. Both decoders go through ConvertProgressionResponse, so a progression is
 * read the same way whether it arrives alone or inside a batch. Each progression's metadata vector
 * of key/value pairs becomes a dictionary.
 */
using System.Collections.Generic;
using Google.FlatBuffers;
using ClientNetworking.Models.Inventory;

namespace ClientNetworking.Flatbuffers
{
    internal static class Progression
    {
        internal static void EncodeGetProgressionsRequest(FlatBufferBuilder builder, GetProgressionsRequest request)
        {
            // The ids become string offsets and then a vector, and both must exist before the
            // request table is created.
            var progressionIdOffsets = builder.CreateStrings(request.ProgressionIds, "Progression ID cannot be null");
            var progressionIdsOffset = com.daldedor.studio.contracts.client_inventory.GetProgressionsRequest.CreateProgressionIdsVector(builder, progressionIdOffsets);

            var requestOffset = com.daldedor.studio.contracts.client_inventory.GetProgressionsRequest.CreateGetProgressionsRequest(
                builder, progressionIdsOffset);

            builder.Finish(requestOffset.Value);
        }

        internal static GetProgressionResponse DecodeGetProgressionResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_inventory.GetProgressionResponse.GetRootAsGetProgressionResponse(bytes);
            return ConvertProgressionResponse(response);
        }

        internal static GetProgressionsResponse DecodeGetProgressionsResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_inventory.GetProgressionsResponse.GetRootAsGetProgressionsResponse(bytes);

            var progressionResponses = new GetProgressionsResponse();

            // Each element of the batch is mapped by the same converter that
            // DecodeGetProgressionResponse uses for a single response.
            progressionResponses.ProgressionResponses = Decoding.ConvertList(
                response.ProgressionResponsesLength,
                response.ProgressionResponses,
                ConvertProgressionResponse);

            return progressionResponses;
        }

        private static GetProgressionResponse ConvertProgressionResponse(com.daldedor.studio.contracts.client_inventory.GetProgressionResponse gpr)
        {
            // A new dictionary is created for every response, so a progression with no metadata
            // gets an empty one rather than null.
            Dictionary<string, string> progressionMeta = new Dictionary<string, string>();
            int arrayLength = gpr.ProgressionMetaLength;

            if (arrayLength > 0)
            {
                for (int i = 0; i < arrayLength; i++)
                {
                    var kvp = gpr.ProgressionMeta(i).Value;
                    // Dictionary.Add throws on a repeated key, so metadata holding (a,1) then
                    // (a,2) fails the whole decode instead of keeping one value. A null key also
                    // throws.
                    progressionMeta.Add(kvp.Key, kvp.Value);
                }
            }

            return new GetProgressionResponse
            {
                ProgressionId = gpr.ProgressionId,
                ProgressionStatus = gpr.ProgressionStatus,
                ProgressionMeta = progressionMeta
            };
        }
    }
}
