/*
 * Drives a sign-in sheet through its stages: choosing a method, signing in by an emailed code, or
 * signing in through an Apple or Google provider. It also tells the view what to show at each
 * stage. SendCode, Verify and Resend go through Attempt, which records a retry and hands off to
 * Run. Run marks the sheet busy, turns any exception into a refusal via RefusalOf, and then Finish
 * either shows the refusal or moves to the next stage. Refresh recomputes which actions are
 * allowed from the busy flags, the email, the code and the resend countdown, so it follows every
 * change to those. Provider sign-in runs apart, in SignInWith, with its own cancellation source.
 */
namespace ObdaRix.Presentation;

using System.Runtime.CompilerServices;
using ObdaRix.Application;
using ObdaRix.Text;

/// <summary>The sheet that gets a computer signed in.</summary>
public sealed class SignInViewModel : Observable
{
    /// <summary>How many digits the code in the email is.</summary>
    public static int CodeLength => 6;

    private readonly AccountActions account;
    private SignInStage stage;
    private SignInRefusal? refusal;
    private bool isWorking;
    private bool isWaitingForProvider;
    private bool isCountingDown;
    private string email = "";
    private string code = "";
    private DateTimeOffset resendAt;
    /// <summary>
    /// The last code the service refused as wrong, with the attempts it said were left.
    /// CanSubmitCode uses it so that code, or any code once none are left, cannot be sent again. It
    /// is cleared when a new code is sent.
    /// </summary>
    private (string Code, int? Left)? refusedCode;
    /// <summary>
    /// The last attempt started, whether a code request, a code check or a provider sign-in, kept
    /// so Retry can run it again.
    /// </summary>
    private Func<Task>? retry;
    /// <summary>
    /// The cancellation source of the provider sign-in under way, or null; BrowserAnswered compares
    /// against it to ignore call-backs from earlier attempts.
    /// </summary>
    private CancellationTokenSource? provider;
    /// <summary>
    /// Set once the browser has answered and the provider result is being exchanged; cleared when
    /// that attempt ends.
    /// </summary>
    private SignInMethod? finishing;

    /// <summary>Raised when the sign in is over and the sheet can close.</summary>
    public event Action? SignedIn;

    public SignInViewModel(Words words, AccountActions account)
    {
        Text = words.Account;
        this.account = account;
        SendCode = new BusyAction(() => Attempt(RequestCode, SignInStage.Code));
        Verify = new BusyAction(() => Attempt(VerifyCode, SignInStage.SignedIn));
        Resend = new BusyAction(() => Attempt(RequestCode, SignInStage.Code));
        // Retry does nothing until an attempt has been made and recorded in retry.
        Retry = new BusyAction(() => retry?.Invoke() ?? Task.CompletedTask);
        // An existing account snapshot means the computer is already signed in, so the sheet opens
        // at its final stage.
        stage = account.Snapshot() is null ? SignInStage.Methods : SignInStage.SignedIn;

        // Sets the action states from the start, so SendCode and Verify are disallowed while email
        // and code are empty.
        Refresh();
    }

    public AccountText Text { get; }

    public BusyAction SendCode { get; }

    public BusyAction Verify { get; }

    public BusyAction Resend { get; }

    public BusyAction Retry { get; }

    public SignInStage Stage
    {
        get => stage;
        private set
        {
            if (!Set(ref stage, value))
            {
                return;
            }

            // Title, Message, Notice and the stage flags are all computed from stage, so they are
            // announced only when it really changed.
            Raise(nameof(Title), nameof(Message), nameof(Notice), nameof(HasNotice),
                nameof(IsMethods), nameof(IsEmail), nameof(IsCode));
        }
    }

    public bool IsMethods => stage == SignInStage.Methods;

    public bool IsEmail => stage == SignInStage.Email;

    public bool IsCode => stage == SignInStage.Code;

    public string Title => stage switch
    {
        SignInStage.Email => Text.EmailTitle,
        SignInStage.Code => Text.CodeTitle,
        SignInStage.SignedIn => Text.SignedIn,
        _ => Text.SignInTitle,
    };

    public string Message => stage switch
    {
        SignInStage.Email => Text.EmailMessage,
        SignInStage.Code => Text.CodeSent(email.Trim()),
        SignInStage.SignedIn => "",
        _ => Text.SignInMessage,
    };

    /// <summary>Why this computer was signed out by the device limit, or empty.</summary>
    public string Notice => IsMethods && account.DeviceLimitSignOut() is { } others
        ? Text.SignedOutByDeviceLimit(others)
        : "";

    public bool HasNotice => Notice.Length > 0;

    public string Email
    {
        get => email;
        set
        {
            if (Set(ref email, value))
            {
                Refresh();
            }
        }
    }

