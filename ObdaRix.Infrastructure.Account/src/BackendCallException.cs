using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// A failed backend access, with what the backend said. Its message is
/// the backend's own, a Debug record and nothing shown to anyone.
/// </summary>
internal sealed class BackendCallException : Exception
{
    private readonly ErrorAnswer? answer;

    /// <summary>
    /// The message carries the backend's code when one was given, else the failure name.
    /// </summary>
    public BackendCallException(BackendFailure failure, ErrorAnswer? answer = null)
        : base(answer?.Error is { } code ? $"backend refused: {code}" : failure.ToString())
    {
        Failure = failure;
        this.answer = answer;
    }

    public BackendFailure Failure { get; }

    /// <summary>
    /// Only a session refusal with reason "device_limit" exposes a limit; every other refusal
    /// yields null.
    /// </summary>
    public int? DeviceLimit =>
        Failure == BackendFailure.SessionInvalid && answer?.Reason == "device_limit" ? answer.Limit : null;

    /// <summary>
    /// What the sign-in screen shows for it. What a refusal that is not one
    /// it asks about is shown depends on whose handshake it came from,
    /// taken here because the transport does not know.
    /// </summary>
    public SignInRefusal Refusal(bool provider) => new(
        SignInFailureOf(Failure, provider),
        answer?.AttemptsLeft,
        TimeSpan.FromSeconds(Math.Max(0, answer?.RetryAfterSeconds ?? 0)));

    /// <summary>
    /// The code mapped onto the kind of trouble it stands for;
    /// anything the backend did not name by code follows the HTTP status
    /// shapes backend.md states: 4xx is a mistake, 429 is being asked
    /// too often, 5xx and no answer at all is not the backend's to know.
    /// </summary>
    public static BackendFailure Classify(int status, string? error) => error switch
    {
        "invalid_email" => BackendFailure.InvalidEmail,
        "code_invalid" => BackendFailure.WrongCode,
        "code_expired" => BackendFailure.CodeExpired,
        "too_many_attempts" or "too_many_requests" or "refresh_too_soon" => BackendFailure.TooManyAttempts,
        "session_invalid" => BackendFailure.SessionInvalid,
        "provider_rejected" => BackendFailure.ProviderRejected,
        "service_unavailable" or "internal_error" => BackendFailure.ServiceUnavailable,
        "payload_too_large" or "invalid_request" or "not_found" or "method_not_allowed" or "unsupported_media_type"
            => BackendFailure.InvalidRequest,
        _ => status is >= 400 and < 500 and not 429 ? BackendFailure.InvalidRequest
             : status == 429 ? BackendFailure.TooManyAttempts
             : BackendFailure.ServiceUnavailable,
    };

    /// <summary>
    /// The failures a sign-in screen has a sentence for, every other one
    /// what a failure that is not one it asks about is there for.
    /// </summary>
    /// <remarks>On a provider sign-in an invalid request or an invalid
    /// session is that provider's refusal too; elsewhere it is a failed
    /// sign-in.
    /// </remarks>
    public static SignInFailure SignInFailureOf(BackendFailure failure, bool provider) => failure switch
    {
        BackendFailure.Unreachable => SignInFailure.Offline,
        BackendFailure.InvalidEmail => SignInFailure.NotAnEmail,
        BackendFailure.WrongCode => SignInFailure.WrongCode,
        BackendFailure.CodeExpired => SignInFailure.CodeExpired,
        BackendFailure.TooManyAttempts => SignInFailure.TooManyAttempts,
        BackendFailure.ServiceUnavailable => SignInFailure.ServiceUnavailable,
        BackendFailure.ProviderRejected => SignInFailure.ProviderFailed,
        BackendFailure.InvalidRequest or BackendFailure.SessionInvalid when provider => SignInFailure.ProviderFailed,
        _ => SignInFailure.ProviderFailed,
    };
}
