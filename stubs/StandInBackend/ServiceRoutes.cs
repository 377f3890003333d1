// Stand-in backend: commerce, inventory, config, migration, profile, leaderboard, query and user data
// endpoints, one plain rule each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ClientNetworking;
using ClientNetworking.Models.Commerce;
using CouponRedeemData = ClientNetworking.Models.Commerce.Coupon.CouponRedeemData;
using CouponStatusData = ClientNetworking.Models.Commerce.Coupon.CouponStatusData;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Leaderboard;
using ClientNetworking.Models.Migration;
using ClientNetworking.Models.Profile;
using ClientNetworking.Models.Query;
using ClientNetworking.Models.User;
using Newtonsoft.Json.Linq;

namespace StandInBackend
{
    public sealed partial class StandInServer
    {
        private readonly Dictionary<string, string> _invoices = new();

        private void AddServiceRoutes()
        {
            const string commerce = "commerce/v1/external/";
            Route(commerce + "shop/offerings/active", _ => new GetActiveShopOfferingsResponse(_data.offerings));
            Route(commerce + "catalog/purchase", call => Purchase(call.Account, call.Read<PurchaseShopOfferingsRequest>()));
            Route(commerce + "shop/offerings/batch_purchase_counts", call => new BatchPurchaseCountsResponse(call.Read<BatchPurchaseCountsRequest>().shopOfferingIds
                .Select(id => new PurchaseCountInfo(call.Account.Id, id, call.Account.PurchaseCounts.GetValueOrDefault(id), Offering(id)?.limitCount ?? 0)).ToList()));
            Route(commerce + "invoice/getStatus", call => _invoices.TryGetValue(call.Read<GetInvoiceRequest>().invoiceId ?? "", out var status)
                ? new GetInvoiceStatusResponse(status) : throw new Fail(404, ErrorCodes.ResourceNotFound, "unknown invoice"));
            Route(commerce + "wallet/get", call => new GetWalletResponse(Currencies(call.Account), call.Account.WalletVersion));
            Route(commerce + "ccr/verify", call => new VerifyCouponsResponse
            {
                couponResults = call.Read<VerifyCouponsRequest>().couponCodes.Select(code => VerifyCoupon(call.Account, code)).ToList(),
            });
            Route(commerce + "ccr/redeem", call => new RedeemCouponsResponse
            {
                redeemCouponResults = call.Read<RedeemCouponsRequest>().couponCodes.Select(code => RedeemCoupon(call.Account, code)).ToList(),
            });
            Route(commerce + "inventory/get", call => new GetInventoryResponse
            {
                items = call.Account.Items, version = call.Account.InventoryVersion, currencies = Currencies(call.Account),
            });
            Route(commerce + "progressions/get", call => new GetProgressionsResponse
            {
                ProgressionResponses = call.Read<GetProgressionsRequest>().ProgressionIds.Where(_data.progressions.ContainsKey).Select(id => _data.progressions[id]).ToList(),
            });
            Route(commerce + "collections/create", call =>
            {
                var request = call.Read<CreateCollectionRequest>();
                var collection = new GetCollectionResponse { collectionId = NextId("collection"), name = request.name, items = request.items, metadata = request.metadata, version = 1 };
                call.Account.Collections[collection.collectionId] = collection;
                return new CollectionResponse { collectionId = collection.collectionId };
            });
            Route(commerce + "collections/update", call =>
            {
                var request = call.Read<UpdateCollectionRequest>();
                var collection = Collection(call.Account, request.collectionId);
                (collection.name, collection.items, collection.metadata) = (request.name, request.items, request.metadata);
                collection.version++;
                return new CollectionResponse { collectionId = collection.collectionId };
            });
            Route(commerce + "collections/get", call => Collection(call.Account, call.Read<GetCollectionRequest>().collectionId));
            Route(commerce + "collections/delete", call =>
            {
                var id = Collection(call.Account, call.Read<DeleteCollectionRequest>().collectionId).collectionId;
                call.Account.Collections.Remove(id);
                return new CollectionResponse { collectionId = id };
            });
            Route(commerce + "collections/list", call => new ListCollectionsResponse
            {
                collections = call.Account.Collections.Values.Select(c => new CollectionInfo { collectionId = c.collectionId, name = c.name, metadata = c.metadata }).ToList(),
            });
            Route(commerce + "collections/all", call => new CollectionDetailsResponse { collections = call.Account.Collections.Values.ToList() });
            Route(commerce + "collections/batch", call => new CollectionDetailsResponse
            {
                collections = call.Read<BatchCollectionsRequest>().collectionIds.Where(call.Account.Collections.ContainsKey).Select(id => call.Account.Collections[id]).ToList(),
            });
            Route(commerce + "collections/onlyUpdated", call =>
            {
                var known = call.Read<ListUpdatedCollectionsRequest>().collectionIdsAndVersions;
                return new CollectionDetailsResponse { collections = call.Account.Collections.Values.Where(c => known.GetValueOrDefault(c.collectionId) != c.version).ToList() };
            });
            Route(commerce + "carddex/getCardDexData", call => new CardDexResponse
            {
                CardIdToDataDictionary = call.Account.Acquired.ToDictionary(card => card.Key,
                    card => new CardDexEntry { CardId = card.Key, Timestamp = card.Value, IsNew = !call.Account.Viewed.Contains(card.Key) }),
            });
            Route(commerce + "carddex/setCardDexViewed", call => new CardDexViewedResponse
            {
                UpdateCount = call.Read<CardDexViewedRequest>().CardIds.Count(id => call.Account.Acquired.ContainsKey(id) && call.Account.Viewed.Add(id)),
            });
            Route(commerce + "tcgo/getStatus", call => new TCGOMigrationStatusResponse { status = call.Account.MigrationStatus, migrationInvoiceIds = call.Account.MigrationInvoices });
            Route(commerce + "tcgo/migrate", call => Migrate(call.Account, call.Read<TCGOMigrationRequest>().dryRun));

            const string config = "config/v1/external/";
            Route(config + "configdocument/get", call => Document(call.Read<ConfigDocumentGetRequest>()) ?? throw new Fail(404, ErrorCodes.ConfigDocumentNotFound, "unknown document"));
            Route(config + "configdocument/getMultiple", call =>
            {
                var requests = call.Json ? JObject.Parse(Encoding.UTF8.GetString(call.Body))["requests"].ToObject<List<ConfigDocumentGetRequest>>() : call.Read<ConfigDocumentGetMultipleRequest>().requests;
                return new ConfigDocumentGetMultipleResponse { documents = requests.Select(Document).Where(d => d != null).ToDictionary(d => d.id) };
            });
            Route(config + "clientversions/list", _ => new ListClientVersionsResponse(_data.clientVersions, _data.versionAliases));

            const string user = "user/v1/external/";
            Route(user + "data/get", call =>
            {
                var key = call.Read<DataStoreGetRequest>().key;
                return call.Account.UserData.TryGetValue(key, out var item)
                    ? new DataStoreGetResponse { key = key, data = item.data, version = item.version }
                    : throw new Fail(404, ErrorCodes.UserUnknownKey, "unknown key " + key);
            });
            Route(user + "data/save", call =>
            {
                var request = call.Read<DataStoreSaveRequest>();
                var stored = call.Account.UserData.GetValueOrDefault(request.key).version;
                if (stored != request.expectedVersion) throw new Fail(409, ErrorCodes.UserKeyVersionConflict, $"version is {stored}, not {request.expectedVersion}");
                return SaveUserData(call.Account, request.key, request.data);
            });
            Route(user + "data/overwrite", call =>
            {
                var request = call.Read<DataStoreOverwriteRequest>();
                return SaveUserData(call.Account, request.key, request.data);
            });
            Route(user + "profile/get", call =>
            {
                var request = call.Read<ProfileDataGetRequest>();
                return Profile(request.owner, request.keys);
            });
            Route(user + "profile/getAll", call => Profile(call.Read<ProfileDataGetAllRequest>().owner, null));
            const string leaderboards = user + "leaderboards/";
            Route(leaderboards + "readScores", call =>
            {
                var request = call.Read<ReadScores>();
                var entries = Scores(request.Leaderboard).Where(e => request.Tier == null || e.Tier == request.Tier).ToList();
                return new LeaderboardEntries(request.Leaderboard, entries.Skip(request.Offset).Take(request.Limit).ToList(), request.Offset, request.Limit, entries.Count);
            });
            Route(leaderboards + "readPlayerScores", call =>
            {
                var request = call.Read<ReadScoresForPlayers>();
                var entries = Scores(request.Leaderboard).Where(e => request.Accounts.Contains(e.AccountId)).ToList();
                return new LeaderboardEntries(request.Leaderboard, entries, 0, entries.Count, entries.Count);
            });
            Route(leaderboards + "readScoresByRange", call =>
            {
                var request = call.Read<ReadScoresByRange>();
                var rank = Entry(request).Rank;
                var all = Scores(request.Leaderboard);
                var entries = all.Where(e => Math.Abs(e.Rank - rank) <= request.Range).ToList();
                return new LeaderboardEntries(request.Leaderboard, entries, (int)entries[0].Rank - 1, entries.Count, all.Count);
            });
            Route(leaderboards + "readArchivedScore", call => Entry(call.Read<ReadScoresByRange>()));

            Route("gameserver/v1/external/query", call =>
            {
                var request = call.Read<QueryRequest>();
                if (string.IsNullOrEmpty(request.queryId)) throw new Fail(400, ErrorCodes.GameServerQueryBadRequest, "a query needs its id");
                return new QueryResponse
                {
                    result = Encoding.UTF8.GetBytes(request.queryId + ":" + Encoding.UTF8.GetString(request.gameContext ?? new byte[0])),
                    collections = call.Account.Collections.Values.Select(ToPlayerCollection).ToList(),
                };
            });
        }

