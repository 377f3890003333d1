/*
 * Wraps the list of ShopOfferingInfo for the active-offerings reply; the caller's list is kept,
 * not copied.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class GetActiveShopOfferingsResponse
    {
        public List<ShopOfferingInfo> shopOfferingInfos;

        public GetActiveShopOfferingsResponse(List<ShopOfferingInfo> shopOfferingInfos)
        {
            this.shopOfferingInfos = shopOfferingInfos;
        }
    }
}
