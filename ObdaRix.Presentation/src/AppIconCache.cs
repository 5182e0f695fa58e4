using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// Each icon this display meets, read once: an icon is read from disk or
/// exchanged with another computer, and both take longer than a list takes, so
/// every list that needs it waits for the same answer.
internal sealed class AppIconCache(Func<SavedApp, int, StillPicture?> read)
{
    /// Read at three pixels for every logical one a list draws, so that the
    /// resizing every display does to a list it did not read with leaves the
    /// icon as seen as one that was read at that size.
    private const int Oversample = 3;

    /// By application and size: an application's icon is read at the size the
    /// list draws it, and different lists draw each at their own. Keeps what
    /// each read or is reading, icon or none.
    private readonly Dictionary<(string Application, double Size), Task<StillPicture?>> reads = [];

    public AppIcon Icon(SavedApp app, int size) =>
        Load(new AppIcon(app.Name, size), app);

    /// Shows the icon of the given application. Two lists show their icons in
    /// the same moment: the first to meet one reads it, and the second shows
    /// what the first made available.
    public T Load<T>(T icon, SavedApp app) where T : AppIcon
    {
        // Applications without an AppUserModelId are keyed by their executable path, and the same
        // application at two sizes gets two reads.
        var key = (app.AppUserModelId ?? app.ExePath, icon.Dip);
        if (!reads.TryGetValue(key, out var pending))
        {
            // For example a 16 DIP icon is read at 48 pixels; a fractional Dip is truncated before
            // multiplying.
            var pixels = (int)icon.Dip * Oversample;
            // The task is stored before it finishes, so a second list asking in the meantime
            // awaits this same read instead of starting another; a read that returned null is kept
            // too and never retried.
            pending = reads[key] = Task.Run(() => read(app, pixels));
        }
        // Loaded is replaced on every call, so it finishes with the latest read this icon was
        // given.
        icon.Loaded = Show(icon, pending);
        return icon;
    }

    private static async Task Show(AppIcon icon, Task<StillPicture?> answer)
    {
        var picture = await answer;
        icon.Show(picture);
    }
}
