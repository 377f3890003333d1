/*
 * Holds the FriendInfo list for the friends reply; null until assigned.
 */
using System.Collections.Generic;
using ClientNetworking.Models.Friend;
using Google.FlatBuffers;

namespace ClientNetworking.Models.Friend
{
    public class GetAllFriendsResponse
    {
        public List<FriendInfo> friendInfos;
    }
}
