/*
 * Converts leaderboard request models into FlatBuffers messages and reads leaderboard replies back
 * into model objects. Each Encode method writes its strings into the caller's builder first. It
 * then builds the request table that points at them and finishes the builder, so the builder holds
 * that request as its root. The Decode methods read the root table of a received buffer and copy
 * its fields into the model types through the generated accessors.
 */
using System;
using Google.FlatBuffers;
using ClientNetworking.Models.Leaderboard;

namespace ClientNetworking.Flatbuffers
{
    internal static class Leaderboard
    {
        internal static void EncodeReadScores(FlatBufferBuilder builder, ReadScores request)
        {
            // Strings must be created before CreateReadScores opens its table, because FlatBuffers
            // cannot write a string while a table is being built. The three offsets are then
            // passed in by position.
            var leaderboardOffset = builder.CreateString(request.Leaderboard);
            var tierOffset = builder.CreateString(request.Tier);
            var versionOffset = builder.CreateString(request.Version);

            // Offset and Limit are plain numbers stored directly in the table, so unlike the
            // strings they need no offset created beforehand.
            var ReadScoresRequestOffset = com.daldedor.studio.contracts.client_leaderboard.ReadScores.CreateReadScores(builder,
                leaderboardOffset,
                tierOffset,
                versionOffset,
                request.Offset,
                request.Limit);

            // Finish marks this table as the buffer's root, which is where GetRootAs on the
            // reading side starts.
            builder.Finish(ReadScoresRequestOffset.Value);
        }

        /// <summary>
        /// Follows the same pattern as EncodeReadScores, but carries an account instead of a tier,
        /// and a single Range number in place of Offset and Limit.
        /// </summary>
        internal static void EncodeReadScoresByRange(FlatBufferBuilder builder, ReadScoresByRange request)
        {
            var leaderboardOffset = builder.CreateString(request.Leaderboard);
            var versionOffset = builder.CreateString(request.Version);
            var accountOffset = builder.CreateString(request.Account);

            var ReadScoresByRangeRequestOffset = com.daldedor.studio.contracts.client_leaderboard.ReadScoresByRange.CreateReadScoresByRange(builder,
                                                     leaderboardOffset,
                                                     versionOffset,
                                                     accountOffset,
                                                     request.Range);

            builder.Finish(ReadScoresByRangeRequestOffset.Value);
        }

        internal static void EncodeReadScoresForPlayers(FlatBufferBuilder builder, ReadScoresForPlayers request)
        {
            var leaderboardOffset = builder.CreateString(request.Leaderboard);
            var versionOffset = builder.CreateString(request.Version);
            // Each account becomes its own string offset, and those offsets are then packed into
            // one vector. The vector must also be complete before the ReadScoresForPlayers table
            // begins.
            var accountOffsets = builder.CreateStrings(request.Accounts, "Account Id cannot be null");
            var accountsOffset = com.daldedor.studio.contracts.client_leaderboard.ReadScoresForPlayers.CreateAccountsVector(builder, accountOffsets);

            var ReadScoresForPlayersRequestOffset = com.daldedor.studio.contracts.client_leaderboard.ReadScoresForPlayers.
                                                        CreateReadScoresForPlayers(builder,
                                                                                   leaderboardOffset,
                                                                                   versionOffset,
                                                                                   accountsOffset);

            builder.Finish(ReadScoresForPlayersRequestOffset.Value);
        }

        internal static LeaderboardEntries DecodeLeaderboardEntries(ByteBuffer bytes)
        {
            // GetRootAsLeaderboardEntries reads the root offset at the buffer's current position,
            // and the returned accessor reads each field from the buffer when it is asked for.
            var leaderboard = com.daldedor.studio.contracts.client_leaderboard.LeaderboardEntries.GetRootAsLeaderboardEntries(bytes);

            // ConvertList is given the entries vector length and indexer, and the lambda maps each
            // wire entry field for field, in the same order DecodeLeaderboardEntry uses.
            var entries = Decoding.ConvertList(leaderboard.EntriesLength, leaderboard.Entries, lb => new LeaderboardEntry(
                lb.AccountId,
                lb.ScreenName,
                lb.Rank,
                lb.Score,
                lb.Tier
            ));

            // The paging values Offset, Limit and Total are passed through unchanged, with no
            // check against the number of entries decoded.
            return new LeaderboardEntries(
                leaderboard.Leaderboard,
                entries,
                leaderboard.Offset,
                leaderboard.Limit,
                leaderboard.Total
            );
        }

        /// <summary>
        /// Decodes a message whose root is a single entry, using the same five fields and
        /// constructor order as the per-entry lambda in DecodeLeaderboardEntries.
        /// </summary>
        internal static LeaderboardEntry DecodeLeaderboardEntry(ByteBuffer bytes)
        {
            var leaderboardEntry = com.daldedor.studio.contracts.client_leaderboard.LeaderboardEntry.GetRootAsLeaderboardEntry(bytes);

            return new LeaderboardEntry(
                leaderboardEntry.AccountId,
                leaderboardEntry.ScreenName,
                leaderboardEntry.Rank,
                leaderboardEntry.Score,
                leaderboardEntry.Tier
            );
        }
    }
}
