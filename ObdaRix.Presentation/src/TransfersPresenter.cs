using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.Graphics;

namespace ObdaRix.Presentation;

// Drives the transfers window: keeps its list current and opens or closes it as transfers come and go.
internal sealed class TransfersPresenter : IDisposable
{
    // Remembers where the transfers window was put, so the next one appears there instead of in the
    // corner - both within a run and once the app has been opened again.
    private static readonly SettingKey<string> Origin = new("transfers.windowOrigin", "");

    private readonly ISettingsStore settings;
    private readonly Action<TransfersWindowTrigger> appeared;
    private readonly Action<bool> offered;
    private readonly Action closedByPerson;
    private readonly TransfersViewModel model;
    private TransfersWindow? window;

    public TransfersPresenter(Words words, ISettingsStore settings, Action<TransfersWindowTrigger> appeared,
        Action<bool> offered, Action<int> cancel, Action<int> clear, Action<int, bool> prioritize,
        Action closedByPerson)
    {
        this.settings = settings;
        this.appeared = appeared;
        this.offered = offered;
        this.closedByPerson = closedByPerson;
        model = new TransfersViewModel(words, cancel, clear, prioritize);
    }

    public void Show(IReadOnlyList<FileTransferRow> rows, bool opensOnItsOwn)
    {
        model.Show(rows);
        // Tells the caller whether there is anything to offer, before the window is opened or
        // closed.
        offered(rows.Count > 0);
        if (rows.Count == 0) { Close(); return; }
        // Only opens on its own when none is open yet, and then without taking focus.
        if (opensOnItsOwn && window is null) Open(activates: false);
    }

    public void Open(bool activates = true)
    {
        // The trigger follows activation: an activating open is Directed, a quiet one Automatic.
        if (window is null) { window = Make(); appeared(activates ? TransfersWindowTrigger.Menu : TransfersWindowTrigger.Automatic); window.AppWindow.Show(activates); }
        if (activates) window.Activate();
    }

    public void Dispose() => Close();

    private TransfersWindow Make()
    {
        var opened = new TransfersWindow(model, StoredOrigin());
        // Stored as "x,y", for example "120,-40"; negative values come from screens left of or
        // above the main one.
        opened.Moved += origin => settings.Write(Origin, $"{origin.X.ToString()},{origin.Y.ToString()}");
        // Only a close by the person is reported; closes made here go through CloseQuietly.
        opened.ClosedByPerson += () => { window = null; closedByPerson(); };
        return opened;
    }

    private PointInt32? StoredOrigin()
    {
        var parts = settings.Read(Origin).Split(',');
        // Anything but exactly two integers, including the empty default, gives null and the
        // window's own placement.
        return parts is [var x, var y] && int.TryParse(x, out var left) && int.TryParse(y, out var top) ? new PointInt32(left, top) : null;
    }

    private void Close() { var close = window; window = null; close?.CloseQuietly(); }
}
