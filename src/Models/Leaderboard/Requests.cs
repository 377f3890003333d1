/*
 * Defines immutable leaderboard query and result types with value equality. There are three
 * request shapes (a page by offset and limit, a range around one account, a list of accounts) and
 * one page of entries. Each type compares every property in Equals, combines the same properties
 * into its hash, and routes == and != through object.Equals. As a result, two separately built
 * instances with the same values act the same as dictionary keys or in comparisons. Types that
 * hold lists compare them element by element in order and hash each element in that same order,
 * which keeps Equals and GetHashCode consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClientNetworking.Models.Leaderboard
{
    /// <summary>
    /// Asks for a page of one leaderboard tier and version. Offset and Limit are stored as given,
    /// with no range checks.
    /// </summary>
    public sealed class ReadScores : IEquatable<ReadScores>
    {
        public string Leaderboard { get; }
        public string Tier { get; }
        public string Version { get; }
        public int Offset { get; }
        public int Limit { get; }

        public ReadScores(string leaderboard, string tier, string version, int offset, int limit)
        {
            Leaderboard = leaderboard;
            Tier = tier;
            Version = version;
            Offset = offset;
            Limit = limit;
        }

        /// <summary>
        /// The as cast turns an object of any other type into null, so Equals(object) returns false
        /// for it instead of throwing.
        /// </summary>
        public override bool Equals(object obj) => Equals(obj as ReadScores);
        /// <summary>
        /// The != on other goes through the overloaded operator, which calls object.Equals(other,
        /// null). That static method returns false for the null at once without calling back here,
        /// so there is no recursion. String fields compare with ordinal ==, so a case difference
        /// makes two instances unequal.
        /// </summary>
        public bool Equals(ReadScores other)
            => other != null
                && (ReferenceEquals(this, other) || Leaderboard == other.Leaderboard && Tier == other.Tier && Version == other.Version && Offset == other.Offset && Limit == other.Limit);
        /// <summary>
        /// Combines the same five values that Equals compares, so equal instances always get the
        /// same hash.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Leaderboard, Tier, Version, Offset, Limit);
        /// <summary>
        /// object.Equals handles null on either side: two nulls are equal, a single null is not,
        /// and otherwise it calls the instance Equals.
        /// </summary>
        public static bool operator ==(ReadScores left, ReadScores right) => Equals(left, right);
        public static bool operator !=(ReadScores left, ReadScores right) => !Equals(left, right);

        /// <summary>
        /// The doubled braces produce literal braces, e.g. ReadScores { Leaderboard = weekly, Tier
        /// = gold, Version = v1, Offset = 0, Limit = 50 }.
        /// </summary>
        public override string ToString() => $"{nameof(ReadScores)} {{ {nameof(Leaderboard)} = {Leaderboard}, {nameof(Tier)} = {Tier}, {nameof(Version)} = {Version}, {nameof(Offset)} = {Offset}, {nameof(Limit)} = {Limit} }}";
    }

    /// <summary>
    /// Asks for entries around one Account on a leaderboard version, with Range stored as given.
    /// Equality works as in ReadScores, with Range in place of Tier, Offset and Limit.
    /// </summary>
    public sealed class ReadScoresByRange : IEquatable<ReadScoresByRange>
    {
        public string Leaderboard { get; }
        public string Version { get; }
        public string Account { get; }
        public int Range { get; }

        public ReadScoresByRange(string leaderboard, string version, string account, int range)
        {
            Leaderboard = leaderboard;
            Version = version;
            Account = account;
            Range = range;
        }

        public override bool Equals(object obj) => Equals(obj as ReadScoresByRange);
        public bool Equals(ReadScoresByRange other)
            => other != null
                && (ReferenceEquals(this, other) || Leaderboard == other.Leaderboard && Version == other.Version && Account == other.Account && Range == other.Range);
        public override int GetHashCode() => HashCode.Combine(Leaderboard, Version, Account, Range);
        public static bool operator ==(ReadScoresByRange left, ReadScoresByRange right) => Equals(left, right);
        public static bool operator !=(ReadScoresByRange left, ReadScoresByRange right) => !Equals(left, right);

        public override string ToString() => $"{nameof(ReadScoresByRange)} {{ {nameof(Leaderboard)} = {Leaderboard}, {nameof(Version)} = {Version}, {nameof(Account)} = {Account}, {nameof(Range)} = {Range} }}";
    }

    /// <summary>
    /// Asks for the scores of a list of accounts. Accounts is kept by reference, so if a caller
    /// later changes the list, this instance's equality and hash change too.
    /// </summary>
    public sealed class ReadScoresForPlayers : IEquatable<ReadScoresForPlayers>
    {
        public string Leaderboard { get; }
        public string Version { get; }
        public IReadOnlyList<string> Accounts { get; }

        public ReadScoresForPlayers(string leaderboard, string version, IReadOnlyList<string> accounts)
        {
            Leaderboard = leaderboard;
            Version = version;
            Accounts = accounts;
        }

        public override bool Equals(object obj) => Equals(obj as ReadScoresForPlayers);
        /// <summary>
        /// SequenceEqual is order-sensitive: accounts [a, b] and [b, a] make unequal requests.
        /// </summary>
        public bool Equals(ReadScoresForPlayers other)
            => other != null
                && (ReferenceEquals(this, other) || Leaderboard == other.Leaderboard && Version == other.Version && Accounts.SequenceEqual(other.Accounts));
        /// <summary>
        /// Hashes each account in list order after leaderboard and version, matching the
        /// order-sensitive comparison in Equals.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Leaderboard);
            hashCode.Add(Version);
            foreach (var account in Accounts) hashCode.Add(account);
            return hashCode.ToHashCode();
        }
        public static bool operator ==(ReadScoresForPlayers left, ReadScoresForPlayers right) => Equals(left, right);
        public static bool operator !=(ReadScoresForPlayers left, ReadScoresForPlayers right) => !Equals(left, right);

        /// <summary>
        /// Built by concatenation, with accounts joined by commas, e.g. Accounts = [ a, b ].
        /// </summary>
        public override string ToString() => nameof(ReadScoresForPlayers) + " { " + nameof(Leaderboard) + " = " + Leaderboard + ", " + nameof(Version) + " = " + Version + ", " + nameof(Accounts) + " = [ " + string.Join(", ", Accounts) + " ] }";
    }

    /// <summary>
    /// One page of results: Offset and Limit echo the page, and Total is a separate count. Entries
    /// are compared as a sequence, using LeaderboardEntry value equality for each pair.
    /// </summary>
    public sealed class LeaderboardEntries : IEquatable<LeaderboardEntries>
    {
        public string Leaderboard { get; }
        public IReadOnlyList<LeaderboardEntry> Entries { get; }
        public int Offset { get; }
        public int Limit { get; }
        public int Total { get; }

        public LeaderboardEntries(string leaderboard, IReadOnlyList<LeaderboardEntry> entries, int offset, int limit, int total)
        {
            Leaderboard = leaderboard;
            Entries = entries;
            Offset = offset;
            Limit = limit;
            Total = total;
        }

        public override bool Equals(object obj) => Equals(obj as LeaderboardEntries);
        public bool Equals(LeaderboardEntries other)
            => other != null
                && (ReferenceEquals(this, other) || Leaderboard == other.Leaderboard && Offset == other.Offset && Limit == other.Limit && Total == other.Total && Entries.SequenceEqual(other.Entries));
        public override int GetHashCode()
        {
            var hashCode = new HashCode();
            hashCode.Add(Leaderboard);
            hashCode.Add(Offset);
            hashCode.Add(Limit);
            hashCode.Add(Total);
            // Adds the hash of each entry, so two pages with equal entries in the same order get
            // the same hash.
            foreach (var entry in Entries) hashCode.Add(entry);
            return hashCode.ToHashCode();
        }
        public static bool operator ==(LeaderboardEntries left, LeaderboardEntries right) => Equals(left, right);
        public static bool operator !=(LeaderboardEntries left, LeaderboardEntries right) => !Equals(left, right);

        public override string ToString() => $"{nameof(LeaderboardEntries)} {{ {nameof(Leaderboard)} = {Leaderboard}, {nameof(Entries)} = [ {string.Join(", ", Entries)} ], {nameof(Offset)} = {Offset}, {nameof(Limit)} = {Limit}, {nameof(Total)} = {Total} }}";
    }

    /// <summary>
    /// One row of a leaderboard, compared on all five fields.
    /// </summary>
    public sealed class LeaderboardEntry : IEquatable<LeaderboardEntry>
    {
        public string AccountId { get; }
        public string ScreenName { get; }
        public long Rank { get; }
        public double Score { get; }
        public string Tier { get; }

        public LeaderboardEntry(string accountId, string screenName, long rank, double score, string tier)
        {
            AccountId = accountId;
            ScreenName = screenName;
            Rank = rank;
            Score = score;
            Tier = tier;
        }

        public override bool Equals(object obj) => Equals(obj as LeaderboardEntry);
        /// <summary>
        /// Score uses double.Equals rather than ==, so two NaN scores count as equal. This keeps
        /// Equals consistent with GetHashCode.
        /// </summary>
        public bool Equals(LeaderboardEntry other)
            => other != null
                && (ReferenceEquals(this, other) || AccountId == other.AccountId && ScreenName == other.ScreenName && Rank == other.Rank && Score.Equals(other.Score) && Tier == other.Tier);
        public override int GetHashCode() => HashCode.Combine(AccountId, ScreenName, Rank, Score, Tier);
        public static bool operator ==(LeaderboardEntry left, LeaderboardEntry right) => Equals(left, right);
        public static bool operator !=(LeaderboardEntry left, LeaderboardEntry right) => !Equals(left, right);

        public override string ToString() => $"{nameof(LeaderboardEntry)} {{ {nameof(AccountId)} = {AccountId}, {nameof(ScreenName)} = {ScreenName}, {nameof(Rank)} = {Rank}, {nameof(Score)} = {Score}, {nameof(Tier)} = {Tier} }}";
    }
}
