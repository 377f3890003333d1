/*
 * Carries a key, the new bytes, and the version the caller expects the stored item to have.
 */
using ClientNetworking.Models.User;
using Newtonsoft.Json;

namespace ClientNetworking.Models.User
{
    public class DataStoreSaveRequest
    {
        public readonly string key;
        public readonly byte[] data;
        public readonly long expectedVersion;

        public DataStoreSaveRequest(string key, byte[] data, long expectedVersion)
        {
            this.key = key;
            this.data = data;
            this.expectedVersion = expectedVersion;
        }
    }
}
