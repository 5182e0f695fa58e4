/*
 * Enumerations for a display's state: file sharing, sleep and wake, file transfers, sound
 * availability, presentation, update needs, and its tools as flags that can be combined.
 */
namespace ObdaRix.Domain;

public enum DisplayFilesState
{
    NotConnected,
    DisplayNeedsUpdate,
    NotShared,
    AwaitingApproval,
    Denied,
    IdentityChanged,
    Available,
    Failed,
}

public enum DisplaySleepCause { ComputerAsleep, ComputerShutDown }

[System.Flags]
public enum DisplayTools
{
    None = 0,
    PictureInPicture = 1,
    DesktopControl = 2,
    Files = 4,
    /// <summary>
    /// Desktop is 3, the union of PictureInPicture and DesktopControl, so it has no bit of its own
    /// and leaves out Files.
    /// </summary>
    Desktop = 3,
}

public enum DisplayWakeOutcome { KeptConnection, Reconnected, NoAnswer }

public enum FileTransferDirection { Upload, Download }

public enum FileTransferFailure { Disconnected, NoSpace, TooLarge, Denied, Changed, Other }

public enum NotificationAreaAccessory { Spinner, AttentionBadge }

public enum SoundUnavailableReason { DisplayNeedsUpdate, DisplayCannotPlay, Failed, PcHasNoOutput }

public enum StagePresentation { FullScreen, PictureInPicture }

public enum UpdateRequirement { Peer, ThisComputer }
