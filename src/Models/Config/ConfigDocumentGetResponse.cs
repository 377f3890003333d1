/*
 * One returned document: its id, a revision string, and values keyed by string.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Config
{
    public class ConfigDocumentGetResponse
    {
        public string id;
        public string revision;
        public Dictionary<string, ConfigDocumentResponseValue> data;
    }


}
