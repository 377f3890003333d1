/*
 * Names the key of the data store item to read.
 */
using ClientNetworking.Models.User;
using Newtonsoft.Json;

namespace ClientNetworking.Models.User
{
    public class DataStoreGetRequest
    {
        public readonly string key;

        public DataStoreGetRequest(string key)
        {
            this.key = key;
        }
    }
}
