using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// A provider's browser step that ended without a token, with the failure the sign-in screen shows.
/// </summary>
internal sealed class ProviderRefusedException(SignInFailure failure) : Exception(failure.ToString())
{
    /// <summary>
    /// How long a browser step is waited on before the sign-in counts as abandoned.
    /// </summary>
    public static readonly TimeSpan BrowserWait = TimeSpan.FromMinutes(5);

    public SignInFailure Failure { get; } = failure;
}