        private object ServiceControl(string name, JObject body)
        {
            if (name != "grant") return SocketControl(name, body);
            Credit(Named(body), new Dictionary<string, long> { [(string)body["currency"]] = (long)body["amount"] });
            return new { };
        }

        private ShopOfferingInfo Offering(string id) => _data.offerings.FirstOrDefault(o => o.shopOfferingId == id);

        private static List<CurrencyStackInfo> Currencies(Account account) =>
            account.Wallet.Select(c => new CurrencyStackInfo(0, c.Key, 0, c.Value)).ToList();

        private PurchaseShopOfferingsResponse Purchase(Account account, PurchaseShopOfferingsRequest request)
        {
            if (account.Purchases.TryGetValue(request.idempotencyKey, out var done)) return done;
            var invalid = request.purchaseRequestDetails.Where(d => Offering(d.shopOfferingId) == null).Select(d => d.shopOfferingId).ToList();
            var cost = request.purchaseRequestDetails.Where(d => Offering(d.shopOfferingId) != null)
                .SelectMany(d => _data.prices.GetValueOrDefault(d.shopOfferingId, new Dictionary<string, long>()).Select(p => (p.Key, amount: p.Value * d.quantity)))
                .GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.Sum(p => p.amount));
            var paid = invalid.Count == 0 && cost.All(c => account.Wallet.GetValueOrDefault(c.Key) >= c.Value);
            if (paid)
            {
                Credit(account, cost.ToDictionary(c => c.Key, c => -c.Value));
                foreach (var d in request.purchaseRequestDetails) account.PurchaseCounts[d.shopOfferingId] = account.PurchaseCounts.GetValueOrDefault(d.shopOfferingId) + d.quantity;
            }
            var status = paid ? PurchaseStatus.PAID : PurchaseStatus.DENIED;
            var invoice = NextId("invoice");
            _invoices[invoice] = status.ToString();
            var context = request.gameContext == null ? null : Encoding.UTF8.GetString(request.gameContext);
            return account.Purchases[request.idempotencyKey] = new PurchaseShopOfferingsResponse(invoice, status,
                paid ? "paid" : invalid.Count > 0 ? "unknown offerings" : "not enough currency", invalid, context);
        }

