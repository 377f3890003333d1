/*
 * Asks for selected profile keys of one owner; the key list is stored by reference.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Profile
{
    public class ProfileDataGetRequest
    {
        public readonly string owner;
        public readonly List<string> keys;

        public ProfileDataGetRequest(string owner, List<string> keys)
        {
            this.owner = owner;
            this.keys = keys;
        }
    }
}
