using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A single thing that happened, reduced to the fields we are willing to count.
///
/// The fields are the privacy contract: each one is a bucket or a kind, never free content.
/// </summary>
public abstract partial record AnalyticsEvent
{
    /// <summary>Finished the guide. <paramref name="OpensAtLogin"/> is the only question it asked.</summary>
    public sealed record OnboardingFinished(bool OpensAtLogin) : AnalyticsEvent;

    /// <summary>Plugged a display in.</summary>
    public sealed record DisplayAdded : AnalyticsEvent;

    /// <summary>
    /// A display came up and the programme placed itself on it.
    /// </summary>
    /// <param name="After">
    /// Time from the press to the display reporting itself up.
    /// </param>
    public sealed record DisplayFound(LinkKind Link, WaitBucket After) : AnalyticsEvent;

    /// <summary>The viewer's first frame arrived. This is the event "a computer started" counts.</summary>
    /// <param name="TimeToPicture">
    /// What the person waited.
    /// </param>
    public sealed record ComputerSessionStarted(
        LinkKind Link, QualityLevel Quality,
        WaitBucket TimeToPicture, PeerCountBucket ConnectedDisplays,
        bool Encrypted, AnalyticsEncoding Encoding) : AnalyticsEvent;

    /// <summary>The picture is still streaming: reported at each activity interval of the computer session.</summary>
    public sealed record ComputerSessionActive(
        LinkKind Link, QualityLevel Quality,
        SessionLengthBucket Length, bool Encrypted) : AnalyticsEvent;

    /// <summary>The console screen was shown.</summary>
    /// <remarks>
    /// Length is how long the console was showing.
    /// </remarks>
    public sealed record ConsoleScreenShown(SessionLengthBucket Length) : AnalyticsEvent;

    /// <summary>
    /// The console screen failed, with its cause.
    /// </summary>
    public sealed record ConsoleScreenFailed(ConsoleFailureCause Cause) : AnalyticsEvent;

#if false // declared in AnalyticsEvent.Failures.cs
    /// <summary>
    /// A session begin that could not reach the stream.
    /// </summary>
    /// <remarks>
    /// <see cref="SessionFailure"/> says what failed, and the link says on which kind of connection.
    /// </remarks>
    public sealed partial record ComputerSessionStartFailed : AnalyticsEvent
    {
        /// <summary>
        /// Only the failure kind and the link kind are kept, so a failed start never carries an
        /// address, message or other free text.
        /// </summary>
        public ComputerSessionStartFailed(SessionFailure Failure, LinkKind Link)
        {
            // These assignments set the members declared in the other part of this partial record;
            // a constructor added there must not also assign them.
            this.Failure = Failure;
            // Link uses the same bucket as the started event, so failures can be set against
            // starts for each kind of connection.
            this.Link = Link;
        }
    }
#endif
}
