// Stand-in backend: FlatBuffers readers and writers of the commerce, inventory, config, migration,
// profile, leaderboard, query and user data models.
using System.Collections.Generic;
using System.Linq;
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
using ClientNetworking.Flatbuffers;
using Google.FlatBuffers;
using C = com.daldedor.studio.contracts;

namespace StandInBackend
{
    internal static partial class Wire
    {
        private static void ServiceWire()
        {
            R(bb =>
            {
                var t = C.client_commerce.PurchaseShopOfferingsRequest.GetRootAsPurchaseShopOfferingsRequest(bb);
                return new PurchaseShopOfferingsRequest(t.PurchaseRequestDetailsLength.ConvertList(t.PurchaseRequestDetails, d => new PurchaseRequestDatum(d.ShopOfferingId, d.Quantity)),
                    t.IdempotencyKey, t.GetGameContextArray());
            });
            R(bb =>
            {
                var t = C.client_commerce.BatchPurchaseCountsRequest.GetRootAsBatchPurchaseCountsRequest(bb);
                return new BatchPurchaseCountsRequest(t.ShopOfferingIdsLength.ConvertStringList(t.ShopOfferingIds));
            });
            R(bb => new GetInvoiceRequest(C.client_commerce.GetInvoiceRequest.GetRootAsGetInvoiceRequest(bb).InvoiceId));
            R(bb =>
            {
                var t = C.client_commerce.VerifyCouponsRequest.GetRootAsVerifyCouponsRequest(bb);
                return new VerifyCouponsRequest { couponCodes = t.CouponCodesLength.ConvertStringList(t.CouponCodes), locale = t.Locale };
            });
            R(bb =>
            {
                var t = C.client_commerce.RedeemCouponsRequest.GetRootAsRedeemCouponsRequest(bb);
                return new RedeemCouponsRequest { couponCodes = t.CouponCodesLength.ConvertStringList(t.CouponCodes), locale = t.Locale };
            });
            R(bb =>
            {
                var t = C.client_config.GetConfigDocumentRequest.GetRootAsGetConfigDocumentRequest(bb);
                return new ConfigDocumentGetRequest(t.Id, t.IfNewerThan);
            });
            R(bb =>
            {
                var t = C.client_config.GetConfigDocumentsRequest.GetRootAsGetConfigDocumentsRequest(bb);
                return new ConfigDocumentGetMultipleRequest(t.RequestsLength.ConvertList(t.Requests, r => new ConfigDocumentGetRequest(r.Id, r.IfNewerThan)));
            });
            R(bb =>
            {
                var t = C.client_inventory.GetProgressionsRequest.GetRootAsGetProgressionsRequest(bb);
                return new GetProgressionsRequest { ProgressionIds = t.ProgressionIdsLength.ConvertStringList(t.ProgressionIds) };
            });
            R(bb =>
            {
                var t = C.client_inventory.CreateCollectionRequest.GetRootAsCreateCollectionRequest(bb);
                return new CreateCollectionRequest(t.Name, t.ItemsLength.ConvertList(t.Items, Counted), t.Metadata);
            });
            R(bb =>
            {
                var t = C.client_inventory.UpdateCollectionRequest.GetRootAsUpdateCollectionRequest(bb);
                return new UpdateCollectionRequest(t.CollectionId, t.Name, t.ItemsLength.ConvertList(t.Items, Counted), t.Metadata);
            });
            R(bb => new GetCollectionRequest(C.client_inventory.GetCollectionRequest.GetRootAsGetCollectionRequest(bb).CollectionId));
            R(bb => new DeleteCollectionRequest(C.client_inventory.DeleteCollectionRequest.GetRootAsDeleteCollectionRequest(bb).CollectionId));
            R(bb =>
            {
                var t = C.client_inventory.BatchCollectionRequest.GetRootAsBatchCollectionRequest(bb);
                return new BatchCollectionsRequest(t.CollectionIdsLength.ConvertStringList(t.CollectionIds));
            });
            R(bb =>
            {
                var t = C.client_inventory.ListUpdatedCollectionsRequest.GetRootAsListUpdatedCollectionsRequest(bb);
                return new ListUpdatedCollectionsRequest(t.CollectionIdsAndVersionsLength.ConvertList(t.CollectionIdsAndVersions, e => (e.Key, e.Value)).ToDictionary(e => e.Key, e => e.Value));
            });
            R(bb =>
            {
                var t = C.client_commerce.CardDexViewedRequest.GetRootAsCardDexViewedRequest(bb);
                return new CardDexViewedRequest { CardIds = t.CardIdsLength.ConvertStringList(t.CardIds) };
            });
            R(bb => new TCGOMigrationRequest(C.client_migration.MigrateTCGODataRequest.GetRootAsMigrateTCGODataRequest(bb).DryRun));
            R(bb =>
            {
                var t = C.client_profile.ProfileDataGetRequest.GetRootAsProfileDataGetRequest(bb);
                return new ProfileDataGetRequest(t.Owner, t.KeysLength.ConvertStringList(t.Keys));
            });
            R(bb => new ProfileDataGetAllRequest(C.client_profile.ProfileDataGetAllRequest.GetRootAsProfileDataGetAllRequest(bb).Owner));
            R(bb =>
            {
                var t = C.client_leaderboard.ReadScores.GetRootAsReadScores(bb);
                return new ReadScores(t.Leaderboard, t.Tier, t.Version, t.Offset, t.Limit);
            });
            R(bb =>
            {
                var t = C.client_leaderboard.ReadScoresByRange.GetRootAsReadScoresByRange(bb);
                return new ReadScoresByRange(t.Leaderboard, t.Version, t.Account, t.Range);
            });
            R(bb =>
            {
                var t = C.client_leaderboard.ReadScoresForPlayers.GetRootAsReadScoresForPlayers(bb);
                return new ReadScoresForPlayers(t.Leaderboard, t.Version, t.AccountsLength.ConvertStringList(t.Accounts));
            });
            R(bb =>
            {
                var t = C.client_gameserver.QueryRequest.GetRootAsQueryRequest(bb);
                return new QueryRequest(t.QueryId, t.GetGameContextArray());
            });
            R(bb => new DataStoreGetRequest(C.client_user.UserDataGetRequest.GetRootAsUserDataGetRequest(bb).Key));
            R(bb =>
            {
                var t = C.client_user.UserDataSaveRequest.GetRootAsUserDataSaveRequest(bb);
                return new DataStoreSaveRequest(t.Key, t.GetDataArray(), t.ExpectedVersion);
            });
            R(bb =>
            {
                var t = C.client_user.UserDataOverwriteRequest.GetRootAsUserDataOverwriteRequest(bb);
                return new DataStoreOverwriteRequest(t.Key, t.GetDataArray());
            });

            W<GetActiveShopOfferingsResponse>((b, r) => C.client_commerce.GetActiveShopOfferingsResponse.CreateGetActiveShopOfferingsResponse(b,
                C.client_commerce.GetActiveShopOfferingsResponse.CreateShopOfferingInfosVector(b, b.Tables(r.shopOfferingInfos, (b2, o) => C.client_commerce.ShopOfferingInfo.CreateShopOfferingInfo(b2,
                    b2.CreateString(o.shopOfferingId), o.offerStartsOn, o.offerEndsOn, b2.CreateString(o.name), b2.CreateString(o.description), o.limited, o.limitCount, b2.CreateString(o.priceData), b2.CreateString(o.offeringData))))).Value);
            W<PurchaseShopOfferingsResponse>((b, r) => C.client_commerce.PurchaseShopOfferingsResponse.CreatePurchaseShopOfferingsResponse(b, b.CreateString(r.invoiceId),
                (C.client_commerce.PurchaseStatus)r.purchaseStatus, b.CreateString(r.message),
                C.client_commerce.PurchaseShopOfferingsResponse.CreateInvalidShopOfferingsVector(b, b.Strings(r.invalidShopOfferings)), b.CreateString(r.engineResponse)).Value);
            W<BatchPurchaseCountsResponse>((b, r) => C.client_commerce.BatchPurchaseCountsResponse.CreateBatchPurchaseCountsResponse(b,
                C.client_commerce.BatchPurchaseCountsResponse.CreatePurchaseCountsVector(b, b.Tables(r.purchaseCounts, (b2, c) =>
                    C.client_commerce.PurchaseCountInfo.CreatePurchaseCountInfo(b2, b2.CreateString(c.accountId), b2.CreateString(c.shopOfferingId), c.purchaseCount, c.purchaseLimit)))).Value);
            W<GetInvoiceStatusResponse>((b, r) => C.client_commerce.GetInvoiceStatusResponse.CreateGetInvoiceStatusResponse(b, b.CreateString(r.status)).Value);
            W<GetWalletResponse>((b, r) => C.client_commerce.GetWalletResponse.CreateGetWalletResponse(b,
                C.client_commerce.GetWalletResponse.CreateCurrencyStacksVector(b, b.Tables(r.currencyStacks, Currency)), r.version).Value);
            W<VerifyCouponsResponse>((b, r) => C.client_commerce.VerifyCouponsResponse.CreateVerifyCouponsResponse(b,
                C.client_commerce.VerifyCouponsResponse.CreateCouponResultsVector(b, b.Tables(r.couponResults, (b2, c) => C.client_commerce.CouponStatusData.CreateCouponStatusData(b2,
                    b2.CreateString(c.couponCode), b2.CreateString(c.productId), b2.CreateString(c.validationStatus), c.totalRedeemed, c.totalAfterRedemption, c.redemptionLimit,
                    b2.CreateString(c.localizedName), b2.CreateString(c.localizedError), b2.CreateString(c.productLocId), b2.CreateString(c.grantedProductLocId), b2.CreateString(c.codeGroupName)))),
                b.CreateString(r.locale), b.CreateString(r.localizedError)).Value);
            W<RedeemCouponsResponse>((b, r) => C.client_commerce.RedeemCouponsResponse.CreateRedeemCouponsResponse(b,
                C.client_commerce.RedeemCouponsResponse.CreateRedeemCouponResultsVector(b, b.Tables(r.redeemCouponResults, (b2, c) => C.client_commerce.CouponRedeemData.CreateCouponRedeemData(b2,
                    b2.CreateString(c.couponCode), b2.CreateString(c.productId), c.redemptionSuccessful, c.totalRedeemed, c.redemptionLimit, b2.CreateString(c.localizedName), b2.CreateString(c.localizedError),
                    b2.CreateString(c.productLocId), b2.CreateString(c.grantedProductLocId), b2.CreateString(c.codeGroupName),
                    C.client_commerce.CouponRedeemData.CreateGrantedCurrencyVector(b2, b2.Tables(c.grantedCurrency, (b3, p) => C.client_commerce.PlayerCurrency.CreatePlayerCurrency(b3, b3.CreateString(p.name), p.count))),
                    C.client_commerce.CouponRedeemData.CreateGrantedItemsVector(b2, b2.Tables(c.grantedItems, Item)),
                    Collections(b2, c.grantedCollections)))),
                b.CreateString(r.locale), b.CreateString(r.localizedError)).Value);
            W<ConfigDocumentGetResponse>((b, r) => Document(b, r).Value);
            W<ConfigDocumentGetMultipleResponse>((b, r) => C.client_config.GetConfigDocumentsResponse.CreateGetConfigDocumentsResponse(b,
                C.client_config.GetConfigDocumentsResponse.CreateDocumentsVector(b, b.Tables(r.documents, (b2, d) =>
                    C.client_config.GetConfigDocumentsResponse_documents.CreateGetConfigDocumentsResponse_documents(b2, b2.CreateString(d.Key), Document(b2, d.Value))))).Value);
            W<ClientNetworking.Models.Config.ListClientVersionsResponse>((b, r) => C.client_config.ListClientVersionsResponse.CreateListClientVersionsResponse(b,
                C.client_config.ListClientVersionsResponse.CreateClientVersionIdsVector(b, b.Strings(r.ClientVersionIds)),
                C.client_config.ListClientVersionsResponse.CreateAliasesVector(b, Pairs(b, r.VersionAliases))).Value);
            W<GetInventoryResponse>((b, r) => C.client_inventory.GetInventoryResponse.CreateGetInventoryResponse(b,
                C.client_inventory.GetInventoryResponse.CreateItemsVector(b, b.Tables(r.items, Item)), r.version,
                C.client_inventory.GetInventoryResponse.CreateCurrenciesVector(b, b.Tables(r.currencies, Currency))).Value);
            W<GetProgressionsResponse>((b, r) => C.client_inventory.GetProgressionsResponse.CreateGetProgressionsResponse(b,
                C.client_inventory.GetProgressionsResponse.CreateProgressionResponsesVector(b, b.Tables(r.ProgressionResponses, (b2, p) =>
                    C.client_inventory.GetProgressionResponse.CreateGetProgressionResponse(b2, b2.CreateString(p.ProgressionId), b2.CreateString(p.ProgressionStatus),
                        C.client_inventory.GetProgressionResponse.CreateProgressionMetaVector(b2, Pairs(b2, p.ProgressionMeta)))))).Value);
            W<CollectionResponse>((b, r) => C.client_inventory.CollectionResponse.CreateCollectionResponse(b, b.CreateString(r.collectionId)).Value);
            W<GetCollectionResponse>((b, r) => Collection(b, r).Value);
            W<ListCollectionsResponse>((b, r) => C.client_inventory.ListCollectionsResponse.CreateListCollectionsResponse(b,
                C.client_inventory.ListCollectionsResponse.CreateCollectionsVector(b, b.Tables(r.collections, (b2, c) =>
                    C.client_inventory.CollectionInfo.CreateCollectionInfo(b2, b2.CreateString(c.collectionId), b2.CreateString(c.name), b2.CreateString(c.metadata), b2.CreateString(c.serverAuthoritativeMetadata))))).Value);
            W<CollectionDetailsResponse>((b, r) => C.client_inventory.CollectionDetailsResponse.CreateCollectionDetailsResponse(b,
                C.client_inventory.CollectionDetailsResponse.CreateCollectionsVector(b, b.Tables(r.collections, Collection))).Value);
            W<CardDexResponse>((b, r) => C.client_commerce.CardDexResponse.CreateCardDexResponse(b,
                C.client_commerce.CardDexResponse.CreateCardRecordsVector(b, b.Tables(r.CardIdToDataDictionary.Values, (b2, e) =>
                    C.client_commerce.CardDexRecord.CreateCardDexRecord(b2, b2.CreateString(e.CardId), e.Timestamp, e.IsNew)))).Value);
            W<CardDexViewedResponse>((b, r) => C.client_commerce.CardDexViewedResponse.CreateCardDexViewedResponse(b, r.UpdateCount).Value);
            W<TCGOMigrationStatusResponse>((b, r) => C.client_migration.GetTCGOMigrationStatusResponse.CreateGetTCGOMigrationStatusResponse(b,
                (C.client_migration.PlayerDataMigrationStatus)r.status,
                C.client_migration.GetTCGOMigrationStatusResponse.CreateMigrationInvoiceIdsVector(b, b.Strings(r.migrationInvoiceIds))).Value);
            W<TCGOMigrationResponse>((b, r) => C.client_migration.MigrateTCGODataResponse.CreateMigrateTCGODataResponse(b, r.migrationVersion,
                C.client_migration.MigrateTCGODataResponse.CreateItemsMigratedVector(b, b.Tables(r.itemsMigrated, (b2, i) => C.client_migration.MigratedItem.CreateMigratedItem(b2, b2.CreateString(i.itemId), i.quantity))),
                C.client_migration.MigrateTCGODataResponse.CreateCurrencyGrantedVector(b, b.Tables(r.currencyGranted, (b2, c) => C.client_migration.MigratedCurrency.CreateMigratedCurrency(b2, b2.CreateString(c.currencyName), c.quantity))),
                r.itemsNotMigrated, C.client_migration.MigrateTCGODataResponse.CreateMigrationInvoiceIdsVector(b, b.Strings(r.migrationInvoiceIds))).Value);
            W<ProfileDataGetResponse>((b, r) => C.client_profile.ProfileDataGetResponse.CreateProfileDataGetResponse(b, b.CreateString(r.owner),
                C.client_profile.ProfileDataGetResponse.CreateProfileVector(b, b.Tables(r.profile, ProfileValue))).Value);
            W<LeaderboardEntries>((b, r) => C.client_leaderboard.LeaderboardEntries.CreateLeaderboardEntries(b, b.CreateString(r.Leaderboard),
                C.client_leaderboard.LeaderboardEntries.CreateEntriesVector(b, b.Tables(r.Entries, Score)), r.Offset, r.Limit, r.Total).Value);
            W<LeaderboardEntry>((b, r) => Score(b, r).Value);
            W<QueryResponse>((b, r) => C.client_gameserver.QueryResponse.CreateQueryResponse(b, b.CreateByteArrayOrNull(r.result), Collections(b, r.collections)).Value);
            W<QueryMessage>((b, r) => C.client_gameserver.QueryMessage.CreateQueryMessage(b, b.CreateString(r.queryId), b.CreateByteArrayOrNull(r.message), Collections(b, r.collections)).Value);
            W<DataStoreGetResponse>((b, r) => C.client_user.UserDataGetResponse.CreateUserDataGetResponse(b, b.CreateString(r.key), b.CreateByteArrayOrNull(r.data), r.version).Value);
            W<DataStorePutResponse>((b, r) => C.client_user.UserDataWriteResponse.CreateUserDataWriteResponse(b, b.CreateString(r.key), r.newVersion).Value);
        }

