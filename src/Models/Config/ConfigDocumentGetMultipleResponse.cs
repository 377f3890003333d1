/*
 * Holds returned documents in a string-keyed dictionary that stays null until assigned.
 */
using System.Collections.Generic;

namespace ClientNetworking.Models.Config
{
    public class ConfigDocumentGetMultipleResponse
    {
        public Dictionary<string, ConfigDocumentGetResponse> documents;
    }
}
