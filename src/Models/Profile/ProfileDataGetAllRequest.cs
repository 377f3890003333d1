/*
 * Asks for every profile entry of the given owner.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.Profile
{
    public class ProfileDataGetAllRequest
    {
        public readonly string owner;

        public ProfileDataGetAllRequest(string owner)
        {
            this.owner = owner;
        }
    }
}
