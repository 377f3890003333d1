// Stand-in backend: commerce, inventory, config, migration, profile, leaderboard, query and user data endpoints.
using Newtonsoft.Json.Linq;

namespace StandInBackend
{
    public sealed partial class StandInServer
    {
        private void AddServiceRoutes()
        {
        }

        private object ServiceControl(string name, JObject body) => SocketControl(name, body);
    }

    internal static partial class Wire
    {
        private static void ServiceWire()
        {
        }
    }
}
