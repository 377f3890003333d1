/*
 * Converts friend-service messages between FlatBuffers wire form and the client model types. Each
 * Decode method reads a root table from the ByteBuffer it is given and copies its fields into a
 * model. Each Encode method writes a request model into the given FlatBufferBuilder and ends with
 * Finish, which makes that table the buffer's root. Profile key/value lists go through
 * Decoding.ConvertList with Profile.ReadProfileKeyValue, and signed account ids go through
 * ReadSignedAccountId. Encoders create every string and vector before the table that refers to
 * them, because FlatBuffers does not allow creating those while a table is open.
 */
using System.Collections.Generic;
using ClientNetworking.Models;
using ClientNetworking.Models.Friend;
using Google.FlatBuffers;
using FriendInfo = ClientNetworking.Models.Friend.FriendInfo;
using FriendRequestInfo = ClientNetworking.Models.Friend.FriendRequestInfo;

namespace ClientNetworking.Flatbuffers
{
    internal static class Friends
    {
        /// <summary>
        /// Builds the model from the wire struct's account id, issue time and signature bytes.
        /// Callers pass only a value that is present: they check HasValue or compare with null
        /// before calling, because reading .Value on an absent nullable would throw.
        /// </summary>
        private static SignedAccountId ReadSignedAccountId(com.daldedor.studio.contracts.client_signeddata.SignedAccountId signedAccountId)
        {
            return new SignedAccountId(
                signedAccountId.AccountId,
                signedAccountId.IssuedAt,
                signedAccountId.GetSignatureArray());
        }

        /// <summary>
        /// Walks the BlockedInfos vector by index and skips entries that read as null, so the list
        /// can be shorter than BlockedInfosLength. An absent vector reports length zero, so the
        /// result is then an empty list rather than null.
        /// </summary>
        internal static GetAllBlockedResponse DecodeGetAllBlockedResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_friend.GetAllBlockedResponse.GetRootAsGetAllBlockedResponse(bytes);
            var list = new List<BlockedInfo>();
            for (int i = 0; i < response.BlockedInfosLength; i++)
            {
                // This check guards the .Value read below, which would throw
                // InvalidOperationException on a null entry; the accessor is called again there
                // instead of reusing the first result.
                if (response.BlockedInfos(i) != null)
                {
                    var clientBlockedInfo = response.BlockedInfos(i).Value;
                    list.Add(new BlockedInfo
                    {
                        blockedAccountId = clientBlockedInfo.BlockedAccountId,
                        blockedScreenName = clientBlockedInfo.BlockedScreenName,
                    });
                }
            }
            return new GetAllBlockedResponse
            {
                blockedInfos = list,
            };
        }

