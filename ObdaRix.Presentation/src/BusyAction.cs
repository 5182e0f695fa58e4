using System.Windows.Input;

namespace ObdaRix.Presentation;

/// One restartable operation of a window: a button ties to [Execute], a
/// control shows [IsBusy], and whatever should wait tests it. A question may
/// be asked before each run, and only one run goes at a time.
public sealed class BusyAction : Observable, ICommand
{
    private readonly Func<Task<string?>> run;
    private readonly string failureLine;
    private readonly Func<Task<bool>>? ask;

    /// <summary>
    /// The asking question is kept only by this constructor; the one that reports its own failure
    /// line never asks.
    /// </summary>
    public BusyAction(Func<Task> run, string failureLine = "", Func<Task<bool>>? ask = null) : this(async () =>
    {
        await run();
        return null;
    }, failureLine)
    {
        this.ask = ask;
    }

    /// A run that reports its own failure line: `null` or an empty line
    /// when it succeeded.
    public BusyAction(Func<Task<string?>> run, string failureLine = "")
    {
        this.run = run;
        this.failureLine = failureLine;
    }

    private bool isBusy;
    private bool isAllowed = true;
    private string failure = "";

    /// An operation that only says whether it succeeded: a failure shows
    /// the given line.
    public static BusyAction Opening(Func<Task<bool>> open, string failureLine) =>
        new(async () => await open() ? null : failureLine);

    public event EventHandler? CanExecuteChanged;

    public bool IsBusy
    {
        get => isBusy;
        private set
        {
            if (Set(ref isBusy, value)) Changed(true);
        }
    }

    /// Whether the operation may be started at all: a door whose
    /// conditions hold, a device of which is present.
    public bool IsAllowed
    {
        get => isAllowed;
        set
        {
            if (Set(ref isAllowed, value)) Changed(true);
        }
    }

    /// What a run last reported, or the caller's own line after one that
    /// threw; empty until a run does either.
    public string Failure
    {
        get => failure;
        private set
        {
            if (Set(ref failure, value)) Raise(nameof(HasFailed));
        }
    }

    /// Whether <see cref="Failure"/> is to be said.
    public bool HasFailed => failure.Length > 0;

    /// Lets go of what this action last reported.
    public void Forget() => Failure = "";

    /// Whether a run may start now: the door allowed, no run running, an
    /// asking answered.
    public bool CanExecute(object? parameter) => isAllowed && !IsBusy && !isAsking;

    /// A run when the window's action is clicked; awaits nothing.
    public async void Execute(object? parameter) => await RunAsync();

    /// A run, flipping [IsBusy] for exactly its span, the caller's line on a
    /// throw; does nothing past the door. The task outlives the gesture:
    /// callers without one discard it.
    public Task RunAsync() => RunAsync(run);

    /// A run of a work other than the one given; [Failure] keeps what it
    /// last reported, none otherwise.
    public Task RunAsync(Func<Task> work) => RunAsync(async () =>
    {
        await work();
        return null;
    });

    private async Task RunAsync(Func<Task<string?>> work)
    {
        // A closed door, a run in progress or an open question makes a call return without running
        // and without clearing Failure.
        if (!CanExecute(null)) return;
        // A new run starts without the last one's failure.
        Failure = "";
        try
        {
            // IsBusy is set only after the answer, so a declined question never flips it; finally
            // still resets it to false, which raises nothing.
            if (!await Asked()) return;
            IsBusy = true;
            Failure = await work() ?? "";
        }
        catch (Exception ex)
        {
            // A cancellation counts as no failure; any other exception shows the caller's line,
            // never the exception's text.
            Failure = ex is OperationCanceledException ? "" : failureLine;
        }
        finally
        {
            IsBusy = false;
        }
    }

    private bool isAsking;

    /// Asks before this run runs, and whether it was answered to run; the
    /// door stays closed while the question is open.
    private async Task<bool> Asked()
    {
        if (ask is null) return true;
        // Closing the door before awaiting keeps a second click from asking again while the first
        // question is open.
        isAsking = true;
        // The action may have settled in that moment, and its binding is
        // what must come down with the choice.
        Changed(true);
        try
        {
            return await ask();
        }
        finally
        {
            isAsking = false;
            Changed(true);
        }
    }

    /// <summary>
    /// Called only when a value really changed or the asking state flipped, so bindings re-query
    /// CanExecute no more often than needed.
    /// </summary>
    private void Changed(bool changed)
    {
        if (changed) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
