/*
 * Holds one PurchaseCountInfo per returned offering; the field is public and mutable, and the
 * constructor keeps the caller's list.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class BatchPurchaseCountsResponse
    {
        public List<PurchaseCountInfo> purchaseCounts;

        public BatchPurchaseCountsResponse(List<PurchaseCountInfo> purchaseCounts)
        {
            this.purchaseCounts = purchaseCounts;
        }
    }
}
