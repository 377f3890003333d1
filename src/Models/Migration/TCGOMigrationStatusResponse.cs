/*
 * Migration status plus the invoice ids tied to it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Migration
{
    public class TCGOMigrationStatusResponse
    {
        public TCGOMigrationStatus status;
        public List<string> migrationInvoiceIds;
    }
}
