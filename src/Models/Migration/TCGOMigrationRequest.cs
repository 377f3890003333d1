/*
 * Asks for a migration; dryRun defaults to false when omitted.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Migration
{
    public class TCGOMigrationRequest
    {
        public readonly bool dryRun;

        public TCGOMigrationRequest(bool dryRun = false)
        {
            this.dryRun = dryRun;
        }
    }
}
