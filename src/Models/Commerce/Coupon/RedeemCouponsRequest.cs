/*
 * Lists the coupon codes to redeem together with a locale string.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce.Coupon
{
    public class RedeemCouponsRequest
    {
        public List<string> couponCodes;
        public string locale;
    }
}