    public string Code
    {
        get => code;
        set
        {
            if (Set(ref code, value))
            {
                Refresh();
            }
        }
    }

    public string Problem => refusal is null ? "" : Describe(refusal);

    public bool HasProblem => refusal is not null;

    /// <summary>
    /// Marks a refusal from the student cancelling the provider, so the view can tell it apart from
    /// other problems.
    /// </summary>
    public bool IsProblemQuiet => refusal?.Failure == SignInFailure.ProviderCancelled;

    /// <summary>
    /// Retry is offered only for connection failures, and only when there is an attempt to repeat.
    /// </summary>
    public bool CanRetry => refusal?.Failure is SignInFailure.Offline or SignInFailure.ServiceUnavailable
        && retry is not null;

    public bool IsWaitingForProvider
    {
        get => isWaitingForProvider;
        private set
        {
            Set(ref isWaitingForProvider, value);
            // Refreshes even when unchanged, since IsIdle and the allowed actions depend on this
            // flag.
            Refresh();
        }
    }

    /// <summary>Which provider the sheet is exchanging now, once the browser has answered.</summary>
    public bool IsFinishingApple => finishing == SignInMethod.Apple;

    /// <inheritdoc cref="IsFinishingApple"/>
    public bool IsFinishingGoogle => finishing == SignInMethod.Google;

    /// <summary>
    /// Idle means no request is running and no browser sign-in is open; every action requires it.
    /// </summary>
    public bool IsIdle => !isWorking && !isWaitingForProvider;

    public bool IsWorking => !IsIdle;

    /// <summary>
    /// For example, with resendAt 20 seconds away the title carries the 20-second wait; once it
    /// passes, the plain resend text shows.
    /// </summary>
    public string ResendTitle => ResendWait() is { } wait
        ? Text.ResendCodeAfter(wait)
        : Text.ResendCode;

    public void ChooseEmail() => Move(SignInStage.Email);

    public void ShowMethods() => Move(SignInStage.Methods);

    public void UseDifferentEmail()
    {
        // Clearing the code also disallows Verify before the email is edited again.
        Code = "";
        Move(SignInStage.Email);
    }

    public void Restart()
    {
        Code = "";
        Move(account.Snapshot() is null ? SignInStage.Methods : SignInStage.SignedIn);
    }

    public void SignInWithApple() => SignInWith(SignInMethod.Apple);

    public void SignInWithGoogle() => SignInWith(SignInMethod.Google);

    /// <summary>
    /// Only marks the token; the await in SignInWith then ends the attempt, and because
    /// cancellation was requested no refusal is shown.
    /// </summary>
    public void CancelProvider() => provider?.Cancel();

    private async void SignInWith(SignInMethod method)
    {
        using var cancellation = new CancellationTokenSource();
        provider = cancellation;
        // Retrying a provider sign-in starts a fresh attempt without awaiting it.
        retry = () =>
        {
            SignInWith(method);
            return Task.CompletedTask;
        };
        Show(null);
        IsWaitingForProvider = true;
        // The browser call-back may come on another thread, so it is posted back to the captured
        // context, or to a plain context when none is current.
        var ui = SynchronizationContext.Current ?? new SynchronizationContext();

        var refused = await RefusalOf(() => account.SignInWithProvider(
            method,
            () => ui.Post(_ => BrowserAnswered(cancellation, method), null),
            cancellation.Token));

        // All provider state is reset before the result is judged; isWorking is set directly
        // because the IsWaitingForProvider setter refreshes the actions right after.
        provider = null;
        finishing = null;
        isWorking = false;
        IsWaitingForProvider = false;

        // A cancelled attempt leaves the sheet where it was, with no problem shown, whatever came
        // back.
        if (!cancellation.IsCancellationRequested)
        {
            Finish(refused, SignInStage.SignedIn);
        }
    }

    private void BrowserAnswered(CancellationTokenSource attempt, SignInMethod method)
    {
        if (provider != attempt)
        {
            return; // A stale call-back from an attempt the student has already given up on.
        }

        // From here the sheet counts as working rather than waiting, and the matching IsFinishing
        // flag tells the view which provider is finishing.
        finishing = method;
        isWorking = true;
        IsWaitingForProvider = false;
    }

    private async Task<SignInRefusal?> RequestCode(CancellationToken cancellation)
    {
        var outcome = await account.RequestCode(email.Trim(), cancellation);

        if (outcome.Refusal is null)
        {
            // For example, a ResendAfter of 30 seconds sets resendAt to now plus 30 seconds, and
            // CountDown ticks the title until then.
            resendAt = DateTimeOffset.UtcNow + outcome.ResendAfter;
            // A new code voids the record of the earlier refused code.
            refusedCode = null;
            CountDown();
        }

        return outcome.Refusal;
    }

