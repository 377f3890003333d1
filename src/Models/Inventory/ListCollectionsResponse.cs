/*
 * Holds summary entries for a set of collections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class ListCollectionsResponse
    {
        public List<CollectionInfo> collections;
    }
}
