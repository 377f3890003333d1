/*
 * Builds and reads the FlatBuffers messages exchanged with the matchmaker: starting and cancelling
 * matchmaking, and proposing, cancelling or accepting a direct match with another account. Nested
 * tables such as the signed account id and the invitation are built by private helpers that return
 * an unfinished offset. Each public Encode method calls those helpers before it opens its own
 * table, then finishes the builder. The Decode methods map the root table of a received buffer
 * into a model object, and an invitation decoded here has the same model type that
 * EncodeAcceptDirectMatch writes back.
 */
using Google.FlatBuffers;
using ClientNetworking.Models;
using ClientNetworking.Models.Matchmaking;

namespace ClientNetworking.Flatbuffers
{
    internal static class Matchmaking
    {
        /// <summary>
        /// Returns an offset rather than finishing, so the signed id can be embedded in
        /// ProposeDirectMatch or CancelDirectMatch. The account string and signature bytes are
        /// written first because the table can only be created after them.
        /// </summary>
        private static Offset<com.daldedor.studio.contracts.client_signeddata.SignedAccountId> EncodeSignedAccountId(FlatBufferBuilder builder, SignedAccountId signedAccountId)
        {
            var accountIdOffset = builder.CreateString(signedAccountId.accountId);
            var signatureOffset = builder.CreateByteArrayOrNull(signedAccountId.signature);

            return com.daldedor.studio.contracts.client_signeddata.SignedAccountId.CreateSignedAccountId(builder, accountIdOffset, signedAccountId.issuedAt, signatureOffset);
        }

