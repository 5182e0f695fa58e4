using System;
using System.Linq;

namespace ObdaRix.Domain;
/// <summary>
/// What is happening with a <c>FileTransfer</c> right now.
/// This type is data only. Its behaviour is the inline <c>return phase switch</c> in the store
/// component, which has to live next to the lane bookkeeping it reads.
/// This type decides the classification that the switch then maps onto behaviour.
/// The not-live cases are the same in every use, so match on these and never re-type them.
/// </summary>
public abstract record FileTransferPhase {
	/// <summary>
	/// These are shared instances. Records compare by value, though, so a fresh new MovingPhase()
	/// still equals Moving, and either form matches in a switch.
	/// </summary>
	public static readonly FileTransferPhase Moving = new MovingPhase();
	public static readonly FileTransferPhase Queued = new QueuedPhase();
	public static readonly FileTransferPhase Paused = new PausedPhase();
	public static readonly FileTransferPhase WaitingForDisplay = new WaitingForDisplayPhase();
	public static readonly FileTransferPhase Done = new DonePhase();
	public static readonly FileTransferPhase Cancelled = new CancelledPhase();

	/// <summary>
	/// How long the head's answer may stay silent before the transfer counts as
	/// waiting on a display that isn't there. It is TEN seconds because the real answer is
	/// almost always a prompt REFUSAL, whose UploadError arrives one round trip after the
	/// StartUpload. A longer patience would only hold up that refusal.
	/// </summary>
	public static readonly TimeSpan ReplyPatience = TimeSpan.FromSeconds( 10 );

	/// <summary>
	/// The private constructor means only the cases nested here can derive from this type, so the
	/// set of phases stays closed and a switch over them can list every case.
	/// </summary>
	private FileTransferPhase() {
	}

	/// <summary>
	/// The phase function: what a 1s tick is allowed to say about a transfer. An answered
	/// transfer gets one of the live phases: Queued, Moving or Paused. An un-answered one is
	/// WaitingForDisplay either way, because there is no pause or queue while the head has
	/// not been heard from yet.
	/// </summary>
	public static FileTransferPhase Running( bool isAnswered, bool isQueued, bool mayMove ) =>
		isAnswered
			? isQueued
				? Queued
				: mayMove
					? Moving
					: Paused
			: WaitingForDisplay;

	/// <summary>
	/// Whether the head's reply has landed, as the single bool that <see cref="Phase"/> needs.
	/// A transfer counts as answered when there is no oldest wait at all, or when the silence
	/// has not yet exhausted <see cref="ReplyPatience"/>. It also counts as answered when a
	/// fresh head-stamped time arrived after the wait began. <c>now</c> is the tick's own
	/// clock.
	/// </summary>
	public static bool IsAnswered( MonotonicInstant? oldestWait, MonotonicInstant? heardAt, MonotonicInstant now ) =>
		oldestWait is not MonotonicInstant since || now - since < ReplyPatience || heardAt > since;

	// There is one tiny class per case instead of one class carrying the reason as a string.
	// A new failure means another such case, plus a case in the store's one switch.
	public sealed record MovingPhase : FileTransferPhase;
	/// <summary>
	/// The cases have no fields, so any two instances of the same case compare equal.
	/// </summary>
	public sealed record QueuedPhase : FileTransferPhase;
	public sealed record PausedPhase : FileTransferPhase;
	public sealed record WaitingForDisplayPhase : FileTransferPhase;
	public sealed record DonePhase : FileTransferPhase;
	public sealed record CancelledPhase : FileTransferPhase;
	/// <summary>
	/// Failed is the only case without a shared instance because it carries a Reason. Two Failed
	/// phases are equal only when their reasons are equal, so a change of reason alone counts as a
	/// new sample.
	/// </summary>
	public sealed record Failed( FileTransferFailure Reason ) : FileTransferPhase;

	/// <summary>
	/// The one line that decides whether the transfer is over, written once.
	/// Paused and Queued are NOT over: the session lives on and sends again next tick.
	/// </summary>
	public bool HasEnded => this is DonePhase || this is CancelledPhase || this is Failed;
}
