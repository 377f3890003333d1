using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using ClientNetworking.Util;

namespace ClientNetworking
{
	/// <summary>
	/// Encapsulation of the content of an access jwt.
	/// </summary>
	public class StudioJwt
    {
        /// <summary>
        /// These are the JSON property names inside the token payload; changing one stops the
        /// matching property from finding its claim.
        /// </summary>
        public const string ClaimIssuedAt       = "iat";
        public const string ClaimExpiration     = "exp";
        public const string ClaimInstallationId = "iid";
        public const string ClaimDeviceId       = "did";
        public const string ClaimPlaySessionId  = "psn";
        public const string ClaimSessionProvider= "iss";
        public const string ClaimAccountId      = "sub";
        public const string ClaimApp            = "app";
        public const string ClaimScreenName     = "sn";
        public const string ClaimRegion         = "reg";
        public const string ClaimCountry        = "cc";
        public const string ClaimExternalId     = "xid";
        public const string ClaimJwtId          = "jti";
        /// <summary>
        /// Absent in some tokens, in which case TimeOffset falls back to zero.
        /// </summary>
        public const string ClaimTimeOffset     = "tof";  // does not appear in ALL tokens
        public const string ClaimClientVersion  = "cv";
        public const string ClaimFlags          = "dat";  // session capability flags

		// The JWT that this object encapsulates
		internal readonly string AccessToken;
	    private readonly Dictionary<string,string> _claims;

	    public readonly string UserFlagsHeaderData;

	    public System.Net.Http.Headers.AuthenticationHeaderValue AuthHeader { get; }

		/// <summary>
		/// Expects a three-part dot-separated token; a token with no second part throws when
		/// indexing the split parts.
		/// </summary>
		internal StudioJwt(string accessToken, IClientLogger logger = null)
        {
            AccessToken = accessToken;
            AuthHeader = new AuthenticationHeaderValue("Bearer", AccessToken);

            string[] parts = accessToken.Split('.');
            string claimsText = JwtUtil.Decode(parts[1]);
            // Claims are read as strings, so numeric claims such as exp and iat keep their text
            // form and are converted separately.
            _claims = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(claimsText);

            // Without the flags claim both Flags and UserFlagsHeaderData stay null.
            if (_claims.TryGetValue(ClaimFlags, out string flags))
            {
                Flags = new FlagClaim(flags, logger);

				// The player role is implicit, so it is left out of the header data.
                var roleCodes = Flags.RoleCodes;
                roleCodes.Remove("RPL");
                // Non-player roles joined by bars, for example RAD and RQA give "RAD|RQA" in some
                // order; null when no other role is active.
                UserFlagsHeaderData = roleCodes.Count > 0 ? string.Join("|", roleCodes) : null;
			}

            // convert secs-since-1970 to time
            Expiration = ParseTimestamp(ClaimExpiration, logger, "expiration");
            IssuedAt = ParseTimestamp(ClaimIssuedAt, logger, "issued-at");
        }

        /// <summary> Account id of the key.  This is the <see cref="ClaimAccountId"/> claim. </summary>
        public string AccountId => this[ClaimAccountId];
		/// <summary> App id of the key.  This is the <see cref="ClaimApp"/> claim. </summary>
        public string App => this[ClaimApp];
		/// <summary>
		/// The client version that was used when creating the JWT.
		/// <para/>
		/// `this["cv"]` also works.
		/// </summary>
		public string ClientVersion => this[ClaimClientVersion];
        /// <summary> Gets the Country value from the JWT </summary>
        public string Country => this[ClaimCountry];
		/// <summary> Device id of the key.  This is the <see cref="ClaimDeviceId"/> claim. </summary>
		public string DeviceId => this[ClaimDeviceId];
		/// <summary> Expiration time for the token.  This is the <see cref="ClaimExpiration"/> claim. </summary>
		public DateTime Expiration { get; }
		/// <summary> External id of the key.  This is the <see cref="ClaimExternalId"/> claim. </summary>
		public string ExternalId => this[ClaimExternalId];
		/// <summary> This account's flags, queryable as whole categories or individually.  This is the <see cref="ClaimFlags"/> claim. </summary>
		public FlagClaim Flags { get; }
		/// <summary> Issue time for the token.  This is the <see cref="ClaimIssuedAt"/> claim. </summary>
		public DateTime IssuedAt { get; }
		/// <summary> Device installation id of the key.  This is the <see cref="ClaimInstallationId"/> claim. </summary>
		public string InstallationId => this[ClaimInstallationId];
		/// <summary> Uuid of this JWT.  This is the <see cref="ClaimJwtId"/> claim. </summary>
		public string JwtId => this[ClaimJwtId];

