/*
 * Names a deployment stage and picks a route from a routing response.
 */
using System;
using ClientNetworking.Models.Routing;

namespace ClientNetworking
{
    public interface IStage
    {
        String Name { get; }
        IRoute GlobalRoute { get; }
        IRoute RouteForResponse(QueryRouteResponse routes);
    }
}
