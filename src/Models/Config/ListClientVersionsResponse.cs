/*
 * Holds the client version ids and a string-to-string alias map. Both are readonly references to
 * the caller's collections, not copies, so their contents can still change.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Config
{
    public class ListClientVersionsResponse
    {
        public readonly List<string> ClientVersionIds;
        public readonly Dictionary<string, string> VersionAliases;

        public ListClientVersionsResponse(List<string> clientVersionIds, Dictionary<string, string> versionAliases)
        {
            ClientVersionIds = clientVersionIds;
            VersionAliases = versionAliases;
        }
    }
}
