/*
 * Full contents of one collection: its items, both metadata strings and a version number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class GetCollectionResponse
    {
        public string collectionId;
        public string name;
        public List<CountedItem> items;
        public string metadata;
        public string serverAuthoritativeMetadata;
        public long version;

        public override string ToString()
        {
            // Items are joined through CountedItem.ToString, e.g. items : <hi: 1, lo: 2, count:
            // 3>, and version comes last in the line.
            return "collectionId : " + collectionId + ", name : " + name + ", items : " + string.Join(", ", items) + ", metadata : " + metadata + ", serverAuthoritativeMetadata : " + serverAuthoritativeMetadata + ", "
                + string.Format("{0} : {1}", nameof(version), version);
        }
    }
}
