/*
 * Holds the result of redeeming one coupon code: a success flag, the redeemed count and limit,
 * localized name and error text, and the currency, items and collections it granted.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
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