        /// <summary> Gets the Region value from the JWT </summary>
        public string Region => this[ClaimRegion];
		/// <summary> Play session id of the key.  This is the <see cref="ClaimPlaySessionId"/> claim. </summary>
		public string PlaySessionId => this[ClaimPlaySessionId];
		/// <summary>
		/// Screen name of the account at the time this token was issued.  *Will be invalid after a change!*  This is the <see cref="ClaimScreenName"/> claim.
		/// </summary>
		public string ScreenName => this[ClaimScreenName];
		/// <summary> Identity provider for this session.  This is the <see cref="ClaimSessionProvider"/> claim. </summary>
		public string SessionProvider => this[ClaimSessionProvider];
		/// <summary> Time delta from server to client at the time of token issuance, or zero if absent.  This is the <see cref="ClaimTimeOffset"/> claim. </summary>
		public TimeSpan TimeOffset
		{
			get
			{
				string offset = this[ClaimTimeOffset];
				// The claim is whole seconds; "-30" gives a 30-second negative offset. Non-numeric
				// text throws FormatException.
				return offset == null ? TimeSpan.Zero : TimeSpan.FromSeconds(long.Parse(offset));
			}
		}
        /// <summary> Returns the value of the claim, or <see langword="null"/> if it isn't present. </summary>
        public string this[string claimName] => _claims.GetValueOrDefault(claimName);

        /// <summary> All claim names defined in this token. </summary>
        public IEnumerable<string> AllClaimNames() => _claims.Keys;

        public override string ToString()
        {
            string claimsAsString = Utils.DumpDictionary(_claims);
            // Includes the raw access token, so this string should not be logged where the token
            // must stay private.
            return $"AccessToken: {AccessToken}\n_claims:\n{claimsAsString}";
        }

		private DateTime ParseTimestamp(string claim, IClientLogger logger, string typeForMessage)
		{
			try
			{
				// A missing claim throws KeyNotFoundException here, which the catch turns into the
				// MinValue fallback.
				return JwtUtil.ConvertTimestamp(_claims[claim]);
			}
			catch (Exception ex)
			{
				logger?.Error($"Bad JWT {typeForMessage} timestamp: {ex}");
			}
			return DateTime.MinValue;
		}

	}

	/// <summary> Mapping to a contract enum </summary>
	public class FlagClaim
	{
		private class FlagDefinition
		{
			public readonly string Code;
			public readonly SessionFlag Enumerator;
			public readonly FlagType Type;
			public FlagDefinition(string code, SessionFlag enumerator, FlagType type)
			{
				Code = code;
				Enumerator = enumerator;
				Type = type;
			}
			public override string ToString() => $"{Enumerator:G}({Code})";
		}

		private class Flag
		{
			public readonly FlagDefinition Definition;
			public readonly DateTime Expiration;
			public Flag(FlagDefinition definition, DateTime expiration)
			{
				Definition = definition;
				Expiration = expiration;
			}

			/// <summary>
			/// Compared against UTC, so flag expirations are expected in UTC.
			/// </summary>
			public bool Expired => Expiration < DateTime.UtcNow;
			public override string ToString() => $"{Definition} expiring at {Expiration:s}";
		}

		/// <summary> Flag categories </summary>
		private enum FlagType
		{
			Any,
			Attribute,
			Discipline,
			Role,
		}

