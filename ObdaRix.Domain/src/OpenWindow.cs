namespace ObdaRix.Domain;

/// <summary>
/// A real window as measured. Which file and title a handle is only comes back from
/// Win32: saving the handle itself would name a window from last session, almost
/// always a different window this session, and every later action with it would act
/// on the wrong one.
/// </summary>
public sealed record OpenWindow(
    nint Handle,
    SavedApp App,
    string Title,
    Guid? Desktop,
    bool IsOnCurrentDesktop,
    bool IsMinimised,
    bool IsMaximised,
    DesktopRect NormalFrame);
