/*
 * One progression's id, status string and string-to-string metadata. ToString lists all three,
 * dumping the map through Utils.DumpDictionary.
 */
using System.Collections.Generic;
using ClientNetworking.Util;

namespace ClientNetworking.Models.Inventory
{
    public class GetProgressionResponse
    {
        public string ProgressionId;
        public string ProgressionStatus;
        public Dictionary<string, string> ProgressionMeta;

        public override string ToString()
        {
            return "ProgressionId: " + ProgressionId + ", " + "ProgressionStatus: " + ProgressionStatus + ", " + "ProgressionMeta: " + Utils.DumpDictionary(ProgressionMeta);
        }
    }
}
