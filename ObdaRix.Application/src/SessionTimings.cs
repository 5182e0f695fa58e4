using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Numbers the negotiation leans on.
/// </summary>
internal static class SessionTimings
{
    /// <summary>How long to look for the other computer.</summary>
    public static readonly TimeSpan SearchLimit = TimeSpan.FromSeconds(5);

    /// <summary>How long one connection attempt may take to be answered.</summary>
    public static readonly TimeSpan DialDeadline = TimeSpan.FromSeconds(5);

    /// <summary>How long to wait for the other end to introduce itself.</summary>
    public static readonly TimeSpan GreetingDeadline = TimeSpan.FromSeconds(5);

    /// <summary>Pause between attempts.</summary>
    public static readonly TimeSpan RedialDelay = TimeSpan.FromSeconds(1);

    /// <summary>
    /// How long to keep the picture after contact stops, in case it returns.
    /// </summary>
    public static readonly TimeSpan Grace = TimeSpan.FromSeconds(10);

    /// <summary>One probe of the other computer's existence, mid-session.</summary>
    public static readonly TimeSpan ActivityInterval = TimeSpan.FromMinutes(10);

    /// <summary>How long to wait for an owner to let go.</summary>
    public static readonly TimeSpan HostRelease = TimeSpan.FromSeconds(5);

    /// <summary>
    /// How long to wait for a watching computer to say whether it will watch again.
    /// </summary>
    public static readonly TimeSpan HelperAnswerLimit = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Gap between sets of wake signals while dozing monitors are sought.
    /// </summary>
    public static readonly TimeSpan WakeRequestSpacing = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Time after each file send during which the next file's first bytes may
    /// not leave (see <see cref="FileTransferGovernor.BeatWindow"/>).
    /// </summary>
    public static readonly TimeSpan BeatInterval = FileTransferGovernor.BeatWindow;

    /// <summary>
    /// How long a transfer may move nothing before it is abandoned.
    /// </summary>
    public static readonly TimeSpan SilenceLimit = TimeSpan.FromSeconds(5);

    /// <summary>Pause between rounds of capture recovery.</summary>
    public static readonly TimeSpan CaptureRecoveryDelay = TimeSpan.FromSeconds(3);

    /// <summary>Rounds of capture recovery before giving up for now.</summary>
    public const int CaptureRecoveryRounds = 5;

    /// <summary>Checks for a monitor's arrival before answering nothing.</summary>
    public const int MonitorArrivalPolls = 100;

    /// <summary>Checks for a monitor's joining before answering nothing.</summary>
    public const int MonitorJoinPolls = 20;

    /// <summary>Pause between checks of whether a new monitor has appeared.</summary>
    public static readonly TimeSpan MonitorArrivalPoll = TimeSpan.FromMilliseconds(50);

    /// <summary>How long to keep checking a display that cannot be served yet.</summary>
    public static readonly TimeSpan EncoderRecheckLimit = TimeSpan.FromSeconds(10);

    /// <summary>Quiet a display change must hold before hosting restarts.</summary>
    public static readonly TimeSpan PanelChangeCoalescing = TimeSpan.FromMilliseconds(300);

    /// <summary>Time allowed for a speed test.</summary>
    public static readonly TimeSpan SpeedTestDeadline = TimeSpan.FromSeconds(10);

    /// <summary>Quiet allowed between a test's end and the report's absence.</summary>
    public static readonly TimeSpan SpeedTestReportSlack = TimeSpan.FromSeconds(3);

    /// <summary>
    /// How long a person test waits for an answer before concluding nobody came.
    /// </summary>
    public static readonly TimeSpan PersonTestWait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Contact in either direction within the last this long counts as the
    /// other computer returning.
    /// </summary>
    public static readonly TimeSpan AwayGrace = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How many refusals in a row end the session.
    /// </summary>
    public const int RefusalsThatEndTheSession = 3;

    /// <summary>
    /// How many dials in a row the other seat answers with nothing at all
    /// before the caller says so.
    /// </summary>
    public const int UnansweredDialsThatShowNotAnswering = 3;

    /// <summary>
    /// Whether dials of this kind that go unanswered are reported.
    /// </summary>
    public static bool ReportsUnansweredDials(LinkKind link) =>
        link is LinkKind.Ethernet or LinkKind.Wifi;
}
