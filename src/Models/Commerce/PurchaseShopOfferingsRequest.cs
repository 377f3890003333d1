/*
 * Bundles the purchase lines with an idempotency key and an opaque game context byte array. The
 * lines and key are readonly references, while gameContext can be reassigned after construction;
 * nothing is copied.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class PurchaseShopOfferingsRequest
    {
        public readonly List<PurchaseRequestDatum> purchaseRequestDetails;
        public readonly string idempotencyKey;
        public byte[] gameContext;

        public PurchaseShopOfferingsRequest(List<PurchaseRequestDatum> purchaseRequestDetails, string idempotencyKey, byte[] gameContext)
        {
            this.purchaseRequestDetails = purchaseRequestDetails;
            this.idempotencyKey = idempotencyKey;
            this.gameContext = gameContext;
        }
    }
}
