/*
 * Closed hierarchy of transfer states: four data-free states have shared static instances, while
 * Failed carries a reason.
 */
namespace ObdaRix.Domain;

public abstract record FileTransferState
{
  /// <summary>
  /// The private constructor lets only the nested records derive, so the set of states is fixed.
  /// </summary>
  private FileTransferState() { }

  public static readonly FileTransferState Moving = new MovingState();
  public static readonly FileTransferState Queued = new QueuedState();
  public static readonly FileTransferState Paused = new PausedState();
  public static readonly FileTransferState WaitingForDisplay = new WaitingForDisplayState();

  public sealed record MovingState : FileTransferState;

  public sealed record QueuedState : FileTransferState;

  public sealed record PausedState : FileTransferState;

  public sealed record WaitingForDisplayState : FileTransferState;

  public sealed record Failed(FileTransferFailure Reason) : FileTransferState;
}