        private CouponStatusData VerifyCoupon(Account account, string code)
        {
            var coupon = _data.coupons.GetValueOrDefault(code);
            var redeemed = account.RedeemedCoupons.Contains(code) ? 1 : 0;
            return new CouponStatusData
            {
                couponCode = code, productId = coupon?.productId, redemptionLimit = 1, totalRedeemed = redeemed, totalAfterRedemption = coupon == null ? 0 : 1,
                validationStatus = coupon == null ? "INVALID" : redeemed == 1 ? "ALREADY_REDEEMED" : "VALID",
            };
        }

        private CouponRedeemData RedeemCoupon(Account account, string code)
        {
            var coupon = _data.coupons.GetValueOrDefault(code);
            var result = new CouponRedeemData { couponCode = code, productId = coupon?.productId, redemptionLimit = 1, grantedCurrency = new(), grantedItems = new(), grantedCollections = new() };
            if (coupon == null || !account.RedeemedCoupons.Add(code))
            {
                result.totalRedeemed = coupon == null ? 0 : 1;
                result.localizedError = coupon == null ? "unknown code" : "already redeemed";
                return result;
            }
            result.redemptionSuccessful = true;
            result.totalRedeemed = 1;
            foreach (var item in coupon.items) Grant(account, item.hi, item.lo, item.count);
            Credit(account, coupon.currency);
            result.grantedItems = coupon.items.Select(i => new PlayerItem(i.hi, i.lo, i.count)).ToList();
            result.grantedCurrency = coupon.currency.Select(c => new PlayerCurrency(c.Key, c.Value)).ToList();
            return result;
        }

