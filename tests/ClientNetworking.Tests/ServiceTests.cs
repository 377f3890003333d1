/*
 * Runs the client's service calls against the shared StandIn fixture: shop and purchases, coupons,
 * config documents and client versions, collections, inventory and card dex, migration, profile
 * and leaderboards, queries and user data, plus a JSON pass. Each test registers its own client
 * and builds on the state left by its own earlier calls or by Control grants. The helpers cover
 * the recurring shapes: Buy makes a one-line purchase list, Purchase runs PurchaseCatalogAsync
 * through StandIn.Ok, and Wallet reads the currency stacks into a map from name to quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using ClientNetworking;
using ClientNetworking.Models.Client;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Config;
using ClientNetworking.Models.Inventory;
using ClientNetworking.Models.Leaderboard;
using ClientNetworking.Models.Migration;
using ClientNetworking.Models.Profile;
using ClientNetworking.Models.Query;
using Xunit;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;

public class ServiceTests : IClassFixture<StandIn>
{
    private readonly StandIn _standIn;

    public ServiceTests(StandIn standIn) => _standIn = standIn;

    private static List<PurchaseRequestDatum> Buy(string offering, int quantity = 1) => new List<PurchaseRequestDatum> { new PurchaseRequestDatum(offering, quantity) };

    private static Task<PurchaseShopOfferingsResponse> Purchase(IClient client, List<PurchaseRequestDatum> what, string key) =>
        StandIn.Ok<PurchaseShopOfferingsResponse>((s, f) => client.PurchaseCatalogAsync(what, key, s, f));

    /// <summary>
    /// ToDictionary throws on a repeated key, so this helper expects each currency name to appear
    /// only once in the wallet.
    /// </summary>
    private static async Task<Dictionary<string, long>> Wallet(IClient client) =>
        (await StandIn.Ok<GetWalletResponse>((s, f) => client.GetWalletAsync(s, f))).currencyStacks.ToDictionary(c => c.name, c => c.quantity);

    [Fact]
    public async Task ShopOfferingsAndPurchasesFollowTheWallet()
    {
        var client = await _standIn.Registered();
        var offerings = await StandIn.Ok<GetActiveShopOfferingsResponse>((s, f) => client.GetActiveShopOfferingsAsync(s, f));
        // Offerings come back in a fixed order; gold-pack is limited to 5 and priced as a JSON
        // string of 100 gold.
        Assert.Equal(new[] { "free-pack", "gold-pack" }, offerings.shopOfferingInfos.Select(o => o.shopOfferingId));
        Assert.Equal(("Gold pack", true, 5L, "{\"gold\":100}"), (offerings.shopOfferingInfos[1].name, offerings.shopOfferingInfos[1].limited, offerings.shopOfferingInfos[1].limitCount, offerings.shopOfferingInfos[1].priceData));

        // Every purchase passes its own key, k1 to k6. Free-pack has no engine response unless one
        // is supplied: raw bytes come back as their string, and an object comes back as its JSON.
        var free = await Purchase(client, Buy("free-pack"), "k1");
        Assert.Equal((PurchaseStatus.PAID, null), (free.purchaseStatus, free.engineResponse));
        var bytes = await StandIn.Ok<PurchaseShopOfferingsResponse>((s, f) => client.PurchaseCatalogAsync(Buy("free-pack"), "k2", Encoding.UTF8.GetBytes("raw"), s, f));
        Assert.Equal("raw", bytes.engineResponse);
        var typed = await StandIn.Ok<PurchaseShopOfferingsResponse>((s, f) => client.PurchaseCatalogAsync(Buy("free-pack"), "k3", new { table = 4 }, s, f));
        Assert.Equal("{\"table\":4}", typed.engineResponse);

        // Gold-pack is denied before any gold is granted. After a grant of 250, two packs at 100
        // each leave 50.
        var denied = await Purchase(client, Buy("gold-pack"), "k4");
        Assert.Equal(PurchaseStatus.DENIED, denied.purchaseStatus);
        await _standIn.Control("grant", new { account = client.AccountId, currency = "gold", amount = 250 });
        var paid = await Purchase(client, Buy("gold-pack", 2), "k5");
        // Repeating key k5 returns the same invoice, and the balance of 250 - 2 * 100 = 50 shows
        // that only one charge was taken.
        var retried = await Purchase(client, Buy("gold-pack", 2), "k5");
        Assert.Equal((PurchaseStatus.PAID, paid.invoiceId), (retried.purchaseStatus, retried.invoiceId));
        Assert.Equal(50, (await Wallet(client))["gold"]);

        // An unknown offering denies the purchase and is named in invalidShopOfferings.
        var unknown = await Purchase(client, Buy("no-such-pack"), "k6");
        Assert.Equal((PurchaseStatus.DENIED, "no-such-pack"), (unknown.purchaseStatus, unknown.invalidShopOfferings.Single()));

        // Counts follow the order asked: gold-pack was bought 2 times against a limit of 5, and
        // free-pack 3 times (k1 to k3) with a reported limit of 0.
        var counts = await StandIn.Ok<BatchPurchaseCountsResponse>((s, f) => client.GetPurchaseCountsAsync(new BatchPurchaseCountsRequest(new List<string> { "gold-pack", "free-pack" }), s, f));
        Assert.Equal(new[] { (client.AccountId, "gold-pack", 2L, 5L), (client.AccountId, "free-pack", 3L, 0L) },
            counts.purchaseCounts.Select(c => (c.accountId, c.shopOfferingId, c.purchaseCount, c.purchaseLimit)));

        Assert.Equal("PAID", (await StandIn.Ok<GetInvoiceStatusResponse>((s, f) => client.GetInvoiceStatusAsync(paid.invoiceId, s, f))).status);
        Assert.Equal("DENIED", (await StandIn.Ok<GetInvoiceStatusResponse>((s, f) => client.GetInvoiceStatusAsync(denied.invoiceId, s, f))).status);
        // An invoice ID the server never issued answers 404 with ResourceNotFound.
        var missing = await StandIn.Fails(f => client.GetInvoiceStatusAsync("invoice-none", null, f));
        Assert.Equal((404, ErrorCodes.ResourceNotFound), (missing.status, missing.error.FirstError.code));
    }

    [Fact]
    public async Task CouponsVerifyAndRedeemOnce()
    {
        var client = await _standIn.Registered();
        var codes = new List<string> { "WELCOME", "BOGUS" };
        var verified = await StandIn.Ok<VerifyCouponsResponse>((s, f) => client.VerifyCouponsAsync(new VerifyCouponsRequest { couponCodes = codes, locale = "en" }, s, f));
        // Results follow the order of the codes: WELCOME is valid and BOGUS is not.
        Assert.Equal(new[] { "VALID", "INVALID" }, verified.couponResults.Select(c => c.validationStatus));

        // WELCOME grants its bundle, 2 items and 50 currency, while BOGUS fails with a localized
        // message; one bad code does not fail the whole call.
        var redeemed = await StandIn.Ok<RedeemCouponsResponse>((s, f) => client.RedeemCouponsAsync(new RedeemCouponsRequest { couponCodes = codes }, s, f));
        var welcome = redeemed.redeemCouponResults[0];
        Assert.Equal((true, "welcome-bundle", 2, 50L), (welcome.redemptionSuccessful, welcome.productId, welcome.grantedItems.Single().count, welcome.grantedCurrency.Single().count));
        Assert.Equal((false, "unknown code"), (redeemed.redeemCouponResults[1].redemptionSuccessful, redeemed.redeemCouponResults[1].localizedError));

        // Redeeming WELCOME a second time fails as already redeemed, and the wallet still holds 50
        // gold, so the grant was paid only once; the item is hi 7, lo 1 with count 2.
        var again = await StandIn.Ok<RedeemCouponsResponse>((s, f) => client.RedeemCouponsAsync(new RedeemCouponsRequest { couponCodes = codes.Take(1).ToList() }, s, f));
        Assert.Equal((false, "already redeemed"), (again.redeemCouponResults[0].redemptionSuccessful, again.redeemCouponResults[0].localizedError));
        Assert.Equal(50, (await Wallet(client))["gold"]);
        var inventory = await StandIn.Ok<GetInventoryResponse>((s, f) => client.GetInventoryAsync(s, f));
        Assert.Equal((7L, 1L, 2), (inventory.items.Single().hi, inventory.items.Single().lo, inventory.items.Single().count));
    }

    [Fact]
    public async Task ConfigDocumentsAndClientVersions()
    {
        var client = await _standIn.Registered();
        // Without a revision the current one, 3, comes back with its data. Asking with 2 still
        // returns data, but asking with the current 3 returns the revision and null data.
        var rules = await StandIn.Ok<ConfigDocumentGetResponse>((s, f) => client.GetConfigDocumentAsync("game-rules", null, s, f));
        Assert.Equal(("3", "{\"turns\":20}"), (rules.revision, rules.data["rules"].contentString));
        var older = await StandIn.Ok<ConfigDocumentGetResponse>((s, f) => client.GetConfigDocumentAsync("game-rules", "2", s, f));
        Assert.NotNull(older.data);
        var current = await StandIn.Ok<ConfigDocumentGetResponse>((s, f) => client.GetConfigDocumentAsync("game-rules", "3", s, f));
        Assert.Equal(("3", null), (current.revision, current.data));

        // The batch call applies the same rule to each document: news, asked without a revision,
        // has data, while game-rules at 3 has none.
        var many = await StandIn.Ok<ConfigDocumentGetMultipleResponse>((s, f) => client.GetConfigDocumentsAsync(new[] { new ConfigDocumentGetRequest("news"), new ConfigDocumentGetRequest("game-rules", "3") }, s, f));
        Assert.Equal("Welcome", many.documents["news"].data["banner"].contentString);
        Assert.Null(many.documents["game-rules"].data);

        var versions = await StandIn.Ok<ListClientVersionsResponse>((s, f) => client.ListClientVersionsResponseAsync(s, f));
        Assert.Equal(new[] { "1.2.3", "1.3.0" }, versions.ClientVersionIds);
        Assert.Equal("1.3.0", versions.VersionAliases["latest"]);
    }

    [Fact]
    public async Task InventoryProgressionsCollectionsAndCardDex()
    {
        var client = await _standIn.Registered();
        // The unknown progression nope is left out of the reply instead of failing the call.
        var progressions = await StandIn.Ok<GetProgressionsResponse>((s, f) => client.GetProgressionsAsync(new GetProgressionsRequest { ProgressionIds = new List<string> { "season-1", "nope" } }, s, f));
        Assert.Equal(("season-1", "ACTIVE", "3"), (progressions.ProgressionResponses.Single().ProgressionId, progressions.ProgressionResponses.Single().ProgressionStatus, progressions.ProgressionResponses.Single().ProgressionMeta["tier"]));

        var items = new List<CountedItem> { new CountedItem(1, 2, 3) };
        // Both collections start at version 1; updating the first replaces its name, metadata and
        // items and raises its version to 2.
        var first = (await StandIn.Ok<CollectionResponse>((s, f) => client.CreateCollectionAsync(new CreateCollectionRequest("Deck", items, "meta"), s, f))).collectionId;
        var second = (await StandIn.Ok<CollectionResponse>((s, f) => client.CreateCollectionAsync(new CreateCollectionRequest("Side", items), s, f))).collectionId;
        await StandIn.Ok<CollectionResponse>((s, f) => client.UpdateCollectionAsync(new UpdateCollectionRequest(first, "Deck 2", new List<CountedItem> { new CountedItem(4, 5, 6) }, "meta2"), s, f));
        var got = await StandIn.Ok<GetCollectionResponse>((s, f) => client.GetCollectionAsync(first, s, f));
        Assert.Equal(("Deck 2", "meta2", 2L, 6), (got.name, got.metadata, got.version, got.items.Single().count));
        Assert.Equal(404, (await StandIn.Fails(f => client.GetCollectionAsync("collection-none", null, f))).status);

        var batch = await StandIn.Ok<CollectionDetailsResponse>((s, f) => client.GetCollectionsAsync(new List<string> { second }, s, f));
        Assert.Equal("Side", batch.collections.Single().name);
        var listed = await StandIn.Ok<ListCollectionsResponse>((s, f) => client.ListCollectionsAsync(s, f));
        Assert.Equal(new[] { "Deck 2", "Side" }, listed.collections.Select(c => c.name));
        var all = await StandIn.Ok<CollectionDetailsResponse>((s, f) => client.GetCollectionDetailsAsync(s, f));
        Assert.Equal(new[] { 2L, 1L }, all.collections.Select(c => c.version));
        // Given version 1 for both collections, only the first has changed since then, because it
        // is at 2.
        var changed = await StandIn.Ok<CollectionDetailsResponse>((s, f) => client.GetUpdatedCollectionDetailsAsync(new Dictionary<string, long> { [first] = 1, [second] = 1 }, s, f));
        Assert.Equal(first, changed.collections.Single().collectionId);
        await StandIn.Ok<CollectionResponse>((s, f) => client.DeleteCollectionAsync(second, s, f));
        // After deleting the second collection, only one is listed.
        Assert.Single((await StandIn.Ok<ListCollectionsResponse>((s, f) => client.ListCollectionsAsync(s, f))).collections);

        // Redeeming WELCOME raises the inventory to version 1 and gives card 7:1 with count 2,
        // which the dex shows as new.
        await StandIn.Ok<RedeemCouponsResponse>((s, f) => client.RedeemCouponsAsync(new RedeemCouponsRequest { couponCodes = new List<string> { "WELCOME" } }, s, f));
        var inventory = await StandIn.Ok<GetInventoryResponse>((s, f) => client.GetInventoryAsync(s, f));
        Assert.Equal((1L, 2), (inventory.version, inventory.items.Single().count));
        var dex = await StandIn.Ok<CardDexResponse>((s, f) => client.GetCardDexDataAsync(s, f));
        Assert.True(dex.CardIdToDataDictionary["7:1"].IsNew);
        // Marking 7:1 and the unknown 8:8 as viewed updates one entry only, and 7:1 is then no
        // longer new.
        var viewed = await StandIn.Ok<CardDexViewedResponse>((s, f) => client.SetCardDexViewedAsync(new CardDexViewedRequest { CardIds = new List<string> { "7:1", "8:8" } }, s, f));
        Assert.Equal(1, viewed.UpdateCount);
        Assert.False((await StandIn.Ok<CardDexResponse>((s, f) => client.GetCardDexDataAsync(s, f))).CardIdToDataDictionary["7:1"].IsNew);
    }

    [Fact]
    public async Task MigrationDryRunChangesNothingAndTheRealOneGrants()
    {
        var client = await _standIn.Registered();
        Assert.Equal(TCGOMigrationStatus.NOT_MIGRATED, (await StandIn.Ok<TCGOMigrationStatusResponse>((s, f) => client.GetTCGOMigrationStatusAsync(s, f))).status);

        // The dry run reports what would move, item 9:4 three times and 25 gems, yet the status
        // stays NOT_MIGRATED and the inventory stays empty.
        var dry = await StandIn.Ok<TCGOMigrationResponse>((s, f) => client.StartTCGOMigrationAsync(true, s, f));
        Assert.Equal(("9:4", 3, "gems", 25L), (dry.itemsMigrated.Single().itemId, dry.itemsMigrated.Single().quantity, dry.currencyGranted.Single().currencyName, dry.currencyGranted.Single().quantity));
        Assert.Equal(TCGOMigrationStatus.NOT_MIGRATED, (await StandIn.Ok<TCGOMigrationStatusResponse>((s, f) => client.GetTCGOMigrationStatusAsync(s, f))).status);
        Assert.Empty((await StandIn.Ok<GetInventoryResponse>((s, f) => client.GetInventoryAsync(s, f))).items);

        // The real run switches the status to MIGRATED with the same invoice ID, and item 9:4
        // shows up as hi 9, lo 4 with 3 copies, along with 25 of currency.
        var done = await StandIn.Ok<TCGOMigrationResponse>((s, f) => client.StartTCGOMigrationAsync(false, s, f));
        var status = await StandIn.Ok<TCGOMigrationStatusResponse>((s, f) => client.GetTCGOMigrationStatusAsync(s, f));
        Assert.Equal((TCGOMigrationStatus.MIGRATED, done.migrationInvoiceIds.Single()), (status.status, status.migrationInvoiceIds.Single()));
        var inventory = await StandIn.Ok<GetInventoryResponse>((s, f) => client.GetInventoryAsync(s, f));
        Assert.Equal((9L, 4L, 3, 25L), (inventory.items.Single().hi, inventory.items.Single().lo, inventory.items.Single().count, inventory.currencies.Single().quantity));
    }

    [Fact]
    public async Task ProfileAndLeaderboards()
    {
        var client = await _standIn.Registered();
        var one = await StandIn.Ok<ProfileDataGetResponse>((s, f) => client.GetProfileDataAsync("screenName", s, f));
        // The screenName profile entry holds the screen name carried in the client's own token.
        Assert.Equal((client.AccountId, "screenName", client.StudioAccessToken.ScreenName), (one.owner, one.profile.Single().key, one.profile.Single().data));
        var several = await StandIn.Ok<ProfileDataGetResponse>((s, f) => client.GetProfileDataAsync(new List<string> { "avatar", "title" }, s, f));
        Assert.Equal(new[] { "avatar=dragon", "title=Rookie" }, several.profile.Select(p => p.key + "=" + p.data));
        var all = await StandIn.Ok<ProfileDataGetResponse>((s, f) => client.GetAllProfileDataAsync(s, f));
        Assert.Equal(3, all.profile.Count);

        // With null in the second slot and 1, 2 at the end, the reply holds Brin and Cato while
        // Total still counts all 5; with silver in that slot it holds ranks 3 and 4.
        var top = await StandIn.Ok<LeaderboardEntries>((s, f) => client.ReadScoresAsync(new ReadScores("ladder", null, "v1", 1, 2), s, f));
        Assert.Equal(new[] { "Brin", "Cato" }, top.Entries.Select(e => e.ScreenName));
        Assert.Equal(5, top.Total);
        var silver = await StandIn.Ok<LeaderboardEntries>((s, f) => client.ReadScoresAsync(new ReadScores("ladder", "silver", "v1", 0, 10), s, f));
        Assert.Equal(new[] { 3L, 4L }, silver.Entries.Select(e => e.Rank));
        // Player scores come back in the order the IDs were asked for: npc-5 and then npc-1.
        var players = await StandIn.Ok<LeaderboardEntries>((s, f) => client.ReadPlayerScoresAsync(new ReadScoresForPlayers("ladder", "v1", new[] { "npc-5", "npc-1" }), s, f));
        Assert.Equal(new[] { 900.5, 300 }, players.Entries.Select(e => e.Score));
        // A range of 1 around npc-3 returns one neighbour on each side of it.
        var around = await StandIn.Ok<LeaderboardEntries>((s, f) => client.ReadScoresByRangeAsync(new ReadScoresByRange("ladder", "v1", "npc-3", 1), s, f));
        Assert.Equal(new[] { "npc-2", "npc-3", "npc-4" }, around.Entries.Select(e => e.AccountId));
        // Version v0 is read through the archived call, which returns a single entry with its
        // tier.
        var archived = await StandIn.Ok<LeaderboardEntry>((s, f) => client.ReadArchivedScoreAsync(new ReadScoresByRange("ladder", "v0", "npc-4", 0), s, f));
        Assert.Equal(("Dara", 4L, "silver"), (archived.ScreenName, archived.Rank, archived.Tier));
    }

    [Fact]
    public async Task QueriesAnswerFromTheirIdContextAndCollections()
    {
        var client = await _standIn.Registered();
        await StandIn.Ok<CollectionResponse>((s, f) => client.CreateCollectionAsync(new CreateCollectionRequest("Deck", new List<CountedItem> { new CountedItem(1, 1, 1) }), s, f));
        // The result echoes the query ID and the context, as score:ctx, and carries the account's
        // collections along with it.
        var raw = await StandIn.Ok<QueryResponse>((s, f) => client.QueryAsync("score", Encoding.UTF8.GetBytes("ctx"), s, f));
        Assert.Equal(("score:ctx", "Deck"), (Encoding.UTF8.GetString(raw.result), raw.collections.Single().name));
        var json = await StandIn.Ok<QueryResponse>((s, f) => client.QueryAsyncWithJsonContext("rank", new { level = 2 }, s, f));
        Assert.Equal("rank:{\"level\":2}", Encoding.UTF8.GetString(json.result));

        // The client is built with WithSequentialQueries, and three queries are started together;
        // the expected list keeps the order of the calls, with the empty ID failing as
        // GameServerQueryBadRequest.
        var sequential = await _standIn.Registered(_standIn.Builder().WithSequentialQueries());
        var done = new List<string>();
        var calls = new[] { "first", "", "third" }.Select(id => sequential.QueryAsync(id, new byte[0],
            (_, r) => { lock (done) done.Add(Encoding.UTF8.GetString(r.result)); },
            (_, __, e) => { lock (done) done.Add("failed " + e.FirstError.code); })).ToArray();
        await Task.WhenAll(calls);
        Assert.Equal(new[] { "first:", "failed " + ErrorCodes.GameServerQueryBadRequest, "third:" }, done);
    }

    [Fact]
    public async Task UserDataSavesWithVersionsAndOverwrites()
    {
        var client = await _standIn.Registered();
        // The first save gets version 1, and saving against version 1 produces 2.
        var saved = await StandIn.Ok<DataStoreItem>((s, f) => client.SaveUserDataAsync(new DataStoreItem("deck", "v1"), s, f));
        Assert.Equal(1, saved.version);
        saved = await StandIn.Ok<DataStoreItem>((s, f) => client.SaveUserDataAsync(new DataStoreItem("deck", "v2", 1), s, f));
        // A save that still claims version 1 is stale and answers 409 with UserKeyVersionConflict.
        var stale = await StandIn.Fails(f => client.SaveUserDataAsync(new DataStoreItem("deck", "v3", 1), null, f));
        Assert.Equal((409, ErrorCodes.UserKeyVersionConflict), (stale.status, stale.error.FirstError.code));

        var read = await StandIn.Ok<DataStoreItem>((s, f) => client.GetUserDataAsync("deck", s, f));
        Assert.Equal(("v2", 2L), (read.AsString(), read.version));
        Assert.Equal(ErrorCodes.UserUnknownKey, (await StandIn.Fails(f => client.GetUserDataAsync("none", null, f))).error.FirstError.code);

        // OverWriteUserData succeeds even though the item says version 0, and the key moves on to
        // version 3.
        var over = await StandIn.Ok<DataStoreItem>((s, f) => client.OverWriteUserData(new DataStoreItem("deck", "forced", 0), s, f));
        Assert.Equal(3, over.version);
        Assert.Equal("forced", (await StandIn.Ok<DataStoreItem>((s, f) => client.GetUserDataAsync("deck", s, f))).AsString());
    }

    [Fact]
    public async Task JsonCarriesAPurchaseAndUserData()
    {
        // Repeats a purchase with an object engine response and a user data round trip over JSON
        // serialization.
        var client = await _standIn.Registered(_standIn.Builder(SerializationFormat.JSON));
        var bought = await StandIn.Ok<PurchaseShopOfferingsResponse>((s, f) => client.PurchaseCatalogAsync(Buy("free-pack"), "json-key", new { seat = 1 }, s, f));
        Assert.Equal((PurchaseStatus.PAID, "{\"seat\":1}"), (bought.purchaseStatus, bought.engineResponse));

        await StandIn.Ok<DataStoreItem>((s, f) => client.SaveUserDataAsync(new DataStoreItem("json", "data"), s, f));
        var read = await StandIn.Ok<DataStoreItem>((s, f) => client.GetUserDataAsync("json", s, f));
        Assert.Equal(("data", 1L), (read.AsString(), read.version));
    }
}
