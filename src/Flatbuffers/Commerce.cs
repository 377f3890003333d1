/*
 * Converts commerce messages between FlatBuffers and the client's model classes. Decoders read a
 * response root from a ByteBuffer and copy its fields into models. Encoders write a request into a
 * caller-supplied FlatBufferBuilder and finish it, creating every string, vector and nested table
 * before the root table. Repeated data is either looped over directly or handed to the ConvertList
 * helpers as a length, an indexed Accessor and a per-element converter. ReadCouponRedeemData and
 * ReadPlayerItem serve as such converters, and ReadPlayerItem is reused for items nested inside
 * granted collections. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Models.Commerce.Coupon;
using Google.FlatBuffers;
using PlayerCollection = ClientNetworking.Models.Commerce.PlayerCollection;
using PlayerCurrency = ClientNetworking.Models.Commerce.PlayerCurrency;
using PlayerItem = ClientNetworking.Models.Commerce.PlayerItem;
using VerifyCouponsRequest = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsRequest;
using CouponRedeemData = ClientNetworking.Models.Commerce.Coupon.CouponRedeemData;
using CouponStatusData = ClientNetworking.Models.Commerce.Coupon.CouponStatusData;
using RedeemCouponsRequest = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsRequest;
using RedeemCouponsResponse = ClientNetworking.Models.Commerce.Coupon.RedeemCouponsResponse;
using VerifyCouponsResponse = ClientNetworking.Models.Commerce.Coupon.VerifyCouponsResponse;

namespace ClientNetworking.Flatbuffers
{
    internal static class Commerce
    {
        /// <summary>
        /// Reads the purchase count vector and copies each present entry into a PurchaseCountInfo.
        /// Entries whose accessor has no value are skipped, so the list can be shorter than
        /// PurchaseCountsLength: a length of 3 with one empty entry yields 2 infos.
        /// </summary>
        internal static BatchPurchaseCountsResponse DecodeBatchPurchaseCountsResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.BatchPurchaseCountsResponse
                .GetRootAsBatchPurchaseCountsResponse(bytes);
            var purchaseCountInfos = new List<PurchaseCountInfo>();

            for (var i = 0; i < action.PurchaseCountsLength; i++)
            {
                if (action.PurchaseCounts(i).HasValue)
                {
                    var purchaseCount = action.PurchaseCounts(i).Value;
                    var purchaseCountInfo = new PurchaseCountInfo(
                        purchaseCount.AccountId,
                        purchaseCount.ShopOfferingId,
                        purchaseCount.PurchaseCount,
                        purchaseCount.PurchaseLimit);

                    purchaseCountInfos.Add(purchaseCountInfo);
                }
            }
            return new BatchPurchaseCountsResponse(purchaseCountInfos);
        }

        /// <summary>
        /// Copies each present shop offering into a ShopOfferingInfo, field by field. Absent
        /// entries are dropped, as in the purchase count decoder, so positions in the returned list
        /// need not match vector indices.
        /// </summary>
        internal static GetActiveShopOfferingsResponse DecodeGetActiveShopOfferingsResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.GetActiveShopOfferingsResponse
                .GetRootAsGetActiveShopOfferingsResponse(bytes);
            var shopOfferingInfos = new List<ShopOfferingInfo>();
            for (var i = 0; i < action.ShopOfferingInfosLength; i++)
            {
                if (action.ShopOfferingInfos(i).HasValue)
                {
                    var shopOfferingInfo = action.ShopOfferingInfos(i).Value;
                    var offering = new ShopOfferingInfo
                    {
                        shopOfferingId = shopOfferingInfo.ShopOfferingId,
                        offerStartsOn = shopOfferingInfo.OfferStartsOn,
                        offerEndsOn = shopOfferingInfo.OfferEndsOn,
                        name = shopOfferingInfo.Name,
                        description = shopOfferingInfo.Description,
                        limited = shopOfferingInfo.Limited,
                        limitCount = shopOfferingInfo.LimitCount,
                        priceData = shopOfferingInfo.PriceData,
                        offeringData = shopOfferingInfo.OfferingData
                    };
                    shopOfferingInfos.Add(offering);
                }
            }

            return new GetActiveShopOfferingsResponse(shopOfferingInfos);
        }

        /// <summary>
        /// Gathers the invalid offering ids into a list through ConvertStringList.
        /// PurchaseStatusConverter maps the wire status to the model's status type before the
        /// response is built.
        /// </summary>
        internal static PurchaseShopOfferingsResponse DecodePurchaseShopOfferingsResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.PurchaseShopOfferingsResponse
                .GetRootAsPurchaseShopOfferingsResponse(bytes);
            var invalidShopOfferings = action.InvalidShopOfferingsLength.ConvertStringList(action.InvalidShopOfferings);

            return new PurchaseShopOfferingsResponse(
                action.InvoiceId,
                PurchaseStatusConverter.Transform(action.Status),
                action.Message,
                invalidShopOfferings,
                action.EngineResponse);
        }

        /// <summary>
        /// Only the status field is carried into the model.
        /// </summary>
        internal static GetInvoiceStatusResponse DecodeGetInvoiceStatusResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.GetInvoiceStatusResponse
                .GetRootAsGetInvoiceStatusResponse(bytes);

            return new GetInvoiceStatusResponse(action.Status);
        }

        /// <summary>
        /// Fills the response from the root table. The per-coupon results go through ConvertList
        /// with ReadCouponRedeemData as the element converter; the generic arguments name the wire
        /// type first and the model type second.
        /// </summary>
        internal static RedeemCouponsResponse DecodeRedeemCouponsResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.RedeemCouponsResponse
                .GetRootAsRedeemCouponsResponse(bytes);
            var response = new RedeemCouponsResponse();
            response.locale = action.Locale;
            response.localizedError = action.LocalizedError;
            response.redeemCouponResults = action.RedeemCouponResultsLength.ConvertList<
                com.daldedor.studio.contracts.client_commerce.CouponRedeemData,
                ClientNetworking.Models.Commerce.Coupon.CouponRedeemData>(
                new Decoding.Accessor<com.daldedor.studio.contracts.client_commerce.CouponRedeemData>(
                    action.RedeemCouponResults),
                ReadCouponRedeemData);

            return response;
        }

        /// <summary>
        /// Converts one wire coupon redeem entry by copying its scalar and string fields and
        /// building three lists of grants. Currencies become PlayerCurrency by name and count, and
        /// items go through ReadPlayerItem. Each granted collection gets its own nested ConvertList
        /// over its items, so one granted collection of four items becomes one PlayerCollection
        /// holding four PlayerItems.
        /// </summary>
        private static CouponRedeemData ReadCouponRedeemData(com.daldedor.studio.contracts.client_commerce.CouponRedeemData table)
        {
            var couponRedeemData = new CouponRedeemData();
            couponRedeemData.couponCode = table.CouponCode;
            couponRedeemData.productId = table.ProductId;
            couponRedeemData.redemptionSuccessful = table.RedemptionSuccessful;
            couponRedeemData.totalRedeemed = table.TotalRedeemed;
            couponRedeemData.redemptionLimit = table.RedemptionLimit;
            couponRedeemData.localizedName = table.LocalizedName;
            couponRedeemData.localizedError = table.LocalizedError;
            couponRedeemData.productLocId = table.ProductLocId;
            couponRedeemData.grantedProductLocId = table.GrantedProductLocId;
            couponRedeemData.codeGroupName = table.CodeGroupName;
            couponRedeemData.grantedCurrency = table.GrantedCurrencyLength.ConvertList(
                new Decoding.Accessor<com.daldedor.studio.contracts.client_commerce.PlayerCurrency>(table.GrantedCurrency),
                arg => new PlayerCurrency(arg.Name, arg.Count));
            couponRedeemData.grantedItems = table.GrantedItemsLength.ConvertList<
                com.daldedor.studio.contracts.client_models.PlayerItem,
                PlayerItem>(
                new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerItem>(table.GrantedItems),
                ReadPlayerItem);
            // The PlayerCollection constructor takes its arguments in this order: id, name, items,
            // metadata, server-authoritative metadata, version. The two metadata arguments must
            // stay in this order, because swapping them would still compile but mix up the fields.
            couponRedeemData.grantedCollections = table.GrantedCollectionsLength.ConvertList(
                new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerCollection>(table.GrantedCollections),
                arg => new PlayerCollection(
                    arg.Id,
                    arg.Name,
                    arg.ItemsLength.ConvertList<
                        com.daldedor.studio.contracts.client_models.PlayerItem,
                        PlayerItem>(
                        new Decoding.Accessor<com.daldedor.studio.contracts.client_models.PlayerItem>(arg.Items),
                        ReadPlayerItem),
                    arg.Metadata,
                    arg.ServerAuthoritativeMetadata,
                    arg.Version));
            return couponRedeemData;
        }

        /// <summary>
        /// Decodes verification results with an explicit loop instead of ConvertList. The list is
        /// sized to CouponResultsLength up front. Each entry is read with .Value and no HasValue
        /// check, so the result has one element per vector entry, in order.
        /// </summary>
        internal static VerifyCouponsResponse DecodeVerifyCouponsResponse(ByteBuffer bytes)
        {
            var action = global::com.daldedor.studio.contracts.client_commerce.VerifyCouponsResponse
                .GetRootAsVerifyCouponsResponse(bytes);
            var list = new List<CouponStatusData>(action.CouponResultsLength);
            for (var i = 0; i < action.CouponResultsLength; i++)
            {
                var couponResult = action.CouponResults(i).Value;
                var couponResults = new CouponStatusData();
                couponResults.couponCode = couponResult.CouponCode;
                couponResults.productId = couponResult.ProductId;
                couponResults.validationStatus = couponResult.ValidationStatus;
                couponResults.totalRedeemed = couponResult.TotalRedeemed;
                couponResults.totalAfterRedemption = couponResult.TotalAfterRedemption;
                couponResults.redemptionLimit = couponResult.RedemptionLimit;
                couponResults.localizedName = couponResult.LocalizedName;
                couponResults.localizedError = couponResult.LocalizedError;
                couponResults.productLocId = couponResult.ProductLocId;
                couponResults.grantedProductLocId = couponResult.GrantedProductLocId;
                couponResults.codeGroupName = couponResult.CodeGroupName;
                list.Add(couponResults);
            }

            // Locale and the top-level error are copied after the list is built. The order of
            // these assignments does not affect the result.
            var response = new VerifyCouponsResponse();
            response.couponResults = list;
            response.locale = action.Locale;
            response.localizedError = action.LocalizedError;
            return response;
        }

        /// <summary>
        /// Writes the offering ids as a string vector and wraps it in the root table. The ids
        /// vector has to be complete before the root table is created.
        /// </summary>
        internal static void EncodeBatchPurchaseCountsRequest(FlatBufferBuilder builder, BatchPurchaseCountsRequest request)
        {
            var shopOfferingIdsOffset = builder.CreateStrings(request.shopOfferingIds, "");
            var vectorOffset = com.daldedor.studio.contracts.client_commerce.BatchPurchaseCountsRequest
                .CreateShopOfferingIdsVector(builder, shopOfferingIdsOffset);
            var offset = com.daldedor.studio.contracts.client_commerce.BatchPurchaseCountsRequest
                .CreateBatchPurchaseCountsRequest(
                    builder,
                    vectorOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Throws ArgumentException before anything is written when the idempotency key is null or
        /// empty, so a failed call leaves the builder untouched. Otherwise it writes the key, one
        /// PurchaseRequestDatum per detail, the details vector and the root table, in that order.
        /// </summary>
        internal static void EncodePurchaseShopOfferingsRequest(
            FlatBufferBuilder builder,
            PurchaseShopOfferingsRequest request)
        {
            if (string.IsNullOrEmpty(request.idempotencyKey))
            {
                throw new ArgumentException($"Idempotency key cannot be null");
            }

            var idempotencyKeyOffset = builder.CreateString(request.idempotencyKey);
            var requestDetailOffsets = new Offset<com.daldedor.studio.contracts.client_commerce.PurchaseRequestDatum>[request.purchaseRequestDetails.Count];
            // Each detail's offering id string is created just before its datum table. This is
            // allowed because the previous datum is already finished when the next string starts.
            for (var i = 0; i < request.purchaseRequestDetails.Count; i++)
            {
                var requestDetail = request.purchaseRequestDetails[i];
                var shopOfferingIdOffset = builder.CreateString(requestDetail.shopOfferingId);
                requestDetailOffsets[i] = com.daldedor.studio.contracts.client_commerce.PurchaseRequestDatum.CreatePurchaseRequestDatum(
                    builder,
                    shopOfferingIdOffset,
                    requestDetail.quantity);
            }
            var requestDetailsOffset = com.daldedor.studio.contracts.client_commerce.PurchaseShopOfferingsRequest.CreatePurchaseRequestDetailsVector(
                builder,
                requestDetailOffsets);
            // The gameContext byte array is created inside an argument expression. C# evaluates
            // arguments before the call, so the array is still written ahead of the root table.
            var offset = com.daldedor.studio.contracts.client_commerce.PurchaseShopOfferingsRequest.CreatePurchaseShopOfferingsRequest(
                builder,
                requestDetailsOffset,
                idempotencyKeyOffset,
                builder.CreateByteArrayOrNull(request.gameContext));

            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Writes the coupon code vector and the locale string, then the root table that refers to
        /// both. The verify encoder below follows the same sequence for its own message type.
        /// </summary>
        internal static void EncodeRedeemCouponsRequest(
            FlatBufferBuilder builder,
            RedeemCouponsRequest request)
        {
            var couponCodesOffset = builder.CreateStrings(
                request.couponCodes,
                "Coupon code cannot be null");
            var vectorOffset = com.daldedor.studio.contracts.client_commerce.RedeemCouponsRequest
                .CreateCouponCodesVector(builder, couponCodesOffset);
            var localeOffset = builder.CreateString(request.locale);
            var offset = com.daldedor.studio.contracts.client_commerce.RedeemCouponsRequest
                .CreateRedeemCouponsRequest(
                    builder,
                    vectorOffset,
                    localeOffset);
            builder.Finish(offset.Value);
        }

        internal static void EncodeVerifyCouponsRequest(
            FlatBufferBuilder builder,
            VerifyCouponsRequest request)
        {
            var couponCodesOffset = builder.CreateStrings(
                request.couponCodes,
                "Coupon code cannot be null");
            var vectorOffset = com.daldedor.studio.contracts.client_commerce.VerifyCouponsRequest
                .CreateCouponCodesVector(builder, couponCodesOffset);
            var localeOffset = builder.CreateString(request.locale);
            var offset = com.daldedor.studio.contracts.client_commerce.VerifyCouponsRequest
                .CreateVerifyCouponsRequest(
                    builder,
                    vectorOffset,
                    localeOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Writes a table that holds only the invoice id string.
        /// </summary>
        internal static void EncodeGetInvoiceRequest(FlatBufferBuilder builder, GetInvoiceRequest request)
        {
            var invoiceIdOffset = builder.CreateString(request.invoiceId);
            var offset = global::com.daldedor.studio.contracts.client_commerce.GetInvoiceRequest.CreateGetInvoiceRequest(
                builder,
                invoiceIdOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Maps a wire item to the model by its hi, lo and count fields. ConvertList receives it as
        /// a method group both for granted items and for items inside granted collections.
        /// </summary>
        internal static PlayerItem ReadPlayerItem(com.daldedor.studio.contracts.client_models.PlayerItem arg)
        {
            return new PlayerItem(arg.Hi, arg.Lo, arg.Count);
        }
    }
}
