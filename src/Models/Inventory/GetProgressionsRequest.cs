/*
 * Lists the progression ids to fetch; ToString dumps them through Utils.DumpList.
 */
using System.Collections.Generic;
using ClientNetworking.Util;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class GetProgressionsRequest
    {
        public List<string> ProgressionIds;

        public override string ToString()
        {
            return "ProgressionIds: " + Utils.DumpList(ProgressionIds);
        }
    }
}
