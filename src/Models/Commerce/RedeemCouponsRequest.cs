/*
 * Lists the coupon codes to redeem and the locale for localized results.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class RedeemCouponsRequest
    {
        public List<string> couponCodes;
        public string locale;
    }
}
