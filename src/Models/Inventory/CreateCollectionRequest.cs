/*
 * Carries the name, items and optional metadata for a new collection. Metadata defaults to null,
 * and the items list is stored by reference.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class CreateCollectionRequest
    {
        public readonly string name;

        public readonly List<CountedItem> items;

        public readonly string metadata;

        public CreateCollectionRequest(string name, List<CountedItem> items, string metadata = null)
        {
            this.name = name;
            this.items = items;
            this.metadata = metadata;
        }
    }
}
