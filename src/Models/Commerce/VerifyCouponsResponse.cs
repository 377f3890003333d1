/*
 * Gives one CouponStatusData per code, with the locale and an error for the whole request.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class VerifyCouponsResponse
    {
        public List<CouponStatusData> couponResults;
        public string locale;
        public string localizedError;
    }
}
