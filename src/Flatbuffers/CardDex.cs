/*
 * Encodes the request that reports a set of card ids as viewed, and decodes the two card-dex
 * replies into models. Encoding builds the id strings, then the vector, then the table, then calls
 * Finish on the caller's builder. Decoding reads the root table from a ByteBuffer.
 */
using System.Collections.Generic;
using ClientNetworking.Flatbuffers;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Inventory;
using Google.FlatBuffers;

namespace ClientNetworking.Flatbuffers
{
    static class CardDex
    {
        internal static void EncodeCardDexViewedRequest(FlatBufferBuilder builder, CardDexViewedRequest request)
        {
            var cardIdsOffsets = builder.CreateStrings(request.CardIds, "Card ID cannot be null");
            var cardIdsVector = com.daldedor.studio.contracts.client_commerce.CardDexViewedRequest.CreateCardIdsVector(builder, cardIdsOffsets);
            var cardDexViewedRequestOffset = com.daldedor.studio.contracts.client_commerce.CardDexViewedRequest.CreateCardDexViewedRequest(builder,cardIdsVector);
            builder.Finish(cardDexViewedRequestOffset.Value);
        }
        
        internal static CardDexResponse DecodeCardDexResponse(ByteBuffer bytes)
        {
            var fbResponse = com.daldedor.studio.contracts.client_commerce.CardDexResponse.GetRootAsCardDexResponse(bytes);
            // Records are keyed by CardId. A second record with the same id makes Dictionary.Add
            // throw ArgumentException, and a null id throws ArgumentNullException. No records
            // gives an empty dictionary, never null.
            var dictionary = new Dictionary<string, CardDexEntry>();
            for (int i = 0; i < fbResponse.CardRecordsLength; i++)
            {
                var cardDexEntry = fbResponse.CardRecords(i).Value;
                dictionary.Add(cardDexEntry.CardId, new CardDexEntry
                {
                    CardId = cardDexEntry.CardId,
                    Timestamp = cardDexEntry.Timestamp,
                    IsNew = cardDexEntry.IsNew
                });
            }
            return new CardDexResponse
            {
                CardIdToDataDictionary = dictionary
            };
        }
        
        internal static CardDexViewedResponse DecodeCardDexViewedResponse(ByteBuffer bytes)
        {
            var fbResponse = com.daldedor.studio.contracts.client_commerce.CardDexViewedResponse.GetRootAsCardDexViewedResponse(bytes);
            // The contract's SuccessCount is exposed under the model name UpdateCount.
            return new CardDexViewedResponse
            {
                UpdateCount = fbResponse.SuccessCount
            };
        }
    }
}
