/*
 * A resolved route: host, service group, API endpoint, socket endpoint and region, all readonly.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Routing
{
    public class QueryRouteResponse
    {
        public readonly string host;
        public readonly string serviceGroup;
        public readonly string apiEndpoint;
        public readonly string socketEndpoint;
        public readonly string region;

        public QueryRouteResponse(string host, string serviceGroup, string apiEndpoint, string socketEndpoint, string region)
        {
            this.host = host;
            this.serviceGroup = serviceGroup;
            this.apiEndpoint = apiEndpoint;
            this.socketEndpoint = socketEndpoint;
            this.region = region;
        }

        public override string ToString()
        {
            // A null host, endpoint or service group prints as <null>, but a null region prints as
            // empty text. The output order is host, api, wss, service group, region, which differs
            // from the field order.
            return $"host: {host ?? "<null>"}, api: {apiEndpoint ?? "<null>"}, wss: {socketEndpoint ?? "<null>"}, service group: {serviceGroup ?? "<null>"}, region: {region}";
        }
    }
}
