/*
 * Immutable snapshot of one transfer's progress and state, plus init-only flags and a
 * prioritization check.
 */
namespace ObdaRix.Domain;

public sealed record FileTransferRow(
  int Id,
  InstallationId Display,
  string DisplayName,
  FileTransferDirection Direction,
  string Name,
  bool IsFolder,
  ByteCount Done,
  ByteCount Total,
  ByteCount? Speed,
  FileTransferState State,
  bool IsCancellable)
{
  public bool IsPrioritized { get; init; } = false;
  public bool IsSlowedForPicture { get; init; } = false;

  /// <summary>
  /// Matches on the state's runtime type, so Failed and WaitingForDisplay transfers return false.
  /// </summary>
  public bool MayPrioritize => State is FileTransferState.MovingState or FileTransferState.PausedState or FileTransferState.QueuedState;
}
