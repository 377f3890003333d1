/*
 * Carries the shop offering ids whose purchase counts are requested; the list is stored by
 * reference, not copied.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class BatchPurchaseCountsRequest
    {
        public readonly List<string> shopOfferingIds;

        public BatchPurchaseCountsRequest(List<string> shopOfferingIds)
        {
            this.shopOfferingIds = shopOfferingIds;
        }
    }
}
