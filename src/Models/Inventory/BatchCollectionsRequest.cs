/*
 * Lists the collection ids to fetch in one call.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class BatchCollectionsRequest
    {
        public readonly List<string> collectionIds;

        public BatchCollectionsRequest(IList<string> collectionIds)
        {
            // Copies the ids, so later changes to the caller's list don't reach this request.
            this.collectionIds = new List<string>(collectionIds);
        }
    }
}
