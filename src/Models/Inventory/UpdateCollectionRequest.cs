/*
 * Carries a collection id with a new name, an item list and optional metadata, which defaults to
 * null. All four fields are readonly, but the list is the caller's own and can still be changed.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class UpdateCollectionRequest
    {
        public readonly string collectionId;
        public readonly string name;
        public readonly List<CountedItem> items;
        public readonly string metadata;

        public UpdateCollectionRequest(string collectionId, string name, List<CountedItem> items, string metadata = null)
        {
            this.collectionId = collectionId;
            this.name = name;
            this.items = items;
            this.metadata = metadata;
        }
    }
}
