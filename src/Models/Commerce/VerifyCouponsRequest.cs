/*
 * Lists the coupon codes to verify and the locale for localized results.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class VerifyCouponsRequest
    {
        public List<string> couponCodes;
        public string locale;
    }
}
