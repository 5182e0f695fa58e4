namespace ObdaRix.Presentation;

using System;
using System.Collections.Specialized;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;

/// <summary>
/// The window that lists the transfers in progress. It grows with its rows
/// until a fixed number of them are visible and scrolls after that. It is
/// placed at a chosen point when that lies on a display, and otherwise in
/// the bottom-right corner of the work area.
/// </summary>
public sealed partial class TransfersWindow : Window
{
    private const int Width = 520;
    private const int RowHeight = 72;
    private const int ListPadding = 16;
    private const int VisibleRows = 5;

    private readonly Windows.Graphics.PointInt32? origin;

    private bool isClosedByCode;
    private bool isPlaced;
    private Windows.Graphics.PointInt32 placedAt;

    /// <summary>
    /// Creates the window, keeps it from being resized, maximised or
    /// minimised, and places it once its content has loaded.
    /// </summary>
    public TransfersWindow(TransfersViewModel viewModel, Windows.Graphics.PointInt32? origin)
    {
        ViewModel = viewModel;
        this.origin = origin;
        InitializeComponent();

        WindowSetup.Prepare(this, Bindings, viewModel.Title, Width, HeightFor(viewModel.Rows.Count));

        var presenter = (OverlappedPresenter)AppWindow.Presenter;
        presenter.IsResizable = false;
        presenter.IsMaximizable = false;
        presenter.IsMinimizable = false;

        viewModel.Rows.CollectionChanged += OnRowsChanged;
        AppWindow.Closing += OnClosing;
        // Detaching on close stops row changes from resizing a window that has closed.
        WindowSetup.WhenClosed(this, () =>
        {
            viewModel.Rows.CollectionChanged -= OnRowsChanged;
            AppWindow.Closing -= OnClosing;
        });

        // The rasterization scale is only known once the content has loaded.
        ((FrameworkElement)Content)
            .Loaded += (_, _) => Place();
    }

    /// <summary>
    /// Raised with the window's position when the person has moved it away
    /// from where it was placed.
    /// </summary>
    public event Action<Windows.Graphics.PointInt32>? Moved;

    /// <summary>
    /// Raised when the person closes the window, never when it is closed by
    /// code.
    /// </summary>
    public event Action? ClosedByPerson;

    /// <summary>
    /// The rows the window shows.
    /// </summary>
    public TransfersViewModel ViewModel { get; }

    /// <summary>
    /// Closes the window without announcing that the person closed it,
    /// still reporting where it was moved to.
    /// </summary>
    public void CloseQuietly()
    {
        // This is set before Close so that OnClosing does not announce a close by the person. The
        // move is reported here because OnClosing then skips it.
        isClosedByCode = true;
        ReportMove();
        Close();
    }

    /// <summary>
    /// The height that fits a number of rows. A fixed number of rows are
    /// visible at once; the rest are a scroll away.
    /// </summary>
    private static int HeightFor(int rows)
    {
        // An empty list still gets the height of one row: 0 rows give 72 + 16 = 88, and 8 rows are
        // capped at 5 × 72 + 16 = 376.
        var visible = Math.Max(1, Math.Min(rows, VisibleRows));

        return (visible * RowHeight) + ListPadding;
    }

    /// <summary>
    /// Adjusts the size as rows come and go.
    /// </summary>
    private void OnRowsChanged(object? sender, NotifyCollectionChangedEventArgs args)
    {
        // Before the content has loaded, the Loaded handler places the window for the rows there
        // are by then.
        if (isPlaced)
        {
            Place();
        }
    }

    /// <summary>
    /// Sizes the window for its rows and, the first time, moves it to its
    /// origin or to the bottom-right corner of the work area.
    /// </summary>
    private void Place()
    {
        // Sizes are in effective pixels and AppWindow takes physical ones. At scale 1.5 the width
        // of 520 becomes 780.
        var scale = ((FrameworkElement)Content).XamlRoot.RasterizationScale;
        var size = new Windows.Graphics.SizeInt32(
            (int)(Width * scale),
            (int)(HeightFor(ViewModel.Rows.Count) * scale));

        if (!isPlaced)
        {
            // The size must be set before moving, because the bottom-right position below is
            // worked out from AppWindow.Size.
            AppWindow.ResizeClient(size);

            var area = DisplayArea.GetFromWindowId(
                AppWindow.Id,
                DisplayAreaFallback.Primary).WorkArea;
            // The gap from the work area's edges grows with the scale, as the sizes do.
            var margin = (int)(24 * scale);

            // The remembered point is used only when it lies on a display that is connected now.
            // Otherwise the window goes to the corner, so it never opens off screen.
            AppWindow.Move(origin is { } chosen
                && DisplayArea.GetFromPoint(chosen, DisplayAreaFallback.None) is not null
                    ? chosen
                    : new Windows.Graphics.PointInt32(
                        area.X + area.Width - AppWindow.Size.Width - margin,
                        area.Y + area.Height - AppWindow.Size.Height - margin));

            isPlaced = true;
            // This is taken after the move, so only a later move by the person differs from it.
            placedAt = AppWindow.Position;

            return;
        }

        // After the first placement only the size follows the rows, and the window keeps wherever
        // the person moved it.
        AppWindow.ResizeClient(size);
    }

    private void OnClosing(AppWindow sender, AppWindowClosingEventArgs args)
    {
        if (!isClosedByCode)
        {
            ReportMove();
            ClosedByPerson?.Invoke();
        }
    }

    private void ReportMove()
    {
        // Nothing is reported before the first placement, or when the window still stands where it
        // was put.
        if (isPlaced && AppWindow.Position != placedAt)
        {
            Moved?.Invoke(AppWindow.Position);
        }
    }
}
