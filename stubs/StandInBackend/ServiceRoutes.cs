// Stand-in backend: commerce, inventory, config, migration, profile, leaderboard, query and user data endpoints.
using System.Collections.Generic;
using System.Linq;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Query;
using Google.FlatBuffers;
using Newtonsoft.Json.Linq;
using C = com.daldedor.studio.contracts;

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
            W<QueryMessage>((b, r) => C.client_gameserver.QueryMessage.CreateQueryMessage(b, b.S(r.queryId), b.Bytes(r.message), Collections(b, r.collections)).Value);
        }

        private static Offset<C.client_models.PlayerItem> Item(FlatBufferBuilder b, PlayerItem item) => C.client_models.PlayerItem.CreatePlayerItem(b, item.hi, item.lo, item.count);

        private static VectorOffset Collections(FlatBufferBuilder b, IEnumerable<PlayerCollection> collections) =>
            C.client_gameserver.QueryMessage.CreateCollectionsVector(b, b.Tables(collections, (b2, c) => C.client_models.PlayerCollection.CreatePlayerCollection(b2,
                b2.S(c.id), b2.S(c.name), C.client_models.PlayerCollection.CreateItemsVector(b2, b2.Tables(c.items, Item)), b2.S(c.metadata), b2.S(c.serverAuthoritativeMetadata), c.version)));
    }
}
