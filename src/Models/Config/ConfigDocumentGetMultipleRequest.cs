/*
 * Batches several document requests. The constructor copies the sequence into a new list, so later
 * changes to the source are not seen, and a null sequence throws ArgumentNullException.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Config
{
    public class ConfigDocumentGetMultipleRequest
    {
        public readonly List<ConfigDocumentGetRequest> requests;

        public ConfigDocumentGetMultipleRequest(IEnumerable<ConfigDocumentGetRequest> docRequests)
        {
            this.requests = new List<ConfigDocumentGetRequest>(docRequests);
        }
    }

}
