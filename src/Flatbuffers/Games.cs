/*
 * Encodes game-server requests into a FlatBufferBuilder and decodes game-server replies from
 * ByteBuffers into client models. EncodeJoinGameRequest embeds a signed match context built by
 * EncodeSignedMatchContext. That helper returns an unfinished offset, so the caller can reference
 * it before finishing its own root. DecodeSignedMatchContext reads the same table shape, but as
 * the root of a separate buffer. Player messages carry a timer list decoded through
 * DecodeGameTimer, and the service info reply turns its key/value vector into a dictionary.
 */
using System.Collections.Generic;
using ClientNetworking.Models;
using ClientNetworking.Models.GameServer;
using Google.FlatBuffers;
using SignedMatchContext = ClientNetworking.Models.SignedMatchContext;

namespace ClientNetworking.Flatbuffers
{
    internal static class Games
    {
        /// <summary>
        /// The ticket string and the match-context table must both be written before
        /// CreateJoinGameRequest opens the root table. A null matchContext yields a default offset,
        /// which leaves that field absent.
        /// </summary>
        internal static void EncodeJoinGameRequest(FlatBufferBuilder builder, JoinGameRequest request)
        {
            var ticketOffset = builder.CreateString(request.ticket);
            var matchContextOffset = EncodeSignedMatchContext(builder, request.matchContext);
            Offset<com.daldedor.studio.contracts.client_gameserver.JoinGameRequest> offset = com.daldedor.studio.contracts.client_gameserver.JoinGameRequest.CreateJoinGameRequest(
                builder,
                ticketOffset,
                matchContextOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Does not call Finish, because its result is nested inside another table. Returning
        /// default for a null context gives offset zero, which the parent's create call skips.
        /// issuedAt is a scalar, so it goes straight into the create call without a separate
        /// object.
        /// </summary>
        internal static Offset<com.daldedor.studio.contracts.client_signeddata.SignedMatchContext> EncodeSignedMatchContext(FlatBufferBuilder builder, SignedMatchContext signedMatchContext)
        {
            if (signedMatchContext == null)
                return default;
            var mmTokenOffset = builder.CreateString(signedMatchContext.mmToken);
            var matchContextOffset = builder.CreateByteArrayOrNull(signedMatchContext.matchContext);
            var signatureOffset = builder.CreateByteArrayOrNull(signedMatchContext.signature);
            return com.daldedor.studio.contracts.client_signeddata.SignedMatchContext.CreateSignedMatchContext(
                builder,
                mmTokenOffset,
                signedMatchContext.issuedAt,
                matchContextOffset,
                signatureOffset);
        }

        /// <summary>
        /// The game id, message bytes and metadata are written as separate objects first, then
        /// referenced by the root table, which Finish makes the buffer root.
        /// </summary>
        internal static void EncodeGameMessage(FlatBufferBuilder builder, GameMessage request)
        {
            var gameIdOffset = builder.CreateString(request.gameId);
            var messageOffset = builder.CreateByteArrayOrNull(request.message);
            var metadataOffset = builder.CreateString(request.metadata);
            Offset<com.daldedor.studio.contracts.client_gameserver.GameMessage> offset = com.daldedor.studio.contracts.client_gameserver.GameMessage.CreateGameMessage(builder, gameIdOffset, messageOffset, metadataOffset);
            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Expects the signed match context to be the root of its own buffer, not a field inside a
        /// join request.
        /// </summary>
        internal static SignedMatchContext DecodeSignedMatchContext(ByteBuffer bytes)
        {
            var signedMatchContext = com.daldedor.studio.contracts.client_signeddata.SignedMatchContext.GetRootAsSignedMatchContext(bytes);
            return new SignedMatchContext(
                signedMatchContext.MmToken,
                signedMatchContext.IssuedAt,
                signedMatchContext.GetMatchContextArray(),
                signedMatchContext.GetSignatureArray());
        }

        /// <summary>
        /// Takes a nullable struct so an absent timer maps to null instead of throwing on .Value.
        /// The tag and duration are copied as they are.
        /// </summary>
        private static GameTimer DecodeGameTimer(com.daldedor.studio.contracts.client_gameserver.GameTimer? timer)
        {
            if (timer == null)
            {
                return null;
            }

            var gameTimer = timer.Value;
            return new GameTimer()
            {
                tag = gameTimer.Tag,
                durationMilliseconds = gameTimer.DurationMilliseconds
            };
        }

        /// <summary>
        /// Each timer element is passed to DecodeGameTimer through the lambda. The message bytes
        /// are read with GetMessageArray.
        /// </summary>
        internal static PlayerMessage DecodePlayerMessage(ByteBuffer bytes)
        {
            var message = com.daldedor.studio.contracts.client_gameserver.PlayerMessage.GetRootAsPlayerMessage(bytes);
            return new PlayerMessage
            {
                gameId = message.GameId,
                message = message.GetMessageArray(),
                timers = Decoding.ConvertList(
                    message.TimersLength,
                    new Decoding.Accessor<com.daldedor.studio.contracts.client_gameserver.GameTimer>(message.Timers),
                    timer => DecodeGameTimer(timer))
            };
        }

        /// <summary>
        /// Reads only the game id from the reply.
        /// </summary>
        internal static JoinGameResponse DecodeJoinGameResponse(ByteBuffer bytes)
        {
            var response = com.daldedor.studio.contracts.client_gameserver.JoinGameResponse.GetRootAsJoinGameResponse(bytes);
            return new JoinGameResponse
            {
                gameId = response.GameId
            };
        }

        /// <summary>
        /// Copies the string and scalar fields directly and builds dependencyVersions from the
        /// key/value vector. When the vector is empty or absent, the dictionary stays empty.
        /// </summary>
        internal static ServiceInfoResponse DecodeServiceInfoResponse(ByteBuffer bytes)
        {
            var serviceInfoResponse = com.daldedor.studio.contracts.client_gameserver.ServiceInfoResponse.GetRootAsServiceInfoResponse(bytes);
            var dependencyVersions = new Dictionary<string, string>();
            var length = serviceInfoResponse.DependencyVersionsLength;
            if (length > 0)
            {
                for (int i = 0; i < length; i++)
                {
                    // .Value throws if an entry reads as null. Dictionary.Add throws
                    // ArgumentException on a repeated key and ArgumentNullException on a null key,
                    // so one bad pair makes the whole decode fail.
                    var pair = serviceInfoResponse.DependencyVersions(i).Value;
                    dependencyVersions.Add(pair.Key, pair.Value);
                }
            }

            return new ServiceInfoResponse()
            {
                image = serviceInfoResponse.Image,
                commit = serviceInfoResponse.Commit,
                sdkVersion = serviceInfoResponse.SdkVersion,
                engineSource = serviceInfoResponse.EngineSource,
                engineVersion = serviceInfoResponse.EngineVersion,
                timeTravelOffset = serviceInfoResponse.TimeTravelOffset,
                engineAssemblyVersion = serviceInfoResponse.EngineAssemblyVersion,
                dependencyVersions = dependencyVersions
            };
        }
    }
}
