/*
 * Gives one CouponRedeemData per code, plus the locale and an error for the request as a whole.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class RedeemCouponsResponse
    {
        public List<CouponRedeemData> redeemCouponResults;
        public string locale;
        public string localizedError;
    }
}
