/*
 * Holds the id of the joined game; ToString prints it as gameId: value.
 */
using Newtonsoft.Json;

namespace ClientNetworking.Models.GameServer
{
    public class JoinGameResponse
    {
        public string gameId;

        public override string ToString()
        {
            return "gameId: " + gameId;
        }
    }
}
