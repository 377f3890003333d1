/*
 * Holds the validation result for one coupon code. Instead of a success flag it has a status
 * string, and it gives the redeemed count both before and after redemption.
 */
namespace ClientNetworking.Models.Commerce
{
    public class CouponStatusData
    {
        public string couponCode;
        public string productId;
        public string validationStatus;
        public int totalRedeemed;
        public int totalAfterRedemption;
        public int redemptionLimit;
        public string localizedName;
        public string localizedError;
        public string productLocId;
        public string grantedProductLocId;
        public string codeGroupName;
    }
}
