/*
 * Decodes inventory and wallet replies from FlatBuffers buffers into client models; no encoding
 * happens here. Each decoder reads a root table and hands its vectors to Decoding.ConvertList
 * together with a per-element converter. The converters are ReadCurrencyStackInfo for currency
 * stacks, ToCountedItem for player items, and inline lambdas for collections.
 * DecodeCollectionDetailsResponse nests one ConvertList call inside another. It produces the same
 * GetCollectionResponse shape that DecodeGetCollectionResponse builds when a single collection is
 * the root.
 */
using ClientNetworking.Models;
using ClientNetworking.Models.Inventory;
using Google.FlatBuffers;
using ClientNetworking.Models.Commerce;

namespace ClientNetworking.Flatbuffers
{
    internal static class Inventory
    {
        /// <summary>
        /// Only Name and Quantity come from the wire struct. The first and third constructor
        /// arguments are fixed at zero, so whatever model fields they set carry no server data.
        /// </summary>
        private static Models.Commerce.CurrencyStackInfo ReadCurrencyStackInfo(com.daldedor.studio.contracts.client_commerce.CurrencyStackInfo cs)
        {
            return new Models.Commerce.CurrencyStackInfo(0, cs.Name, 0, cs.Quantity);
        }

        /// <summary>
        /// Converts the currency stacks with ReadCurrencyStackInfo and passes the reply's version
        /// after the list.
        /// </summary>
        internal static GetWalletResponse DecodeGetWalletResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_commerce.GetWalletResponse.GetRootAsGetWalletResponse(bytes);
            return new GetWalletResponse(
                    Decoding.ConvertList(
                        response.CurrencyStacksLength,
                        new Decoding.Accessor<com.daldedor.studio.contracts.client_commerce.CurrencyStackInfo>(response.CurrencyStacks),
                        ReadCurrencyStackInfo),
                        response.Version
                );
        }

        /// <summary>
        /// Each element copies the name, id and both metadata fields. Item lists are not part of
        /// this reply; they come from DecodeCollectionDetailsResponse or
        /// DecodeGetCollectionResponse.
        /// </summary>
        internal static ListCollectionsResponse DecodeListCollectionsResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_inventory.ListCollectionsResponse.GetRootAsListCollectionsResponse(bytes);
            var collections = Decoding.ConvertList(
                response.CollectionsLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_inventory.CollectionInfo>(response.Collections),
                (info) => new Models.Inventory.CollectionInfo()
                {
                    name = info.Name,
                    collectionId = info.CollectionId,
                    metadata = info.Metadata,
                    serverAuthoritativeMetadata = info.ServerAuthoritativeMetadata
                });
            return new ListCollectionsResponse
            {
                collections = collections
            };
        }

        /// <summary>
        /// For each PlayerCollection, the inner lambda converts the item vector first and then
        /// wraps it with the collection's name, id, metadata, version and server-side metadata.
        /// Each outer element therefore runs a full inner conversion over that collection's items.
        /// </summary>
        internal static CollectionDetailsResponse DecodeCollectionDetailsResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_inventory.CollectionDetailsResponse.GetRootAsCollectionDetailsResponse(bytes);
            var collections = Decoding.ConvertList(
                response.CollectionsLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerCollection>(response.Collections),
                (collection) => {
                    var countedItems = Decoding.ConvertList(
                        collection.ItemsLength,
                        new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerItem>(collection.Items),
                        ToCountedItem
                    );
                    return new GetCollectionResponse()
                    {
                        name = collection.Name,
                        collectionId = collection.Id,
                        metadata = collection.Metadata,
                        items = countedItems,
                        version = collection.Version,
                        serverAuthoritativeMetadata = collection.ServerAuthoritativeMetadata
                    };
                }
            );
            return new CollectionDetailsResponse()
            {
                collections = collections
            };
        }

        /// <summary>
        /// Fills the model field by field: items through ToCountedItem, the version scalar, then
        /// currencies through ReadCurrencyStackInfo. Currency entries here therefore also get the
        /// zero-filled constructor arguments.
        /// </summary>
        internal static GetInventoryResponse DecodeGetInventoryResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_inventory.GetInventoryResponse.GetRootAsGetInventoryResponse(bytes);
            GetInventoryResponse responseM = new GetInventoryResponse();
            responseM.items = Decoding.ConvertList(
                response.ItemsLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerItem>(response.Items),
                ToCountedItem
            );
            responseM.version = response.Version;
            responseM.currencies = Decoding.ConvertList(
                response.CurrenciesLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_commerce.CurrencyStackInfo>(response.Currencies),
                ReadCurrencyStackInfo);
            return responseM;
        }

        /// <summary>
        /// Parses a bare PlayerCollection as the buffer root. It applies the same field mapping as
        /// the per-collection lambda in DecodeCollectionDetailsResponse.
        /// </summary>
        internal static GetCollectionResponse DecodeGetCollectionResponse(ByteBuffer bytes)
        {
            var collection = com.daldedor.studio.contracts.client_models.PlayerCollection.GetRootAsPlayerCollection(bytes);
            var items = Decoding.ConvertList(
                collection.ItemsLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerItem>(collection.Items),
                ToCountedItem
            );
            return new GetCollectionResponse
            {
                collectionId = collection.Id,
                name = collection.Name,
                items = items,
                metadata = collection.Metadata,
                serverAuthoritativeMetadata = collection.ServerAuthoritativeMetadata,
                version = collection.Version
            };
        }


        /// <summary>
        /// Reads only the collection id from the reply.
        /// </summary>
        internal static CollectionResponse DecodeCollectionResponse(ByteBuffer bytes)
        {
            var collectionResponse = com.daldedor.studio.contracts.client_inventory.CollectionResponse.GetRootAsCollectionResponse(bytes);
            CollectionResponse response = new CollectionResponse
            {
                collectionId = collectionResponse.CollectionId
            };
            return response;
        }

        /// <summary>
        /// Passes Hi, Lo and Count to the CountedItem constructor in that order. Every item decoder
        /// in this file uses it, so changing it changes all of them.
        /// </summary>
        private static CountedItem ToCountedItem(com.daldedor.studio.contracts.client_models.PlayerItem i)
        {
            return new CountedItem(i.Hi, i.Lo, i.Count);
        }
    }
}