        private static CountedItem Counted(C.client_models.PlayerItem item) => new CountedItem(item.Hi, item.Lo, item.Count);

        private static Offset<C.client_models.PlayerItem> Item(FlatBufferBuilder b, PlayerItem item) => C.client_models.PlayerItem.CreatePlayerItem(b, item.hi, item.lo, item.count);

        private static Offset<C.client_models.PlayerItem> Item(FlatBufferBuilder b, CountedItem item) => C.client_models.PlayerItem.CreatePlayerItem(b, item.hi, item.lo, item.count);

        private static Offset<C.client_commerce.CurrencyStackInfo> Currency(FlatBufferBuilder b, CurrencyStackInfo c) =>
            C.client_commerce.CurrencyStackInfo.CreateCurrencyStackInfo(b, b.CreateString(c.name), c.quantity);

        private static Offset<C.client_base.StringPair>[] Pairs(FlatBufferBuilder b, Dictionary<string, string> map) =>
            b.Tables(map, (b2, p) => C.client_base.StringPair.CreateStringPair(b2, b2.CreateString(p.Key), b2.CreateString(p.Value)));

        private static Offset<C.client_profile.ProfileKeyValue> ProfileValue(FlatBufferBuilder b, ClientNetworking.Models.Profile.ProfileKeyValue p) =>
            C.client_profile.ProfileKeyValue.CreateProfileKeyValue(b, b.CreateString(p.key), b.CreateString(p.data), p.version);