        private static void Grant(Account account, long hi, long lo, int count)
        {
            var held = account.Items.FirstOrDefault(i => i.hi == hi && i.lo == lo);
            if (held == null) account.Items.Add(new CountedItem(hi, lo, count));
            else held.count += count;
            account.InventoryVersion++;
            account.Acquired.TryAdd(hi + ":" + lo, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        /// <summary>Adds currency to the wallet (a negative amount pays); the wallet's version goes up once for the whole credit.</summary>
        private static void Credit(Account account, Dictionary<string, long> amounts)
        {
            foreach (var amount in amounts) account.Wallet[amount.Key] = account.Wallet.GetValueOrDefault(amount.Key) + amount.Value;
            if (amounts.Count > 0) account.WalletVersion++;
        }

        private static GetCollectionResponse Collection(Account account, string id) =>
            account.Collections.GetValueOrDefault(id ?? "") ?? throw new Fail(404, ErrorCodes.ResourceNotFound, "unknown collection " + id);

        private static PlayerCollection ToPlayerCollection(GetCollectionResponse c) =>
            new PlayerCollection(c.collectionId, c.name, c.items.Select(i => new PlayerItem(i.hi, i.lo, i.count)).ToList(), c.metadata, c.serverAuthoritativeMetadata, c.version);

        private TCGOMigrationResponse Migrate(Account account, bool dryRun)
        {
            var granting = account.MigrationStatus == TCGOMigrationStatus.NOT_MIGRATED;
            var response = new TCGOMigrationResponse
            {
                migrationVersion = 1, migrationInvoiceIds = account.MigrationInvoices,
                itemsMigrated = granting ? _data.migration.items : new(), currencyGranted = granting ? _data.migration.currency : new(),
            };
            if (dryRun || !granting) return response;
            foreach (var item in _data.migration.items)
            {
                var id = item.itemId.Split(':');
                Grant(account, long.Parse(id[0]), long.Parse(id[1]), item.quantity);
            }
            Credit(account, _data.migration.currency.ToDictionary(c => c.currencyName, c => c.quantity));
            account.MigrationStatus = TCGOMigrationStatus.MIGRATED;
            account.MigrationInvoices.Add(NextId("invoice"));
            _invoices[account.MigrationInvoices[0]] = PurchaseStatus.PAID.ToString();
            return response;
        }

        private ConfigDocumentGetResponse Document(ConfigDocumentGetRequest request)
        {
            if (!_data.configDocuments.TryGetValue(request.id ?? "", out var document)) return null;
            var current = request.ifNewerThan == null || long.Parse(document.revision) > long.Parse(request.ifNewerThan);
            return new ConfigDocumentGetResponse { id = request.id, revision = document.revision, data = current ? document.data : null };
        }

        private static DataStorePutResponse SaveUserData(Account account, string key, byte[] data)
        {
            var version = account.UserData.GetValueOrDefault(key).version + 1;
            account.UserData[key] = (data, version);
            return new DataStorePutResponse { key = key, newVersion = version };
        }

        private ProfileDataGetResponse Profile(string owner, List<string> keys)
        {
            var account = _accounts.GetValueOrDefault(owner ?? "") ?? throw new Fail(404, ErrorCodes.ResourceNotFound, "unknown owner");
            var profile = new Dictionary<string, string>(_data.profile) { ["screenName"] = account.ScreenName };
            return new ProfileDataGetResponse
            {
                owner = owner,
                profile = profile.Where(p => keys == null || keys.Contains(p.Key)).Select(p => new ProfileKeyValue { key = p.Key, data = p.Value, version = 1 }).ToList(),
            };
        }

        /// <summary>The data file's scores, ranked by score, named by the account when there is one.</summary>
        private List<LeaderboardEntry> Scores(string leaderboard) => _data.leaderboards.GetValueOrDefault(leaderboard ?? "", new List<LeaderboardEntry>())
            .OrderByDescending(e => e.Score)
            .Select((e, i) => new LeaderboardEntry(e.AccountId, _accounts.GetValueOrDefault(e.AccountId)?.ScreenName ?? e.ScreenName, i + 1, e.Score, e.Tier)).ToList();

        private LeaderboardEntry Entry(ReadScoresByRange request) =>
            Scores(request.Leaderboard).FirstOrDefault(e => e.AccountId == request.Account) ?? throw new Fail(404, ErrorCodes.ResourceNotFound, "no score for " + request.Account);
    }
}
