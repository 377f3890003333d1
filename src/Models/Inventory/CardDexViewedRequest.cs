/*
 * Lists the card ids to report as viewed.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Inventory
{
    public class CardDexViewedRequest
    {
        public List<string> CardIds;
    }
}
