/*
 * Names, by id, the collection to delete; the id is fixed at construction.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class DeleteCollectionRequest
    {
        public readonly string collectionId;

        public DeleteCollectionRequest(string collectionId)
        {
            this.collectionId = collectionId;
        }
    }
}