        private static Offset<C.client_leaderboard.LeaderboardEntry> Score(FlatBufferBuilder b, LeaderboardEntry e) =>
            C.client_leaderboard.LeaderboardEntry.CreateLeaderboardEntry(b, b.CreateString(e.AccountId), b.CreateString(e.ScreenName), e.Rank, e.Score, b.CreateString(e.Tier));

        private static Offset<C.client_config.GetConfigDocumentResponse> Document(FlatBufferBuilder b, ConfigDocumentGetResponse r) =>
            C.client_config.GetConfigDocumentResponse.CreateGetConfigDocumentResponse(b, b.CreateString(r.id), b.CreateString(r.revision),
                r.data == null ? default : C.client_config.GetConfigDocumentResponse.CreateDataVector(b, b.Tables(r.data, (b2, d) =>
                    C.client_config.GetConfigDocumentResponse_data.CreateGetConfigDocumentResponse_data(b2, b2.CreateString(d.Key),
                        C.client_config.ConfigDocumentResponseValue.CreateConfigDocumentResponseValue(b2, b2.CreateString(d.Value.contentType), b2.CreateString(d.Value.contentString), b2.CreateByteArrayOrNull(d.Value.contentBinary))))));

        private static Offset<C.client_models.PlayerCollection> Collection(FlatBufferBuilder b, GetCollectionResponse c) =>
            C.client_models.PlayerCollection.CreatePlayerCollection(b, b.CreateString(c.collectionId), b.CreateString(c.name),
                C.client_models.PlayerCollection.CreateItemsVector(b, b.Tables(c.items, Item)), b.CreateString(c.metadata), b.CreateString(c.serverAuthoritativeMetadata), c.version);

        private static VectorOffset Collections(FlatBufferBuilder b, IEnumerable<PlayerCollection> collections) =>
            C.client_gameserver.QueryMessage.CreateCollectionsVector(b, b.Tables(collections, (b2, c) => C.client_models.PlayerCollection.CreatePlayerCollection(b2,
                b2.CreateString(c.id), b2.CreateString(c.name), C.client_models.PlayerCollection.CreateItemsVector(b2, b2.Tables(c.items, Item)), b2.CreateString(c.metadata), b2.CreateString(c.serverAuthoritativeMetadata), c.version)));
    }
}
