/*
 * Result of a shop purchase: an invoice id, a status, a message, the ids of any offerings listed
 * as invalid, and an engine response string. The status is the PurchaseStatus enum of this
 * namespace, the same type PurchaseStatusConverter.Transform returns.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class PurchaseShopOfferingsResponse
    {
        public string invoiceId;
        public PurchaseStatus purchaseStatus;
        public string message;
        public List<string> invalidShopOfferings;
        public string engineResponse;

        public PurchaseShopOfferingsResponse(string invoiceId, 
            PurchaseStatus purchaseStatus,
            string message,
            List<string> invalidShopOfferings,
            string engineResponse)
        {
            this.invoiceId = invoiceId;
            this.purchaseStatus = purchaseStatus;
            this.message = message;
            this.invalidShopOfferings = invalidShopOfferings;
            this.engineResponse = engineResponse;
        }
    }
}
