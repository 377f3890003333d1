/*
 * Holds a single collection id, bound to JSON by field name.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class CollectionResponse
    {
        public string collectionId;
    }
}
