/*
 * An item identified by two long halves, with a count.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Inventory
{
    public class CountedItem
    {
        public long hi;
        public long lo;
        public int count;

        /// <summary>
        /// Leaves hi, lo and count at zero.
        /// </summary>
        public CountedItem()
        {
        }

        public CountedItem(long hi, long lo, int count)
        {
            this.hi = hi;
            this.lo = lo;
            this.count = count;
        }

        /// <summary>
        /// E.g. hi 1, lo 2, count 3 gives &lt;hi: 1, lo: 2, count: 3&gt;.
        /// </summary>
        public override string ToString()
        {
            return string.Format("<{0}: {1}, {2}: {3}, {4}: {5}>", nameof(hi), hi, nameof(lo), lo, nameof(count), count);
        }
    }
}
