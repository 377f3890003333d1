/*
 * Migration result: the version, the items and currencies granted, a count of items not migrated,
 * and invoice ids.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Migration
{
    public class TCGOMigrationResponse
    {
        public int migrationVersion;
        public List<TCGOMigrationGrantedItem> itemsMigrated;
        public List<TCGOMigrationGrantedCurrency> currencyGranted;
        public int itemsNotMigrated;
        public List<string> migrationInvoiceIds;
    }
}
