/*
 * An owner together with its list of profile key-value entries.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Profile
{
    public class ProfileDataGetResponse
    {
        public string owner;
        public List<ProfileKeyValue> profile;
    }
}
