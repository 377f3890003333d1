/*
 * Defines three immutable reward value types: a named currency amount, an item counted under a hi
 * and lo pair of longs, and a named collection that groups items with two metadata strings and a
 * version. Each has a ToString that prints its fields as name: value pairs.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class PlayerCurrency
    {
        public readonly string name;
        /// <summary>
        /// Counts are long here but int in PlayerItem.
        /// </summary>
        public readonly long count;

        public PlayerCurrency(string name, long count)
        {
            this.name = name;
            this.count = count;
        }

        public override string ToString()
        {
            return $"{nameof(name)}: {name}, {nameof(count)}: {count}";
        }
    }

    public class PlayerItem
    {
        public readonly long hi;
        public readonly long lo;
        public readonly int count;

        public PlayerItem(long hi, long lo, int count)
        {
            this.hi = hi;
            this.lo = lo;
            this.count = count;
        }

        public override string ToString()
        {
            return $"{nameof(hi)}: {hi}, {nameof(lo)}: {lo}, {nameof(count)}: {count}";
        }
    }

    public class PlayerCollection
    {
        public readonly string id;
        public readonly string name;
        /// <summary>
        /// readonly fixes only the reference; whoever holds the list can still change its contents.
        /// </summary>
        public readonly List<PlayerItem> items;
        public readonly string metadata;
        public readonly string serverAuthoritativeMetadata;
        public readonly long version;


        public PlayerCollection(string id, string name, List<PlayerItem> items, string metadata, string serverAuthoritativeMetadata, long version)
        {
            this.id = id;
            this.name = name;
            this.items = items;
            this.metadata = metadata;
            this.serverAuthoritativeMetadata = serverAuthoritativeMetadata;
            this.version = version;
        }

        /// <summary>
        /// Prints every field except version; the items list is formatted by Util.Utils.DumpList.
        /// </summary>
        public override string ToString()
        {
            return $"{nameof(id)}: {id}, {nameof(name)}: {name}, {nameof(items)}: {Util.Utils.DumpList(items)}, " +
                $"{nameof(metadata)}: {metadata}, {nameof(serverAuthoritativeMetadata)}: {serverAuthoritativeMetadata}";
        }
    }
}
