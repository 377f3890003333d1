// Stand-in backend: what the stand-in keeps per account, in memory only.
using System.Collections.Generic;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Migration;
using ClientNetworking.Models.User;
using ClientNetworking.Models.WebSocket;

namespace StandInBackend
{
    internal class Account
    {
        public string Id, InstallationId, DeviceId, ClientVersion, ScreenName, Dat, Tof, Psn, PendingToken;
        public readonly List<EmitMetricsRequest> Metrics = new();
        public readonly List<SessionStart> SessionStarts = new();
        public readonly List<string> SessionUpdates = new();
        public SocketSession Socket;
        public bool HoldReceipts;
        public readonly Dictionary<string, long> Wallet = new();
        public int WalletVersion;
        public readonly List<CountedItem> Items = new();
        public long InventoryVersion;
        public readonly Dictionary<string, long> Acquired = new();
        public readonly HashSet<string> Viewed = new();
        public readonly Dictionary<string, PurchaseShopOfferingsResponse> Purchases = new();
        public readonly Dictionary<string, long> PurchaseCounts = new();
        public readonly HashSet<string> RedeemedCoupons = new();
        public readonly Dictionary<string, GetCollectionResponse> Collections = new();
        public TCGOMigrationStatus MigrationStatus = TCGOMigrationStatus.NOT_MIGRATED;
        public readonly List<string> MigrationInvoices = new();
        public readonly Dictionary<string, (byte[] data, long version)> UserData = new();
        public readonly Dictionary<string, string> Friends = new();
        public readonly HashSet<string> Blocked = new();
    }
}