        /// <summary>
        /// Reads only the message field, parsing the buffer as the generic friend operation
        /// response table.
        /// </summary>
        internal static FriendOperationResponse DecodeBlockFriendRequestResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_friend.FriendOperationResponse.GetRootAsFriendOperationResponse(bytes);
            FriendOperationResponse res = new FriendOperationResponse
            {
                message = response.Message,
            };
            return res;
        }

        /// <summary>
        /// The profile list is converted element by element. The signed account id stays null when
        /// the table omits it, so consumers of the notification must allow for a missing signature.
        /// </summary>
        internal static FriendRequestReceivedNotification DecodeFriendRequestReceived(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_friend.FriendRequestReceivedNotification.GetRootAsFriendRequestReceivedNotification(bytes);
            var friendProfileData = Decoding.ConvertList(
                notification.FriendProfileDataLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_profile.ProfileKeyValue>(notification.FriendProfileData),
                Profile.ReadProfileKeyValue);
            // HasValue is tested first because .Value on an absent struct throws.
            var signedAccountId = notification.SignedAccountId.HasValue ? ReadSignedAccountId(notification.SignedAccountId.Value) : null;
            return new FriendRequestReceivedNotification(
                notification.PtcsAccountId,
                notification.ScreenName,
                friendProfileData,
                signedAccountId
            );
        }
        /// <summary>
        /// Same decoding steps as DecodeFriendRequestReceived, applied to the accepted-notification
        /// table. The argument order of the model constructor matches here as well.
        /// </summary>
        internal static FriendRequestAcceptedNotification DecodeFriendRequestAccepted(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_friend.FriendRequestAcceptedNotification.GetRootAsFriendRequestAcceptedNotification(bytes);
            var friendProfileData = Decoding.ConvertList(
                notification.FriendProfileDataLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_profile.ProfileKeyValue>(notification.FriendProfileData),
                Profile.ReadProfileKeyValue);
            var signedAccountId = notification.SignedAccountId.HasValue ? ReadSignedAccountId(notification.SignedAccountId.Value) : null;
            return new FriendRequestAcceptedNotification(
                notification.PtcsAccountId,
                notification.ScreenName,
                friendProfileData,
                signedAccountId
                );
        }

        /// <summary>
        /// Carries only the PtcsAccountId and screen name; no profile data or signed id is read for
        /// a rejection.
        /// </summary>
        internal static FriendRequestRejectedNotification DecodeFriendRequestRejected(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_friend.FriendRequestRejectedNotification.GetRootAsFriendRequestRejectedNotification(bytes);
            return new FriendRequestRejectedNotification(
                notification.PtcsAccountId,
                notification.ScreenName
            );
        }
        /// <summary>
        /// Copies the two account identifiers, the screen name and the online flag as they are,
        /// with no conversion.
        /// </summary>
        internal static FriendOnlineStatusNotification DecodeFriendOnlineStatus(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_friend.FriendOnlineStatusNotification.GetRootAsFriendOnlineStatusNotification(bytes);
            return new FriendOnlineStatusNotification(
                 notification.AccountId,
                 notification.PtcsAccountId,
                 notification.ScreenName,
                 notification.Online
            );
        }

        /// <summary>
        /// Like the rejection decoder, only PtcsAccountId and screen name are taken from the table.
        /// </summary>
        internal static FriendRemovedNotification DecodeFriendRemoved(ByteBuffer bytes)
        {
            var notification = com.daldedor.studio.contracts.client_friend.FriendRemovedNotification.GetRootAsFriendRemovedNotification(bytes);
            return new FriendRemovedNotification(
                 notification.PtcsAccountId,
                 notification.ScreenName
            );
        }

        /// <summary>
        /// Uses the same null-skipping loop as the blocked list. For each friend, the nested
        /// profile vector is converted with Decoding.ConvertList and the scalar fields are copied.
        /// signedAccountId is assigned only when the struct is present; otherwise it keeps the
        /// model's default value.
        /// </summary>
        internal static GetAllFriendsResponse DecodeGetAllFriendsResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_friend.GetAllFriendsResponse.GetRootAsGetAllFriendsResponse(bytes);
            var friendInfos = new List<FriendInfo>();
            for (int i = 0; i < response.FriendInfosLength; i++)
            {
                if (response.FriendInfos(i) != null)
                {
                    var clientFriendInfo = response.FriendInfos(i).Value;
                    var friendInfo = new FriendInfo
                    {
                        friendAccountId = clientFriendInfo.FriendAccountId,
                        friendScreenName = clientFriendInfo.FriendScreenName,
                        friendshipId = clientFriendInfo.FriendshipId,
                        friendProfileData = Decoding.ConvertList(
                            clientFriendInfo.FriendProfileDataLength,
                                new Decoding.Accessor<com.daldedor.studio.contracts.client_profile.ProfileKeyValue>(clientFriendInfo.FriendProfileData),
                                Profile.ReadProfileKeyValue),
                        isOnline = clientFriendInfo.Online
                    };
                    // Comparing the nullable struct with null is the same test as HasValue in the
                    // notification decoders; it keeps .Value from throwing.
                    if (clientFriendInfo.SignedAccountId != null)
                    {
                        friendInfo.signedAccountId = ReadSignedAccountId(clientFriendInfo.SignedAccountId.Value);
                    }
                    friendInfos.Add(friendInfo);
                }
            }
            return new GetAllFriendsResponse
            {
                friendInfos = friendInfos,
            };
        }

        /// <summary>
        /// Reads the incoming and outgoing vectors in two independent passes with the same
        /// null-skipping rule. Both lists are always created, so a side with no entries comes back
        /// as an empty list, never null.
        /// </summary>
        internal static GetAllFriendRequestsResponse DecodeGetAllFriendRequestsResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_friend.GetAllFriendRequestsResponse.GetRootAsGetAllFriendRequestsResponse(bytes);
            var incomingFriendRequests = new List<FriendRequestInfo>();
            for (int i = 0; i < response.IncomingFriendRequestsLength; i++)
            {
                if (response.IncomingFriendRequests(i) != null)
                    incomingFriendRequests.Add(FromClientFriendInfoToFriendRequestInfo(response.IncomingFriendRequests(i).Value));
            }

            var outgoingFriendRequests = new List<FriendRequestInfo>();
            for (int i = 0; i < response.OutgoingFriendRequestsLength; i++)
            {
                if (response.OutgoingFriendRequests(i) != null)
                    outgoingFriendRequests.Add(FromClientFriendInfoToFriendRequestInfo(response.OutgoingFriendRequests(i).Value));
            }

            return new GetAllFriendRequestsResponse
            {
                incomingFriendRequests = incomingFriendRequests,
                outgoingFriendRequests = outgoingFriendRequests,
            };
        }

        /// <summary>
        /// The token string must exist before CreateSelfAction opens the table, because strings
        /// cannot be written while a table is under construction.
        /// </summary>
        internal static void EncodeSelfAction(FlatBufferBuilder builder, SelfAction request)
        {
            var extTokenOffset = builder.CreateString(request.externalToken);
            Offset<com.daldedor.studio.contracts.client_friend.SelfAction> offset = com.daldedor.studio.contracts.client_friend.SelfAction.CreateSelfAction(builder, extTokenOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Creates the token, the GUID and the optional key vector before the root table. When
        /// profileKeys is null, keysOffset stays at its default offset of zero; the generated
        /// create call skips a zero offset, so the field is absent rather than an empty vector.
        /// </summary>
        internal static void EncodeFriendAcceptedRequest(FlatBufferBuilder builder, FriendAcceptedRequest request)
        {
            var extTokenOffset = builder.CreateString(request.externalToken);
            var accountGuidOffset = builder.CreateString(request.ptcsAccountGuid);

            VectorOffset keysOffset = default;
            if (request.profileKeys != null)
            {
                StringOffset[] keyOffsets = builder.CreateStrings(request.profileKeys, "Profile key cannot be null");
                keysOffset = com.daldedor.studio.contracts.client_friend.NamedFriendAction.CreateProfileKeysVector(builder, keyOffsets);
            }

            // The argument order must match the generated parameter list. The first two arguments
            // are both string offsets, so swapping them would still compile but would put each
            // value in the other field.
            Offset<com.daldedor.studio.contracts.client_friend.FriendAcceptedRequest> offset = com.daldedor.studio.contracts.client_friend.FriendAcceptedRequest.CreateFriendAcceptedRequest(
                builder,
                extTokenOffset,
                accountGuidOffset,
                keysOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Both strings are created before the table is opened. The token comes first and the GUID
        /// second, matching the parameters of CreateFriendAction.
        /// </summary>
        internal static void EncodeFriendAction(FlatBufferBuilder builder, FriendAction request)
        {
            var extTokenOffset = builder.CreateString(request.externalToken);
            var ptcsguidOffset = builder.CreateString(request.ptcsAccountGuid);

            Offset<com.daldedor.studio.contracts.client_friend.FriendAction> offset = com.daldedor.studio.contracts.client_friend.FriendAction.CreateFriendAction(
                builder,
                extTokenOffset,
                ptcsguidOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Here the GUID is created and passed before the token. Creation order does not decide
        /// which field a value lands in; only the argument position in the create call does.
        /// </summary>
        internal static void EncodeGetFriendOnlineStatusRequest(FlatBufferBuilder builder, GetFriendOnlineStatusRequest request)
        {
            var ptcsguidOffset = builder.CreateString(request.ptcsAccountGuid);
            var extTokenOffset = builder.CreateString(request.externalToken);

            Offset<com.daldedor.studio.contracts.client_friend.GetFriendOnlineStatusRequest> offset = com.daldedor.studio.contracts.client_friend.GetFriendOnlineStatusRequest.CreateGetFriendOnlineStatusRequest(
                builder,
                ptcsguidOffset,
                extTokenOffset);
            builder.Finish(offset.Value);
        }


        /// <summary>
        /// Same shape as EncodeFriendAcceptedRequest with an added screen-name string. All three
        /// strings and the optional vector are built before the root table is opened.
        /// </summary>
        internal static void EncodeNamedFriendAction(FlatBufferBuilder builder, NamedFriendAction request)
        {
            var extTokenOffset = builder.CreateString(request.externalToken);
            var ptcsguidOffset = builder.CreateString(request.ptcsAccountGuid);
            var ptcsscreennameOffset = builder.CreateString(request.ptcsScreenName);

            // Stays at offset zero when profileKeys is null, which leaves the field unset in the
            // encoded message.
            VectorOffset keysOffset = default;
            if (request.profileKeys != null)
            {
                StringOffset[] keyOffsets = builder.CreateStrings(request.profileKeys, "Profile key cannot be null");
                keysOffset = com.daldedor.studio.contracts.client_friend.NamedFriendAction.CreateProfileKeysVector(builder, keyOffsets);
            }

            Offset<com.daldedor.studio.contracts.client_friend.NamedFriendAction> offset = com.daldedor.studio.contracts.client_friend.NamedFriendAction.CreateNamedFriendAction(
                builder,
                extTokenOffset,
                ptcsguidOffset,
                ptcsscreennameOffset,
                keysOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// The key vector is built before the token string here. Either order works, as long as
        /// both exist before CreateGetAllFriendsRequest opens the table.
        /// </summary>
        internal static void EncodeGetAllFriendsRequest(FlatBufferBuilder builder, GetAllFriendsRequest request)
        {
            VectorOffset keysOffset = default;
            if (request.profileKeys != null)
            {
                StringOffset[] keyOffsets = builder.CreateStrings(request.profileKeys, "Profile key cannot be null");
                keysOffset = com.daldedor.studio.contracts.client_friend.GetAllFriendsRequest.CreateProfileKeysVector(builder, keyOffsets);
            }
            var extTokenOffset = builder.CreateString(request.externalToken);
            var offset = com.daldedor.studio.contracts.client_friend.GetAllFriendsRequest.CreateGetAllFriendsRequest(builder, extTokenOffset, keysOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Mirrors EncodeGetAllFriendsRequest with the request-list table. A null profileKeys
        /// leaves the key vector absent.
        /// </summary>
        internal static void EncodeGetAllFriendRequestsRequest(FlatBufferBuilder builder, GetAllFriendRequestsRequest request)
        {
            VectorOffset keysOffset = default;
            if (request.profileKeys != null)
            {
                StringOffset[] keyOffsets = builder.CreateStrings(request.profileKeys, "Profile key cannot be null");
                keysOffset = com.daldedor.studio.contracts.client_friend.GetAllFriendRequestsRequest.CreateProfileKeysVector(builder, keyOffsets);
            }
            var extTokenOffset = builder.CreateString(request.externalToken);
            var offset = com.daldedor.studio.contracts.client_friend.GetAllFriendRequestsRequest.CreateGetAllFriendRequestsRequest(builder, extTokenOffset, keysOffset);
            builder.Finish(offset.Value);
        }
        /// <summary>
        /// Maps one wire request entry to the model, including its converted profile list. Both
        /// loops of DecodeGetAllFriendRequestsResponse call it, and they filter out null entries
        /// before calling.
        /// </summary>
        internal static FriendRequestInfo FromClientFriendInfoToFriendRequestInfo(com.daldedor.studio.contracts.client_friend.FriendRequestInfo clientFriendRequestInfo)
        {
            var profileData = Decoding.ConvertList(
                clientFriendRequestInfo.FriendProfileDataLength,
                new Decoding.Accessor<com.daldedor.studio.contracts.client_profile.ProfileKeyValue>(clientFriendRequestInfo.FriendProfileData),
                Profile.ReadProfileKeyValue);
            return new FriendRequestInfo
            {
                friendAccountId = clientFriendRequestInfo.FriendAccountId,
                friendScreenName = clientFriendRequestInfo.FriendScreenName,
                friendRequestId = clientFriendRequestInfo.FriendRequestId,
                friendProfileData = profileData,
                online = clientFriendRequestInfo.Online
            };
        }
    }
}
