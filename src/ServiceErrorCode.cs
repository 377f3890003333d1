namespace ClientNetworking
{
    /// <summary>
    /// Service error codes the client raises itself; each value is the matching constant in ErrorCodes.
    /// </summary>
    public enum ServiceErrorCode
    {
        GENERIC = ErrorCodes.UnexpectedServerError,
        BAD_INPUT = ErrorCodes.InvalidInput,
        NO_CREDENTIALS = ErrorCodes.MissingCredentials,
        INVALID_TOKEN = ErrorCodes.KeyError,
        REFRESH_REQUIRED = ErrorCodes.CredentialsInvalidated,
    }
}
