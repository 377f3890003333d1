/*
 * Wraps several progression responses; ToString dumps the list through Utils.DumpList under a
 * fixed label.
 */
using System.Collections.Generic;
using ClientNetworking.Util;

namespace ClientNetworking.Models.Inventory
{
    public class GetProgressionsResponse
    {
        public List<GetProgressionResponse> ProgressionResponses;

        public override string ToString()
        {
            return "ProgresionResponses: " + Utils.DumpList(ProgressionResponses);
        }
    }
}
