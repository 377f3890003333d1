/*
 * Holds the answer to a purchase query. It has an allowed flag, dictionaries of currency,
 * inventory and profile values to update, dictionaries of what is missing, and an optional wallet
 * version. It also keeps a private denial, metadata and client response, which only ToString
 * exposes. The full constructor takes the denial as a JSON string and parses it into a
 * PurchaseDenial.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace ClientNetworking.Models.Commerce
{
    public class PurchaseDenial
    {
        private long code;
        private string message;

        /// <summary>
        /// The fields are private and this is the only constructor, so Json.NET fills a
        /// PurchaseDenial through it, matching the JSON keys to the parameter names code and
        /// message.
        /// </summary>
        public PurchaseDenial(long code, String message)
        {
            this.code = code;
            this.message = message;
        }

        public override string ToString()
        {
            return string.Format("PurchaseQueryResposne<code:{0},message:{1}>", code, message);
        }
    }

    public class PurchaseQueryResponse
    {
        public bool allowed;
        public Dictionary<string, long> currencyToUpdate;
        public Dictionary<string, int> inventoryToUpdate;
        public Dictionary<string, string> profileDataToUpdate;

        public Dictionary<string, long> missingCurrency;
        public Dictionary<string, int> missingInventoryItems;
        public Dictionary<string, string> missingProfileData;
        /// <summary>
        /// Neither constructor sets this, so it stays null unless it is assigned directly.
        /// </summary>
        public int? walletVersion;

        private PurchaseDenial denial;
        private string metadata;
        private string clientResponse;


        /// <summary>
        /// Leaves every field at its default, so the dictionaries, denial, metadata and
        /// clientResponse are all null.
        /// </summary>
        public PurchaseQueryResponse()
        {
        }

        public PurchaseQueryResponse(bool allowed, Dictionary<string, long> currencyToUpdate,  Dictionary<string, int> inventoryToUpdate, Dictionary<string, string> profileDataToUpdate,
             Dictionary<string, long> missingCurrency, Dictionary<string, int> missingInventoryItems, Dictionary<string, string> missingProfileData, string denial, string metadata, string clientResponse)
        {
            this.allowed = allowed;
            this.currencyToUpdate = currencyToUpdate;
            this.inventoryToUpdate = inventoryToUpdate;
            this.profileDataToUpdate = profileDataToUpdate;

            this.missingCurrency = missingCurrency;
            this.missingInventoryItems = missingInventoryItems;
            this.missingProfileData = missingProfileData;

            // The denial JSON is parsed here, so a denial string in any other shape fails when the
            // object is built, not later.
            this.denial = JsonConvert.DeserializeObject<PurchaseDenial>(denial);
            this.metadata = metadata;
            this.clientResponse = clientResponse;
        }

        public override string ToString()
        {
            // Prints only the flag and the private fields, not the dictionaries; a null denial,
            // metadata or clientResponse prints as empty text.
            return string.Format("(Purchase Query Response:(allowed:{0},denial:{1},metadata:{2},clientResponse:{3}))", allowed, denial, metadata, clientResponse);
        }
    }
}
