/*
 * Summary of one collection: id, name, metadata and server authoritative metadata.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class CollectionInfo
    {
        public string collectionId;
        public string name;
        public string metadata;
        public string serverAuthoritativeMetadata;
    }
}
