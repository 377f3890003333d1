/*
 * Bundles a claim query: a list of keys, a list of config document ids, flags asking for inventory
 * and wallet data, and a context byte array, each stored as given.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Query
{
    public class ClaimQueryRequest
    {
        public List<string> keys;
        public List<string> configDocIds;
        public bool inventoryNeeded;
        public bool walletNeeded;
        public byte[] context;

        public ClaimQueryRequest(List<string> keys, List<string> configDocIds, bool inventoryNeeded, bool walletNeeded, byte[] context)
        {
            this.keys = keys;
            this.configDocIds = configDocIds;
            this.inventoryNeeded = inventoryNeeded;
            this.walletNeeded = walletNeeded;
            // The list and array references are stored as passed, so changes the caller makes to
            // them later show through this request.
            this.context = context;
        }

    }
}