		/// <summary>
		/// Expects comma-separated entries of CODE or CODE-timestamp; unknown codes and bad
		/// timestamps are logged and skipped, not fatal.
		/// </summary>
		public FlagClaim(string claimText, IClientLogger logger = null)
		{
			foreach (var flagDesc in claimText.Split(','))
			{
				int sep = flagDesc.IndexOf('-');
				// Only the first dash splits code from timestamp, so the timestamp text itself may
				// contain dashes.
				string code = (sep < 0) ? flagDesc : flagDesc.Substring(0, sep);
				if (!FlagDefinitionsByCode.TryGetValue(code, out FlagDefinition def))
				{
					logger?.Log($"Unrecognized flag code '{code}' in Studio JWT");
					continue;
				}

				if (sep < 0)
				{
					// missing timestamp means it's permanent
					_flags[def.Enumerator] = new Flag(def, DateTime.MaxValue);
					continue;
				}

				try
				{
					var timestamp = JwtUtil.ConvertTimestamp(flagDesc.Substring(sep + 1));
					// A repeated code overwrites the earlier entry, so the last occurrence wins.
					_flags[def.Enumerator] = new Flag(def, timestamp);
				}
				catch (Exception ex)
				{
					logger?.Error($"Bad flag expiration timestamp in '{flagDesc}':  {ex}");
				}
			}
		}

		/// <summary> Query if a flag is set </summary>
		public bool this[SessionFlag flag] => _flags.ContainsKey(flag) && !_flags[flag].Expired;
		/// <summary> Query if a flag is set by code </summary>
		public bool this[string code] => FlagDefinitionsByCode.TryGetValue(code, out var definition)
			&& _flags.TryGetValue(definition.Enumerator, out var flag)
			&& !flag.Expired;

		/// <summary> Query all set flags </summary>
		public ISet<SessionFlag> All => AllFlagsOfType(FlagType.Any);
		/// <summary> Query all set flags by code </summary>
		public ISet<string> AllCodes => AllCodesOfType(FlagType.Any);

		/// <summary> Query all set attribute flags </summary>
		public ISet<SessionFlag> Attributes => AllFlagsOfType(FlagType.Attribute);
		/// <summary> Query all set attribute flags by code </summary>
		public ISet<string> AttributeCodes => AllCodesOfType(FlagType.Attribute);

		/// <summary> Query all set discipline flags </summary>
		public ISet<SessionFlag> Disciplines => AllFlagsOfType(FlagType.Discipline);
		/// <summary> Query all set discipline flags by code </summary>
		public ISet<string> DisciplineCodes => AllCodesOfType(FlagType.Discipline);

		/// <summary> Query all set role flags </summary>
		public ISet<SessionFlag> Roles => AllFlagsOfType(FlagType.Role);

        /// <summary> Query all set role flags by code </summary>
        public ISet<string> RoleCodes => AllCodesOfType(FlagType.Role);

        /// <summary>
        /// Expired flags are filtered at query time, so results change as time passes without
        /// rebuilding the claim.
        /// </summary>
        private ISet<string> AllCodesOfType(FlagType type)
        {
	        var r = new HashSet<string>();
            foreach (var flag in _flags.Values)
            {
				if ((type == FlagType.Any || flag.Definition.Type == type) && !flag.Expired)
					r.Add(flag.Definition.Code);
            }
            return r;
        }

		private ISet<SessionFlag> AllFlagsOfType(FlagType type)
		{
			var r = new HashSet<SessionFlag>();
			foreach (var flag in _flags.Values)
			{
				if ((type == FlagType.Any || flag.Definition.Type == type) && !flag.Expired)
					r.Add(flag.Definition.Enumerator);
			}
			return r;
		}

        /// <summary> Dumps all flags in a debug format </summary>
		public override string ToString() => string.Join(", ", _flags.Values);

