namespace ObdaRix.Domain;

/// <summary>
/// One window in a workspace, as a fraction of where it sat rather than a pixel count.
/// A fraction of the room holds on any screen a machine happens to be plugged into,
/// so the layout outlives the session it was saved in.
/// </summary>
public sealed record SavedWindow(SavedApp App, string Title, SavedScreen Screen, UnitRect Frame, SavedWindowState State);
