/*
 * Carries a key and replacement bytes with no expected version, unlike DataStoreSaveRequest.
 */
using ClientNetworking.Models.User;
using Newtonsoft.Json;

namespace ClientNetworking.Models.User
{
    public class DataStoreOverwriteRequest
    {
        public readonly string key;
        public readonly byte[] data;

        public DataStoreOverwriteRequest(string key, byte[] data)
        {
            this.key = key;
            this.data = data;
        }
    }
}