        /// <summary>
        /// txid is a scalar stored in the table, so only the context bytes need to be written
        /// before the table is created.
        /// </summary>
        internal static void EncodeBeginMatchmaking(FlatBufferBuilder builder, BeginMatchmaking request)
        {
            var contextOffset = builder.CreateByteArrayOrNull(request.context);

            var offset = com.daldedor.studio.contracts.client_matchmaker.BeginMatchmaking.CreateBeginMatchmaking(
                builder,
                request.txid,
                contextOffset
            );

            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Only a txid is carried, so no strings or vectors are created before the table.
        /// </summary>
        internal static void EncodeCancelMatchmaking(FlatBufferBuilder builder, CancelMatchmaking request)
        {
            var offset = com.daldedor.studio.contracts.client_matchmaker.CancelMatchmaking.CreateCancelMatchmaking(builder, request.txid);

            builder.Finish(offset.Value);
        }

        internal static void EncodeProposeDirectMatch(FlatBufferBuilder builder, ProposeDirectMatch request)
        {
            // The nested SignedAccountId table is completed before CreateProposeDirectMatch opens
            // the outer table, because FlatBuffers cannot build one table inside another.
            var targetAccountIdOffset = EncodeSignedAccountId(builder, request.targetAccountId);
            var contextOffset = builder.CreateByteArrayOrNull(request.context); 

            var offset = com.daldedor.studio.contracts.client_matchmaker.ProposeDirectMatch.CreateProposeDirectMatch(
                builder,
                request.txid,
                targetAccountIdOffset,
                contextOffset
            );

            builder.Finish(offset.Value);
        }

        internal static void EncodeCancelDirectMatch(FlatBufferBuilder builder, CancelDirectMatch request)
        {
            var targetAccountIdOffset = EncodeSignedAccountId(builder, request.targetAccountId);
            // The match context encoder lives in Games, and like the signed-id helper it must
            // return before the outer table is started.
            var signedMatchContextOffset = Games.EncodeSignedMatchContext(builder, request.signedMatchContext);

            var offset = com.daldedor.studio.contracts.client_matchmaker.CancelDirectMatch.CreateCancelDirectMatch(builder, targetAccountIdOffset, signedMatchContextOffset);

            builder.Finish(offset.Value);
        }

        /// <summary>
        /// Takes the builder as its second parameter, the reverse of the other helpers. All strings
        /// and byte vectors are written first, then the invitation table references them, with
        /// issuedAt and timeOffsetSeconds stored inline.
        /// </summary>
        private static Offset<com.daldedor.studio.contracts.client_matchmaker.DirectMatchInvitation> EncodeDirectMatchInvitation(DirectMatchInvitation invitation, FlatBufferBuilder builder)
        {
            var sourceAccountId = builder.CreateString(invitation.sourceAccountId);
            var mmToken = builder.CreateString(invitation.mmToken);
            var sharedContext = builder.CreateByteArrayOrNull(invitation.sharedContext);
            // The signature is written with CreateByteArray, not the OrNull variant used for
            // sharedContext just above.
            var signature = builder.CreateByteArray(invitation.signature);
            var clientVersion = builder.CreateString(invitation.clientVersion);

            var directMatchInvitation = com.daldedor.studio.contracts.client_matchmaker.
                DirectMatchInvitation.
                CreateDirectMatchInvitation(
                    builder,
                    sourceAccountId,
                    mmToken,
                    invitation.issuedAt,
                    sharedContext,
                    signature,
                    clientVersion,
                    invitation.timeOffsetSeconds);

            return directMatchInvitation;
        }

        internal static void EncodeAcceptDirectMatch(FlatBufferBuilder builder, AcceptDirectMatch request)
        {
            // The invitation is rebuilt as a nested table from the model before the accept table
            // opens, so an invitation returned by DecodeDirectMatchInvitation can be passed back
            // here as it is.
            var invitation = EncodeDirectMatchInvitation(request.invitation, builder);
            var contextOffset = builder.CreateByteArrayOrNull(request.context);

            var offset = com.daldedor.studio.contracts.client_matchmaker.AcceptDirectMatch.CreateAcceptDirectMatch(
                builder,
                request.txid,
                invitation,
                contextOffset
            );

            builder.Finish(offset.Value);
        }

        internal static JoinGame DecodeJoinGame(ByteBuffer bytes)
        {
            // JoinGame comes from the gameserver contract namespace rather than the matchmaker
            // one, even though it is decoded here.
            var joinGame = com.daldedor.studio.contracts.client_gameserver.JoinGame.GetRootAsJoinGame(bytes);

            return new JoinGame(
                joinGame.Txid,
                joinGame.MmToken,
                joinGame.Region,
                joinGame.Ticket
            );
        }

        internal static DirectMatchInvitation DecodeDirectMatchInvitation(ByteBuffer bytes)
        {
            var directMatchInvitation = com.daldedor.studio.contracts.client_matchmaker.DirectMatchInvitation.GetRootAsDirectMatchInvitation(bytes);

            // The constructor order differs from the encoder's field order: ClientVersion and
            // TimeOffsetSeconds come before the shared context and signature. The Get...Array
            // calls copy those two byte vectors out of the buffer into arrays.
            return new DirectMatchInvitation(
                directMatchInvitation.SourceAccountId,
                directMatchInvitation.MmToken,
                directMatchInvitation.IssuedAt,
                directMatchInvitation.ClientVersion,
                directMatchInvitation.TimeOffsetSeconds,
                directMatchInvitation.GetSharedContextArray(),
                directMatchInvitation.GetSignatureArray()
            );
        }

        internal static MatchmakingCancelled DecodeMatchmakingCancelled(ByteBuffer bytes)
        {
            var matchmakingCancelled = com.daldedor.studio.contracts.client_matchmaker.MatchmakingCancelled.GetRootAsMatchmakingCancelled(bytes);

            return new MatchmakingCancelled(
                matchmakingCancelled.Txid
            );
        }

        internal static MatchmakingDenied DecodeMatchmakingDenied(ByteBuffer bytes)
        {
            var matchmakingDenied = com.daldedor.studio.contracts.client_matchmaker.MatchmakingDenied.GetRootAsMatchmakingDenied(bytes);

            // Message and ErrorCode are passed through as received, and no error code is
            // interpreted here.
            return new MatchmakingDenied(
                matchmakingDenied.Txid,
                matchmakingDenied.Message,
                matchmakingDenied.ErrorCode
            );
        }

        internal static CancellationToken DecodeCancellationToken(ByteBuffer bytes)
        {
            var cancellationToken = com.daldedor.studio.contracts.client_matchmaker.CancellationToken.GetRootAsCancellationToken(bytes);

            // The signature is copied into an array, so the token does not read from the buffer
            // after decoding.
            return new CancellationToken(
                cancellationToken.MmToken,
                cancellationToken.IssuedAt,
                cancellationToken.GetSignatureArray()
            );
        }
    }
}
