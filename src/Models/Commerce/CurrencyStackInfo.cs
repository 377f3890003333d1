/*
 * Describes one wallet currency stack by name and long quantity, plus two int fields marked
 * Obsolete. The constructor still assigns all four and ToString prints all four, so the obsolete
 * fields keep whatever value the caller passed.
 */
using System;

namespace ClientNetworking.Models.Commerce
{
    public class CurrencyStackInfo
    {
        [Obsolete("Obsolete; always 0.")]
        public int currencyId;
        public string name;
        [Obsolete("Obsolete; always 0.")]
        public int version;
        public long quantity;

        public CurrencyStackInfo(int currencyId, string name, int version, long quantity)
        {
            this.currencyId = currencyId;
            this.name = name;
            this.version = version;
            this.quantity = quantity;
        }

        public override string ToString()
        {
            return $"{nameof(currencyId)}: {currencyId}, {nameof(name)}: {name}, {nameof(version)}: {version}, {nameof(quantity)}: {quantity}";
        }
    }
}
