/*
 * Translates the client_commerce contract's purchase status into the model enum of the same name
 * in this namespace.
 */
using System;
using com.daldedor.studio.contracts.client_commerce;

namespace ClientNetworking.Models.Commerce
{
    public class PurchaseStatusConverter
    {
        /// <summary>
        /// The contract type is written out in full because a bare PurchaseStatus here resolves to
        /// the model enum in ClientNetworking.Models.Commerce. Only DENIED, MISSING_FUNDS,
        /// IN_PROGRESS and PAID are mapped; any other value, such as an unmapped contract member or
        /// a cast integer, throws ArgumentException.
        /// </summary>
        public static PurchaseStatus Transform(com.daldedor.studio.contracts.client_commerce.PurchaseStatus clientPurchaseStatus)
        {
            switch(clientPurchaseStatus)
            {
                case com.daldedor.studio.contracts.client_commerce.PurchaseStatus.DENIED: return PurchaseStatus.DENIED;
                case com.daldedor.studio.contracts.client_commerce.PurchaseStatus.MISSING_FUNDS: return PurchaseStatus.MISSING_FUNDS;
                case com.daldedor.studio.contracts.client_commerce.PurchaseStatus.IN_PROGRESS: return PurchaseStatus.IN_PROGRESS;
                case com.daldedor.studio.contracts.client_commerce.PurchaseStatus.PAID: return PurchaseStatus.PAID;
                default: throw new ArgumentException("Unknown purchase status from the client_commerce contract.");
            }
        }
    }
}
