/*
 * Per-code result of coupon verification, shaped like CouponRedeemData but with a validation
 * status string and a totalAfterRedemption count in place of a success flag and granted rewards.
 */
namespace ClientNetworking.Models.Commerce.Coupon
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
