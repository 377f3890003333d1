/*
 * Serializes inventory collection requests into FlatBuffers messages, with one encoder per request
 * kind. Each encoder takes a caller-supplied FlatBufferBuilder and writes every string, nested
 * item and vector first. It then creates the root table from those offsets and calls Finish,
 * leaving the completed message in the builder. That order matters because a table can only refer
 * to offsets that already exist in the builder, and a string cannot be created while a table is
 * being built. No state is kept between calls.
 */
using ClientNetworking.Models.Inventory;
using com.daldedor.studio.contracts.client_inventory;
using Google.FlatBuffers;
using CreateCollectionRequest = ClientNetworking.Models.Inventory.CreateCollectionRequest;
using UpdateCollectionRequest = ClientNetworking.Models.Inventory.UpdateCollectionRequest;
using GetCollectionRequest = ClientNetworking.Models.Inventory.GetCollectionRequest;
using DeleteCollectionRequest = ClientNetworking.Models.Inventory.DeleteCollectionRequest;
using ListUpdatedCollectionsRequest = ClientNetworking.Models.Inventory.ListUpdatedCollectionsRequest;

namespace ClientNetworking.Flatbuffers
{
    internal static class Collections
    {
        /// <summary>
        /// Encodes a create request in this order: the name and metadata strings, one PlayerItem
        /// per request item in list order, then the items vector and the root table. With two items
        /// the array holds two offsets, and index 0 of the vector is request.items[0].
        /// </summary>
        internal static void EncodeCreateCollectionRequest(
            FlatBufferBuilder builder,
            CreateCollectionRequest request)
        {
            var nameOffset = builder.CreateString(request.name);
            var metadataOffset = builder.CreateString(request.metadata);
            var itemOffsets = new Offset<com.daldedor.studio.contracts.client_models.PlayerItem>[request.items.Count];
            // Items are written one at a time and their offsets collected, because a vector of
            // tables can only be made from offsets that are already finished.
            for (var i = 0; i < request.items.Count; i++)
            {
                var item = request.items[i];
                itemOffsets[i] = com.daldedor.studio.contracts.client_models.PlayerItem.CreatePlayerItem(
                    builder,
                    item.hi,
                    item.lo,
                    item.count);
            }
            var itemsOffset = global::com.daldedor.studio.contracts.client_inventory.CreateCollectionRequest.CreateItemsVector(builder, itemOffsets);
            var offset = global::com.daldedor.studio.contracts.client_inventory.CreateCollectionRequest.CreateCreateCollectionRequest(
                builder,
                nameOffset,
                itemsOffset,
                metadataOffset);
            // Finish records this table as the root, so a reader's GetRootAs call starts from it.
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Uses the same layout as the create encoder, with the collection id string added first.
        /// All three strings and every item are written before the update table is started.
        /// </summary>
        internal static void EncodeUpdateCollectionRequest(
            FlatBufferBuilder builder,
            UpdateCollectionRequest request)
        {
            var collectionIdOffset = builder.CreateString(request.collectionId);
            var nameOffset = builder.CreateString(request.name);
            var metadataOffset = builder.CreateString(request.metadata);
            var itemOffsets = new Offset<com.daldedor.studio.contracts.client_models.PlayerItem>[request.items.Count];
            for (var i = 0; i < request.items.Count; i++)
            {
                var item = request.items[i];
                itemOffsets[i] = com.daldedor.studio.contracts.client_models.PlayerItem.CreatePlayerItem(
                    builder,
                    item.hi,
                    item.lo,
                    item.count);
            }
            var itemsOffset = global::com.daldedor.studio.contracts.client_inventory.CreateCollectionRequest.CreateItemsVector(builder, itemOffsets);
            var offset = global::com.daldedor.studio.contracts.client_inventory.UpdateCollectionRequest.CreateUpdateCollectionRequest(
                builder,
                collectionIdOffset,
                nameOffset,
                itemsOffset,
                metadataOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Writes a table that holds only the collection id string.
        /// </summary>
        internal static void EncodeGetCollectionRequest(
            FlatBufferBuilder builder,
            GetCollectionRequest request)
        {
            var collectionIdOffset = builder.CreateString(request.collectionId);
            var offset = global::com.daldedor.studio.contracts.client_inventory.GetCollectionRequest.CreateGetCollectionRequest(
                builder,
                collectionIdOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Turns collectionIds into string offsets through the CreateStrings helper, then wraps
        /// them in a vector and a BatchCollectionRequest root table.
        /// </summary>
        internal static void EncodeBatchCollectionsRequest(FlatBufferBuilder builder, BatchCollectionsRequest request)
        {
            var collectionIdsOffset = builder.CreateStrings(
                request.collectionIds,
                "Collection id cannot be null");
            var vectorOffset = BatchCollectionRequest.CreateCollectionIdsVector(
                builder,
                collectionIdsOffset);
            var offset = BatchCollectionRequest.CreateBatchCollectionRequest(builder, vectorOffset);
            builder.Finish(offset.Value);
        }

        internal static void EncodeDeleteCollectionRequest(FlatBufferBuilder builder, DeleteCollectionRequest request)
        {
            var collectionIdOffset = builder.CreateString(request.collectionId);
            var offset = global::com.daldedor.studio.contracts.client_inventory.DeleteCollectionRequest.CreateDeleteCollectionRequest(
                builder,
                collectionIdOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Flattens the id-to-version map into a vector of key/value tables, one per entry, in the
        /// map's enumeration order. A map with two entries gives a two-element vector, and each
        /// element holds a key string offset and the version value.
        /// </summary>
        internal static void EncodeListUpdatedCollectionsRequest(FlatBufferBuilder builder, ListUpdatedCollectionsRequest request)
        {
            // Create each key-value pair
            var mapOffsets = new Offset<ListUpdatedCollectionsRequest_collectionIdsAndVersions>[request.collectionIdsAndVersions.Count];
            // Tracks the array position, since foreach gives none. The array is sized from Count,
            // so each map entry fills exactly one slot.
            var i = 0;
            foreach (var kvp in request.collectionIdsAndVersions)
            {
                // The key string has to exist before the pair table that points to it is created.
                var keyOffset = builder.CreateString(kvp.Key);
                mapOffsets[i++] = ListUpdatedCollectionsRequest_collectionIdsAndVersions.CreateListUpdatedCollectionsRequest_collectionIdsAndVersions(
                    builder,
                    keyOffset,
                    kvp.Value);
            }

            // Create the vector from the map offsets
            var vectorOffset = global::com.daldedor.studio.contracts.client_inventory.ListUpdatedCollectionsRequest.CreateCollectionIdsAndVersionsVector(builder, mapOffsets);

            // Create the final request table
            var offset = global::com.daldedor.studio.contracts.client_inventory.ListUpdatedCollectionsRequest.CreateListUpdatedCollectionsRequest(
                builder,
                vectorOffset);
            builder.Finish(offset.Value);
        }
    }
}
