/*
 * An inventory snapshot: counted items, a version and currency stacks.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Commerce;
using ClientNetworking.Util;
using Newtonsoft.Json;


namespace ClientNetworking.Models.Inventory
{
    public class GetInventoryResponse
    {
        public List<CountedItem> items;
        public long version;
        public List<CurrencyStackInfo> currencies;

        public override string ToString()
        {
            // Both lists go through Utils.DumpList, and the version comes first in the text.
            return string.Format("Version: {0}, Items: {1}, Currencies: {2}", version, Utils.DumpList(items), Utils.DumpList(currencies));
        }
    }
}
