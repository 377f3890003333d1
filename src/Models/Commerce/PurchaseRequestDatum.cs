/*
 * One line of a purchase request: an offering id and a quantity. ToString gives a compact form;
 * for example id "gems" with quantity 2 prints "(id:gems,quantity:2)".
 */
namespace ClientNetworking.Models.Commerce
{
    public class PurchaseRequestDatum
    {
        public string shopOfferingId;
        public int quantity;

        public PurchaseRequestDatum(string shopOfferingId, int quantity)
        {
            this.shopOfferingId = shopOfferingId;
            this.quantity = quantity;
        }

        public override string ToString()
        {
            return $"(id:{this.shopOfferingId},quantity:{this.quantity})";
        }
    }
}
