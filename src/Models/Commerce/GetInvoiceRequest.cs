/*
 * Carries the id of the one invoice to look up.
 */
namespace ClientNetworking.Models.Commerce
{
    public class GetInvoiceRequest
    {
        public readonly string invoiceId;

        public GetInvoiceRequest(string invoiceId)
        {
            this.invoiceId = invoiceId;
        }
    }
}
