/*
 * Holds one CouponStatusData per checked code, plus a locale and a response-wide localized error
 * string.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce.Coupon
{
    public class VerifyCouponsResponse
    {
        public List<CouponStatusData> couponResults;
        public string locale;
        public string localizedError;
    }
}
