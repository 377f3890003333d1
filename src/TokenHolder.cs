/*
 * Holds the access key and the current decoded JWT, adds them as headers to HTTP requests and
 * websocket upgrades, and reacts when the token is replaced. Update compares the old and new
 * token, stores the new one, then raises the client's screen-name, time-offset, role and
 * discipline events for changed claims. A play-session change is latched in a flag that
 * CheckIfSessionChanged reads and clears. HttpLayer calls Update whenever a response carries a
 * refreshed token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ClientNetworking
{
    public class TokenHolder
    {
        private bool _sessionIdChanged;
        private readonly IClient _client;
        private const string UserFlagHeader = "x-user-flags";

        public string AccessKey { get; }
        public string AccountData { get; private set; }
        public List<Alteration<string, string>> AlteredClaims { get; private set; }
        public List<Alteration<SessionFlag, bool>> AlteredFlags { get; private set; }
        public StudioJwt Jwt { get; private set; }
        /// <summary>
        /// Both throw InvalidOperationException until a token has been stored.
        /// </summary>
        public string AccountId => _requireJwt(nameof(AccountId)).AccountId;
        public string App => _requireJwt(nameof(App)).App;

        public TokenHolder(string accessKey, IClient client)
        {
            AccessKey = accessKey;
            AlteredClaims = new List<Alteration<string, string>>();
            AlteredFlags = new List<Alteration<SessionFlag, bool>>();
            _client = client;
        }

        public void Update(string accessToken, string accountData)
        {
            // A null token clears the stored JWT. Alterations are collected before Jwt is replaced
            // because they compare old against new, and events fire afterwards so handlers see the
            // new token.
            StudioJwt updatedJwt = accessToken == null ? null : new StudioJwt(accessToken, _client.Logger);
            // The first token that carries a play session ID counts as a session change, as do
            // later changes of that claim.
            if (Jwt == null && updatedJwt?.PlaySessionId != null)
            {
                _sessionIdChanged = true;
            }
            AlteredClaims = Alteration<string, string>.CollectAlteredClaims(Jwt, updatedJwt);
            AlteredFlags = Alteration<SessionFlag, bool>.CollectAlteredFlags(Jwt, updatedJwt);
            Jwt = updatedJwt;
            AccountData = accountData;

            _checkAlterations();

            // Flag changes are logged only when some claim also changed.
            if (_client.Logger != null && AlteredClaims.Count > 0)
            {
                _client.Logger.Log("Claim alterations from JWT update:  " + Util.Utils.DumpList(AlteredClaims));
                if (AlteredFlags.Count > 0)
                    _client.Logger.Log("Flag alterations from JWT update:  " + Util.Utils.DumpList(AlteredFlags));
            }
        }

        /// <summary>
        /// Read-and-clear: returns true at most once per recorded change.
        /// </summary>
        public bool CheckIfSessionChanged()
        {
            bool toReturn = _sessionIdChanged;
            _sessionIdChanged = false;
            return toReturn;
        }

        public void AddAuthHeader(HttpRequestMessage request)
        {
            // Without a token, the request goes out with no Authorization or user-flag header.
            if (Jwt == null) return;
            request.Headers.Authorization = Jwt.AuthHeader;
            if (Jwt.UserFlagsHeaderData != null)
                request.Headers.Add(UserFlagHeader, Jwt.UserFlagsHeaderData);
        }

        public void AddWebsocketUpgradeHeaders(IDictionary<string, string> headers)
        {
            if (Jwt == null) return;
            // Indexer assignment overwrites existing entries instead of throwing on a repeated
            // key.
            headers["Authorization"] = Jwt.AuthHeader.ToString();
            if (Jwt.UserFlagsHeaderData != null)
                headers[UserFlagHeader] = Jwt.UserFlagsHeaderData;
        }

        private void _checkAlterations()
        {
            foreach (var claim in AlteredClaims)
            {
                switch (claim.Name)
                {
                    case StudioJwt.ClaimScreenName:
                        _client.OnScreenNameChange?.Invoke(Jwt, Jwt.ScreenName);
                        break;
                    case StudioJwt.ClaimPlaySessionId:
                        // A play session claim whose new value is null does not count as a change.
                        if (claim.NewValue != null)
                        {
                            _sessionIdChanged = true;
                        }
                        break;
                    case StudioJwt.ClaimFlags:
                        _fireFlagChanges();
                        break;
                    case StudioJwt.ClaimTimeOffset:
                        _client.OnTimeOffsetChange?.Invoke(Jwt, Jwt.TimeOffset);
                        break;
                }
            }
        }

        private void _fireFlagChanges()
        {
            foreach (var change in AlteredFlags)
            {
                // Flags that are neither disciplinary nor roles raise no event.
                if (FlagClaim.IsDisciplinary(change.Name))
                {
                    if (change.NewValue)
                    {
                        _client.OnDisciplineAdded?.Invoke(Jwt, change.Name);
                    }
                    else
                    {
                        _client.OnDisciplineRemoved?.Invoke(Jwt, change.Name);
                    }
                } else if (FlagClaim.IsRole(change.Name))
                {
                    if (change.NewValue)
                    {
                        _client.OnRoleAdded?.Invoke(Jwt, change.Name);
                    }
                    else
                    {
                        _client.OnRoleRemoved?.Invoke(Jwt, change.Name);
                    }
                }
            }
        }

        private StudioJwt _requireJwt(string propertyName)
        {
            return (Jwt != null) ? Jwt : throw new InvalidOperationException(propertyName + " is not valid before connecting to the platform");
        }

        public bool JwtIsCurrent()
        {
            // An unknown server time counts as current; otherwise the server time must be before
            // the token's expiration.
            return Jwt != null && (!_client.CurrentServerTime.HasValue || _client.CurrentServerTime.Value < Jwt.Expiration);
        }
    }
}
