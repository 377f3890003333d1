/*
 * Maps each collection id to a version number. The caller's dictionary is kept by reference, not
 * copied.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class ListUpdatedCollectionsRequest
    {
        public readonly Dictionary<string, long> collectionIdsAndVersions;

        public ListUpdatedCollectionsRequest(Dictionary<string, long> collectionIdsAndVersions)
        {
            this.collectionIdsAndVersions = collectionIdsAndVersions;
        }
    }
}