		// Known flag encapsulations
		static readonly Dictionary<string, FlagDefinition> FlagDefinitionsByCode = new Dictionary<string, FlagDefinition>
		{
			{ "ACD"                       , new FlagDefinition("ACD", SessionFlag.AttributeChild, FlagType.Attribute) },
			{ "ASD"                       , new FlagDefinition("ASD", SessionFlag.AttributeServerDisconnect, FlagType.Attribute) },
			{ "AFA"                       , new FlagDefinition("AFA", SessionFlag.AttributeFormerAuth, FlagType.Attribute)},
			{ "DBG"                       , new FlagDefinition("DBG", SessionFlag.DisciplineBanGlobal, FlagType.Discipline) },
			{ "DBV"                       , new FlagDefinition("DBV", SessionFlag.DisciplineBanVersus, FlagType.Discipline) },
			{ "DMS"                       , new FlagDefinition("DMS", SessionFlag.DisciplineMuteSoft, FlagType.Discipline) },
			{ "DMH"                       , new FlagDefinition("DMH", SessionFlag.DisciplineMuteHard, FlagType.Discipline) },
			{ "RAD"                       , new FlagDefinition("RAD", SessionFlag.RoleAdmin, FlagType.Role) },
			{ "RDV"                       , new FlagDefinition("RDV", SessionFlag.RoleDeveloper, FlagType.Role) },
			{ "RSU"                       , new FlagDefinition("RSU", SessionFlag.RoleSupport, FlagType.Role) },
			{ "RTT"                       , new FlagDefinition("RTT", SessionFlag.RoleTimeTraveler, FlagType.Role) },
			{ "RUU"                       , new FlagDefinition("RUU", SessionFlag.RoleUnlocked, FlagType.Role) },
			{ "RCO"                       , new FlagDefinition("RCO", SessionFlag.RoleContentOverride, FlagType.Role) },
			{ "RQA"                       , new FlagDefinition("RQA", SessionFlag.RoleQa, FlagType.Role) },
			{ "RPL"                       , new FlagDefinition("RPL", SessionFlag.RolePlayer, FlagType.Role) },
			{ "RMK"                       , new FlagDefinition("RMK", SessionFlag.RoleMarketing, FlagType.Role) },
		};
		/// <summary>
		/// Every enum value must appear here, since the indexer throws for a missing key before the
		/// null check applies.
		/// </summary>
		static readonly Dictionary<SessionFlag, FlagDefinition> FlagDefinitionsByEnum = new Dictionary<SessionFlag, FlagDefinition>
		{
			{ SessionFlag.AttributeChild              , FlagDefinitionsByCode["ACD"] },
			{ SessionFlag.AttributeServerDisconnect   , FlagDefinitionsByCode["ASD"] },
			{ SessionFlag.AttributeFormerAuth         , FlagDefinitionsByCode["AFA"] },
			{ SessionFlag.DisciplineBanGlobal         , FlagDefinitionsByCode["DBG"] },
			{ SessionFlag.DisciplineBanVersus         , FlagDefinitionsByCode["DBV"] },
			{ SessionFlag.DisciplineMuteSoft          , FlagDefinitionsByCode["DMS"] },
			{ SessionFlag.DisciplineMuteHard          , FlagDefinitionsByCode["DMH"] },
			{ SessionFlag.RoleAdmin                   , FlagDefinitionsByCode["RAD"] },
			{ SessionFlag.RoleDeveloper               , FlagDefinitionsByCode["RDV"] },
			{ SessionFlag.RoleSupport                 , FlagDefinitionsByCode["RSU"] },
			{ SessionFlag.RoleTimeTraveler            , FlagDefinitionsByCode["RTT"] },
			{ SessionFlag.RoleUnlocked                , FlagDefinitionsByCode["RUU"] },
			{ SessionFlag.RoleContentOverride         , FlagDefinitionsByCode["RCO"] },
			{ SessionFlag.RoleQa                      , FlagDefinitionsByCode["RQA"] },
			{ SessionFlag.RolePlayer                  , FlagDefinitionsByCode["RPL"] },
			{ SessionFlag.RoleMarketing               , FlagDefinitionsByCode["RMK"] },
		};

		// The granted flags
		private readonly Dictionary<SessionFlag, Flag> _flags = new Dictionary<SessionFlag, Flag>();

		/// <summary>
		/// Throws KeyNotFoundException for a flag without a definition.
		/// </summary>
		internal static bool IsDisciplinary(SessionFlag flag) => FlagDefinitionsByEnum[flag]?.Type == FlagType.Discipline;
		internal static bool IsRole(SessionFlag flag) => FlagDefinitionsByEnum[flag]?.Type == FlagType.Role;
	}
}
