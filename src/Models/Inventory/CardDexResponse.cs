/*
 * Maps each card id to its card dex entry.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Inventory
{
    public class CardDexResponse
    {
        public Dictionary<string, CardDexEntry> CardIdToDataDictionary;
    }
}
