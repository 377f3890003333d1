/*
 * Reports server build and engine details, a time-travel offset as a long, and a map from
 * dependency name to version.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.GameServer
{
    public class ServiceInfoResponse
    {
        public string image;
        public string commit;
        public string sdkVersion;
        public string engineSource;
        public string engineVersion;
        public long timeTravelOffset;
        public string engineAssemblyVersion;
        public Dictionary<string, string> dependencyVersions;
    }
}
