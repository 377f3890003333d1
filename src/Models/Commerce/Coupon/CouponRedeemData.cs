/*
 * Per-code result of a coupon redemption: success flag, redemption totals and limit, localized
 * text and ids, and the currency, items and collections granted. All fields are public with no
 * constructor, so unset ones stay null, zero or false.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce.Coupon
{
    public class CouponRedeemData
    {
        public string couponCode;
        public string productId;
        public bool redemptionSuccessful;
        public int totalRedeemed;
        public int redemptionLimit;
        public string localizedName;
        public string localizedError;
        public string productLocId;
        public string grantedProductLocId;
        public string codeGroupName;
        public List<PlayerCurrency> grantedCurrency;
        public List<PlayerItem> grantedItems;
        public List<PlayerCollection> grantedCollections;
    }
}
