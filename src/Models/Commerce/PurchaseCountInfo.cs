/*
 * Records, for one account and shop offering, how many purchases have been made and the purchase
 * limit, both as longs. Fields are public and mutable after construction.
 */
namespace ClientNetworking.Models.Commerce
{
    public class PurchaseCountInfo
    {
        public string accountId;
        public string shopOfferingId;
        public long purchaseCount;
        public long purchaseLimit;

        public PurchaseCountInfo(string accountId, string shopOfferingId, long purchaseCount, long purchaseLimit)
        {
            this.accountId = accountId;
            this.shopOfferingId = shopOfferingId;
            this.purchaseCount = purchaseCount;
            this.purchaseLimit = purchaseLimit;
        }
    }
}