    private async Task<SignInRefusal?> VerifyCode(CancellationToken cancellation)
    {
        // The code is captured before the await, since Code may be edited while the check runs.
        var attempted = code;
        var refused = await account.VerifyCode(email.Trim(), attempted, cancellation);

        if (refused?.Failure == SignInFailure.WrongCode)
        {
            // For example, 123456 refused with 2 attempts left blocks sending 123456 again, and
            // AttemptsLeft 0 blocks every code.
            refusedCode = (attempted, refused.AttemptsLeft);
        }

        return refused;
    }

    private Task Attempt(Func<CancellationToken, Task<SignInRefusal?>> attempt, SignInStage next)
    {
        // Retry repeats Run without clearing the problem first; Finish replaces or clears it
        // either way.
        retry = () => Run(attempt, next);
        Show(null);
        return Run(attempt, next);
    }

    private async Task Run(Func<CancellationToken, Task<SignInRefusal?>> attempt, SignInStage next)
    {
        Working(true);
        // Code requests and checks are never cancelled, so CancellationToken.None is passed.
        var refused = await RefusalOf(() => attempt(CancellationToken.None));
        Working(false);
        Finish(refused, next);
    }

    private static async Task<SignInRefusal?> RefusalOf(Func<Task<SignInRefusal?>> attempt)
    {
        try
        {
            return await attempt();
        }
        catch (Exception)
        {
            // Any exception, from the account or a provider, is shown as a provider failure.
            return new SignInRefusal(SignInFailure.ProviderFailed);
        }
    }

    private void Finish(SignInRefusal? refused, SignInStage next)
    {
        if (refused is not null)
        {
            // On a refusal the stage stays where it is.
            Show(refused);

            return;
        }

        Move(next);

        // Only the final stage raises SignedIn, after the stage change has been announced.
        if (next == SignInStage.SignedIn)
        {
            SignedIn?.Invoke();
        }
    }

    private void Move(SignInStage next)
    {
        // Changing stage always clears any shown problem.
        Show(null);
        Stage = next;
        Refresh();
    }

    private void Show(SignInRefusal? shown)
    {
        refusal = shown;
        Raise(nameof(Problem), nameof(HasProblem), nameof(IsProblemQuiet), nameof(CanRetry));
    }

    private void Working(bool working)
    {
        isWorking = working;
        Refresh();
    }

    private async void CountDown()
    {
        if (isCountingDown)
        {
            // One loop is enough across repeated requests, since it reads resendAt afresh each
            // second.
            return;
        }

        isCountingDown = true;

        // Refreshes once a second so the resend title counts down; the Refresh after the wait
        // passes allows Resend again.
        while (ResendWait() is not null)
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            Refresh();
        }

        isCountingDown = false;
    }

    private TimeSpan? ResendWait()
    {
        var wait = resendAt - DateTimeOffset.UtcNow;

        // A wait of zero or less means resending is free, giving null.
        return wait.Ticks > 0 ? wait : null;
    }

    /// <summary>
    /// For example, 12345a fails the digit test, and 123456 fails if it was the last refused code
    /// or if no attempts were left.
    /// </summary>
    private bool CanSubmitCode() =>
        code.Length == CodeLength
        && code.All(char.IsAsciiDigit)
        && (refusedCode is not { } refused || (refused.Left != 0 && refused.Code != code));

    private void Refresh()
    {
        // After trimming, the email only has to contain an @ to be sent; the service judges the
        // rest.
        SendCode.IsAllowed = IsIdle && email.Trim().Contains('@');
        Verify.IsAllowed = IsIdle && CanSubmitCode();
        Resend.IsAllowed = IsIdle && ResendWait() is null;
        Raise(nameof(IsIdle), nameof(IsWorking), nameof(IsFinishingApple), nameof(IsFinishingGoogle), nameof(ResendTitle));
    }

    /// <summary>
    /// Wrong-code refusals are worded by the attempts left: none, a known count, or unknown.
    /// </summary>
    private string Describe(SignInRefusal shown) => shown.Failure switch
    {
        SignInFailure.WrongCode when shown.AttemptsLeft is 0 => Text.NoAttemptsLeft,
        SignInFailure.WrongCode when shown.AttemptsLeft is { } left => Text.WrongCodeWithAttemptsLeft(left),
        SignInFailure.WrongCode => Text.WrongCode,
        SignInFailure.NotAnEmail => Text.NotAnEmail,
        SignInFailure.CodeExpired => Text.CodeExpired,
        SignInFailure.TooManyAttempts => Text.TooManyAttempts(shown.RetryAfter),
        SignInFailure.Offline => Text.Offline,
        SignInFailure.ServiceUnavailable => Text.Unavailable,
        SignInFailure.ProviderCancelled => Text.Cancelled,
        SignInFailure.DeviceLimitReached => Text.DeviceLimit,
        _ => Text.Failed,
    };
}
