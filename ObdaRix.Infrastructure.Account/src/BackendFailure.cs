namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// How a call to the backend can fail, named as the client reacts.
/// </summary>
internal enum BackendFailure
{
    /// <summary>No answer within the deadline, or the connection cannot be made.</summary>
    Unreachable,

    /// <summary>An answer that is not JSON of the contract's shape.</summary>
    UnreadableAnswer,

    /// <summary>The backend rejected the request's fields as one the app cannot have sent.</summary>
    InvalidRequest,

    InvalidEmail,
    WrongCode,
    CodeExpired,
    /// <summary>
    /// A forced entitlement refresh refused this way falls back to a plain fetch instead of
    /// failing.
    /// </summary>
    TooManyAttempts,

    /// <summary>The bearer token is unknown or lapsed: the account ended elsewhere.</summary>
    SessionInvalid,

    ProviderRejected,
    ServiceUnavailable,
}
