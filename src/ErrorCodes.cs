/*
 * Defines named integer error codes for client-side failures and server errors, and builds a
 * reverse map from each value to its constant's name for NameOf. The static constructor reflects
 * over the public constants once, on first use of the type, so a public const added here becomes
 * resolvable with no further registration. HttpLayer produces DeserializationError,
 * NetworkExceptionError, UnknownClientSideError and UserRoutingFailed itself, and treats
 * RetryRequest as retryable.
 */
using System.Collections.Generic;
using System.Reflection;

namespace ClientNetworking
{
    /// <summary>
    /// These are error codes which are handled specially by the client library
    /// In many cases the library will automatically take certain actions as a result of receiving one of these codes
    /// </summary>
    public static class ErrorCodes
    {
        // 0-999 represent the client's error codes; 1000+ are copied from the server errors

        public const int UnknownClientSideError = 0;
        /// <summary>
        /// HttpLayer uses this when an OK body or an error body cannot be decoded, or when a failed
        /// response has no supported media type.
        /// </summary>
        public const int DeserializationError = 1;
        /// <summary>
        /// HttpLayer attaches this to transport exceptions and to short 502 bodies; both carry no
        /// HTTP response and are therefore retried.
        /// </summary>
        public const int NetworkExceptionError = 2;

        public const int UnexpectedServerError = 10001;
        public const int CrossServiceError = 10002;
        public const int InvalidInput = 10003;
        /// <summary>
        /// When a server error's first entry has this code, ApiResponse marks the failure retryable
        /// even if the HTTP status is not 503.
        /// </summary>
        public const int RetryRequest = 10004;
        public const int WrongStage = 10005;
        public const int StageConfirmation = 10006;
        public const int InvalidPageKey = 10007;
        public const int ResourceNotFound = 10404;

        public const int MissingCredentials = 10100;
        public const int AccessDenied = 10102;
        public const int KeyError = 10104;
        public const int CredentialsInvalidated = 10105;

        public const int AccountRetainedAccountNotFound = 11002;
        public const int AccountTokenAccountNotFound = 11003;
        public const int AccountTokenSessionNotFound = 11004;
        public const int AccountRefreshFailed = 11008;
        public const int AccountBadClientType = 11009;
        public const int AccountAuthenticationFailed = 11010;
        public const int AccountTooManyInstalls = 11013;
        public const int AccountRequiredClaim = 11022;
        public const int AccountBadClientVersion = 11027;

        public const int UserUnknownKey = 12001;
        public const int UserKeyVersionConflict = 12002;
        public const int UserDataTooLog = 12003;
        public const int UserDataInvalid = 12004;
        /// <summary>
        /// HttpLayer reports route-query exceptions with this code and status 424 before the API
        /// call itself is made.
        /// </summary>
        public const int UserRoutingFailed = 12005;

        public const int ConfigDocumentNotFound = 13008;

        public const int ProfileUnknownKey = 14001;
        public const int ProfileKeyVersionConflict = 14002;
        public const int ProfileDataTooLog = 14003;
        public const int ProfileKeyPrivate = 14004;

        public const int GameServerInvalidTicket = 15001;
        public const int GameServerMismatchedTicket = 15002;
        public const int GameServerExpiredTicket = 15003;
        public const int GameServerNotAllowed = 15005;
        public const int GameServerWrongRegionTicket = 15006;
        public const int GameServerNoEngineAvailable = 15201;
        public const int GameServerQueryBadRequest = 15501;
        public const int GameServerQueryException = 15502;
        public const int GameServerInventoryInsufficientQuantity = 15503;
        public const int GameServerInventoryVersionMismatch = 15504;
        public const int GameServerQueryInvalid = 15506;

        public const int MatchmakerEngineDeniedEntry = 16100;
        public const int MatchmakerInvalidDirectMatchRequest = 16101;
        public const int MatchmakerDirectMatchTimedOut = 16102;
        public const int MatchmakerDirectMatchOffsetOrVersionMismatch = 16103;

        public const int CouponCodeLockedRecord = 23014;
        public const int CouponCodeUserCannotRedeem = 23018;
        public const int CouponCodeExternalFailure = 23020;

        public const int MigrationMigrationIncomplete = 24001;
        public const int MigrationNoMigrationId = 24002;

        public const int FriendInvalidExternalAuthorization = 25002;
        public const int FriendExternalServiceBadRequest = 25003;
        public const int FriendInvalidExternalAuthentication = 25004;
        public const int FriendFriendRequestNotFound = 25005;
        public const int FriendExternalServiceError = 25006;
        public const int FriendFriendLimitReached = 25007;
        public const int FriendInvalidSearchParameters = 25008;
        public const int FriendFriendshipNotFound = 25009;
        public const int FriendCannotUnblockYourself = 25010;
        public const int FriendExternalResponseProcessingError = 25013;


        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        private static readonly IDictionary<int, string> Names;

        static ErrorCodes()
        {
            Names = new Dictionary<int, string>();
            // GetFields with no binding flags returns only public fields, so the private Names
            // field is excluded; every public field must be an int constant or the unboxing cast
            // below throws.
            FieldInfo[] fields = typeof(ErrorCodes).GetFields();
            foreach (FieldInfo field in fields)
            {
                // Dictionary.Add throws on a repeated key, so two constants sharing a value would
                // make the type initializer fail and NameOf throw TypeInitializationException.
                Names.Add((int)field.GetValue(null), field.Name);
            }
        }

        /// <summary>
        /// Example: NameOf(10004) returns "RetryRequest"; a code not declared here returns null.
        /// </summary>
        public static string NameOf(int error)
        {
            return Names.TryGetValue(error, out string value) ? value : null;
        }
    }
}
