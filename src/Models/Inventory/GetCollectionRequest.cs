/*
 * Names, by id, the collection to fetch; the id is fixed at construction.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class GetCollectionRequest
    {
        public readonly string collectionId;

        public GetCollectionRequest(string collectionId)
        {
            this.collectionId = collectionId;
        }
    }
}
