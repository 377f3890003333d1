// Stand-in backend: the fixed things it reads from standin-data.json.
using System.Collections.Generic;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Leaderboard;
using ClientNetworking.Models.Migration;

namespace StandInBackend
{
    internal class Data
    {
        public List<ShopOfferingInfo> offerings;
        public Dictionary<string, Dictionary<string, long>> prices;
        public Dictionary<string, Coupon> coupons;
        public Dictionary<string, ConfigDocumentGetResponse> configDocuments;
        public List<string> clientVersions;
        public Dictionary<string, string> versionAliases;
        public Dictionary<string, GetProgressionResponse> progressions;
        public Dictionary<string, List<LeaderboardEntry>> leaderboards;
        public Dictionary<string, string> profile;
        public MigrationGrants migration;

        public class Coupon
        {
            public string productId;
            public List<CountedItem> items = new();
            public Dictionary<string, long> currency = new();
        }

        public class MigrationGrants
        {
            public List<TCGOMigrationGrantedItem> items;
            public List<TCGOMigrationGrantedCurrency> currency;
        }
    }
}
