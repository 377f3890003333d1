/*
 * Holds one CouponRedeemData per redeemed code, plus a locale and a response-wide localized error
 * string.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce.Coupon
{
    public class RedeemCouponsResponse
    {
        public List<CouponRedeemData> redeemCouponResults;
        public string locale;
        public string localizedError;
    }
}
