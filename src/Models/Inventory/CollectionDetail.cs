/*
 * Describes a collection by id, name, metadata string and list of CountedItem. The parameterless
 * constructor leaves every field null. In the other constructor, metadata comes before items in
 * the parameter order.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Inventory
{
    public class CollectionDetail
    {
        public string id;
        public string name;
        public List<CountedItem> items;
        public string metadata;

        public CollectionDetail()
        {
        }

        public CollectionDetail(string id, string name, string metadata, List<CountedItem> items)
        {
            this.id = id;
            this.name = name;
            this.metadata = metadata;
            this.items = items;
        }

    }
}
