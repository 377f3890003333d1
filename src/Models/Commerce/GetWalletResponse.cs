/*
 * Holds a list of currency stacks together with an int wallet version. ToString prints the version
 * first, then the stacks as formatted by Util.Utils.DumpList, for example "Version: 3, Currency:
 * ...".
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class GetWalletResponse
    {
        public List<CurrencyStackInfo> currencyStacks;
        public int version;

        public GetWalletResponse(List<CurrencyStackInfo> currencyStacks, int version)
        {
            this.currencyStacks = currencyStacks;
            this.version = version;
        }

        public override string ToString()
        {
            return $"Version: {version}, Currency: {Util.Utils.DumpList(currencyStacks)}";
        }
    }
}
