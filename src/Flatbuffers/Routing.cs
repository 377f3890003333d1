/*
 * Encodes a route lookup keyed by a client type access key, and decodes the reply into a
 * QueryRouteResponse carrying route, service group, API and socket endpoints, and region.
 */
using Google.FlatBuffers;
using ClientNetworking.Models.Routing;

namespace ClientNetworking.Flatbuffers
{
    internal static class Routing
    {
        internal static void EncodeQueryRouteRequest(FlatBufferBuilder builder, QueryRouteRequest request)
        {
            // The key string is created before the table, as FlatBuffers requires.
            var clientTypeAccessKeyOffset = builder.CreateString(request.clientTypeAccessKey);

            var QueryRouteRequestOffset = com.daldedor.studio.contracts.client_routing.QueryRouteRequest.CreateQueryRouteRequest(builder, clientTypeAccessKeyOffset);

            builder.Finish(QueryRouteRequestOffset.Value);
        }

        internal static QueryRouteResponse DecodeQueryRouteResponse(ByteBuffer bytes)
        {
            var QueryRouteResponse = com.daldedor.studio.contracts.client_routing.QueryRouteResponse.GetRootAsQueryRouteResponse(bytes);

            // Fields are passed to the constructor in the order route, service group, API
            // endpoint, socket endpoint, region, and none of them is checked.
            return new QueryRouteResponse(
                QueryRouteResponse.Route,
                QueryRouteResponse.ServiceGroup,
                QueryRouteResponse.ApiEndpoint,
                QueryRouteResponse.SocketEndpoint,
                QueryRouteResponse.Region);
        }
    }
}
