/*
 * Holds an invoice's status as free text rather than an enum; ToString prints it as "status:
 * value".
 */
namespace ClientNetworking.Models.Commerce
{
    public class GetInvoiceStatusResponse
    {
        public string status;

        public GetInvoiceStatusResponse(string status)
        {
            this.status = status;
        }

        public override string ToString()
        {
            return $"{nameof(status)}: {status}";
        }
    }
}
