/*
 * Names a target key, a map from string keys to lists of additional keys, and a context byte
 * array. The constructor stores all three as given.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Query
{
    public class ProfileQueryRequest
    {
        public string targetKey;
        public Dictionary<string, List<string>> additionalKeys;
        public byte[] context;

        public ProfileQueryRequest(string targetKey, Dictionary<string, List<string>> additionalKeys, byte[] context)
        {
            this.targetKey = targetKey;
            this.context = context;
            this.additionalKeys = additionalKeys;
        }

    }
}
