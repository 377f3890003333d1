// Stand-in backend: friends, matchmaking, direct matches and games.
namespace StandInBackend
{
    public sealed partial class StandInServer
    {
        private void AddFriendAndGameRoutes()
        {
        }
    }

    internal static partial class Wire
    {
        private static void SocialWire()
        {
        }
    }
}
