/*
 * Describes one routed endpoint: its region, its service group, and how WebSocket and API URLs are
 * formed.
 */
using System;
using ClientNetworking.Models.Routing;

namespace ClientNetworking
{
    public interface IRoute
    {
        bool IsGlobal { get; }
        string Region { get; }
        string ServiceGroup { get; }
        Uri WebsocketUrl { get; }
        /// <summary>
        /// Builds the full API URL for the given api name on this route.
        /// </summary>
        Uri ApiUrl(string api);

        void SetServiceGroup(string serviceGroup);
    }
}
