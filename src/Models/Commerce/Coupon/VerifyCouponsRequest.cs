/*
 * Lists the coupon codes to check together with a locale string; same shape as
 * RedeemCouponsRequest.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce.Coupon
{
    public class VerifyCouponsRequest
    {
        public List<string> couponCodes;
        public string locale;
    }
}
