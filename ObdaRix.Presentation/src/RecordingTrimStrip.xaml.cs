/*
 * Lets the user trim a recording and move a playhead along a strip, mapping times to x positions
 * through a RecordingTimeline. It lays out a track, the kept span between a start and an end knob,
 * and a playhead knob. A pointer press hit-tests these parts, captures the pointer and drags one
 * part. Arrow keys and automation requests from each knob go through the same Move path. Start or
 * end moves raise RangeChanged only when the range really changes, and playhead moves raise
 * Seeked. The timeline is only created in Prepare, so Prepare has to run before pointer input or
 * Playhead writes.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Automation.Provider;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Domain;
using ObdaRix.Text;
using System.Globalization;
using UI = global::Windows.UI;

namespace ObdaRix.Presentation;

public sealed partial class RecordingTrimStrip : UserControl
{
    private const double HandleSide = 18;
    /// <summary>
    /// Hit tolerance in pixels around the knobs, passed to timeline.Hit.
    /// </summary>
    private const double Reach = 11;
    private const double TrackThickness = 4;
    /// <summary>
    /// Vertical space between the floating time label and the top edge of the control.
    /// </summary>
    private const double LabelGap = 4.0;

    private RecordingTimeline timeline;
    /// <summary>
    /// Minimum clip length that WithStart and WithEnd keep between start and end.
    /// </summary>
    private TimeSpan shortest;
    private ClipRange range;
    private TimeSpan playhead;
    /// <summary>
    /// Part being dragged, or null when no drag is active; it also decides which time ShowTime
    /// displays.
    /// </summary>
    private TimelinePart? dragging;
    /// <summary>
    /// Tracked so that a finished drag keeps the time label only while the pointer is still over
    /// the strip.
    /// </summary>
    private bool isPointerOver;

    public RecordingTrimStrip()
    {
        InitializeComponent();
        // A new width changes the time-to-pixel mapping, so every element is placed again.
        SizeChanged += (_, args) => { timeline.Width = args.NewSize.Width; Arrange(); };
        PointerEntered += (_, _) => isPointerOver = true;
        PointerExited += OnPointerExited;
        PointerPressed += OnPointerPressed;
        PointerMoved += OnPointerMoved;
        PointerReleased += (_, args) => EndDrag(args.Pointer);
        // Capture is already gone here, so null is passed and no release is attempted.
        PointerCaptureLost += (_, _) => EndDrag(null);
        // Knob key and automation requests share Move with dragging, so they get the same clamping
        // and events.
        StartKnob.Requested += time => Move(TimelinePart.Start, time);
        EndKnob.Requested += time => Move(TimelinePart.End, time);
        PlayheadKnob.Requested += time => Move(TimelinePart.Playhead, time);
    }

    public event Action<ClipRange, TimelinePart>? RangeChanged;
    public event Action<TimeSpan>? Seeked;

    public ClipRange Range => range;

    public TimeSpan Playhead
    {
        get => playhead;
        set
        {
            // Clamped to zero through Duration; with a 30 s duration, 45 s becomes 30 s. Setting
            // this property never raises Seeked; only Move does.
            playhead = Clamp(value);
            PlayheadKnob.Value = playhead;
            Arrange();
        }
    }

    public void Prepare(RecordingText text, TimeSpan duration, TimeSpan shortest)
    {
        this.shortest = shortest;
        // Half a handle of padding at each end keeps a knob at time zero or at the full duration
        // inside the control.
        timeline = new RecordingTimeline(duration, ActualWidth, HandleSide / 2);
        range = ClipRange.Whole(duration);
        playhead = TimeSpan.Zero;
        foreach (var entry in new[]
                 {
                     (StartKnob, text.TrimStart, range.Start),
                     (EndKnob, text.TrimEnd, range.End),
                     (PlayheadKnob, text.Playhead, playhead)
                 })
        {
            var knob = entry.Item1;
            var name = entry.Item2;
            var value = entry.Item3;
            AutomationProperties.SetName(knob, name);
            knob.Maximum = duration;
            knob.Value = value;
        }
        Arrange();
    }

    private void OnPointerPressed(object sender, PointerRoutedEventArgs args)
    {
        var point = args.GetCurrentPoint(this);
        // Other buttons are ignored and left unhandled.
        if (!point.Properties.IsLeftButtonPressed) return;
        args.Handled = true;
        var x = point.Position.X;
        var hit = timeline.Hit(x, range, playhead, Reach);
        // A press on bare track becomes a playhead drag, so the playhead jumps to the click and
        // then follows the pointer.
        dragging = hit == TimelinePart.Track ? TimelinePart.Playhead : hit;
        CapturePointer(args.Pointer);
        // Focusing the knob lets the arrow keys keep adjusting the part that was grabbed.
        Knob(dragging.Value).Focus(FocusState.Pointer);
        // Start and end are not moved on the press itself, so grabbing a handle slightly
        // off-centre does not make it jump.
        if (dragging == TimelinePart.Playhead) Move(TimelinePart.Playhead, timeline.Time(x));
        ShowTime(x);
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs args)
    {
        var x = args.GetCurrentPoint(this).Position.X;
        // Without a drag, moving the pointer only updates the hover time label.
        if (dragging is { } part) Move(part, timeline.Time(x));
        ShowTime(x);
    }

    private void OnPointerExited(object sender, PointerRoutedEventArgs args)
    {
        isPointerOver = false;
        // During a drag the label stays; EndDrag hides it once the drag is over.
        if (dragging is null) TimeLabel.Visibility = Visibility.Collapsed;
    }

    private void EndDrag(Pointer? pointer)
    {
        if (dragging is null) return;
        dragging = null;
        if (pointer is not null) ReleasePointerCapture(pointer);
        if (!isPointerOver) TimeLabel.Visibility = Visibility.Collapsed;
    }

    private void Move(TimelinePart part, TimeSpan time)
    {
        if (part == TimelinePart.Playhead)
        {
            // The setter clamps the time, so Seeked receives the clamped value.
            Playhead = time;
            Seeked?.Invoke(playhead);
            return;
        }
        var selected = part == TimelinePart.Start
            ? timeline.WithStart(range, time, shortest)
            : timeline.WithEnd(range, time, shortest);
        // A request that produces the same range, such as dragging past a limit, raises no event
        // and triggers no relayout.
        if (selected == range) return;
        range = selected;
        StartKnob.Value = range.Start;
        EndKnob.Value = range.End;
        Arrange();
        RangeChanged?.Invoke(range, part);
    }

    private void ShowTime(double x)
    {
        // While dragging, the label shows the dragged part's value after clamping, not the raw
        // pointer time.
        var time = dragging switch
        {
            TimelinePart.Start => range.Start,
            TimelinePart.End => range.End,
            TimelinePart.Playhead => playhead,
            _ => timeline.Time(x)
        };
        TimeText.Text = RecordingText.Clock(time);
        TimeLabel.Visibility = Visibility.Visible;
        // Measuring with unbounded space gives the label's natural size before layout has run.
        TimeLabel.Measure(new global::Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = TimeLabel.DesiredSize;
        var target = dragging is null ? x : timeline.X(time);
        // The label is centred on its target and kept inside the control. With a width of 200, a
        // label 40 wide and a target of 10, it sits at 0 instead of -10. Math.Max keeps the limit
        // at 0 when the label is wider than the control.
        Canvas.SetLeft(TimeLabel, Math.Clamp(target - size.Width / 2, 0, Math.Max(0, ActualWidth - size.Width)));
        Canvas.SetTop(TimeLabel, -size.Height - LabelGap);
    }

    private void Arrange()
    {
        var middle = ActualHeight / 2;
        var start = timeline.X(range.Start);
        var end = timeline.X(range.End);
        // The track spans from the x position of time zero to that of the full duration.
        Place(Track, timeline.X(TimeSpan.Zero), middle - TrackThickness / 2);
        Track.Width = Math.Max(0, timeline.X(timeline.Duration) - timeline.X(TimeSpan.Zero));
        Place(Kept, start, middle - TrackThickness / 2);
        Kept.Width = Math.Max(0, end - start);
        // Knobs are centred on their time's x position and on the vertical middle.
        Place(StartKnob, start - HandleSide / 2, middle - HandleSide / 2);
        Place(EndKnob, end - HandleSide / 2, middle - HandleSide / 2);
        Place(PlayheadKnob,
            timeline.X(playhead) - PlayheadKnob.Width / 2,
            middle - PlayheadKnob.Height / 2);
    }

    private TimelineKnob Knob(TimelinePart part) => part switch
    {
        TimelinePart.Start => StartKnob,
        TimelinePart.End => EndKnob,
        _ => PlayheadKnob
    };

    private TimeSpan Clamp(TimeSpan time) => time < TimeSpan.Zero
        ? TimeSpan.Zero
        : time > timeline.Duration ? timeline.Duration : time;

    private static void Place(UIElement element, double x, double y)
    {
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
    }
}

public sealed partial class TimelineKnob : ContentControl
{
    /// <summary>
    /// Current time shown by the knob, written by the strip after it has accepted a move.
    /// </summary>
    private TimeSpan value;

    public TimelineKnob()
    {
        IsTabStop = true;
        UseSystemFocusVisuals = true;
    }

    public event Action<TimeSpan>? Requested;

    /// <summary>
    /// Only reported to automation as the range maximum; Value is not limited by it.
    /// </summary>
    public TimeSpan Maximum { get; set; }

    public TimeSpan Value
    {
        get => value;
        set
        {
            // Unchanged values raise nothing. When no automation peer exists, the notification is
            // skipped.
            if (this.value == value) return;
            var old = this.value;
            this.value = value;
            FrameworkElementAutomationPeer.FromElement(this)?.RaisePropertyChangedEvent(
                RangeValuePatternIdentifiers.ValueProperty,
                old.TotalSeconds,
                value.TotalSeconds);
        }
    }

    /// <summary>
    /// One arrow key press moves one second; automation uses the same step for both small and large
    /// changes.
    /// </summary>
    public static TimeSpan Step => TimeSpan.FromSeconds(1);

    protected override AutomationPeer OnCreateAutomationPeer() => new KnobPeer(this);

    protected override void OnKeyDown(KeyRoutedEventArgs args)
    {
        var direction = args.Key switch
        {
            global::Windows.System.VirtualKey.Left or global::Windows.System.VirtualKey.Down => -1,
            global::Windows.System.VirtualKey.Right or global::Windows.System.VirtualKey.Up => 1,
            _ => 0
        };
        if (direction == 0)
        {
            base.OnKeyDown(args);
            return;
        }
        args.Handled = true;
        // The knob does not change its own value. With Value at 5 s, Left requests 4 s, and the
        // strip writes back whatever it accepts.
        Requested?.Invoke(value + direction * Step);
    }

    /// <summary>
    /// Presents the knob to assistive technology as a slider, with a numeric value in seconds and a
    /// clock-formatted text value.
    /// </summary>
    private sealed class KnobPeer : FrameworkElementAutomationPeer, IRangeValueProvider, IValueProvider
    {
        private readonly TimelineKnob owner;

        public KnobPeer(TimelineKnob owner) : base(owner) { this.owner = owner; }

        public double Value => owner.Value.TotalSeconds;

        string IValueProvider.Value => RecordingText.Clock(owner.Value);

        public double Minimum => 0;

        public double Maximum => owner.Maximum.TotalSeconds;

        public double SmallChange => Step.TotalSeconds;

        public double LargeChange => Step.TotalSeconds;

        public bool IsReadOnly => false;

        /// <summary>
        /// Automation writes only request a value; the strip applies clamping before Value changes.
        /// </summary>
        public void SetValue(double seconds) => owner.Requested?.Invoke(TimeSpan.FromSeconds(seconds));

        void IValueProvider.SetValue(string value)
        {
            // Accepts "m:ss" or "h:mm:ss", so "1:05" requests 65 s; text that does not parse is
            // ignored.
            if (TimeSpan.TryParseExact(
                    value,
                    ["m\\:ss", "h\\:mm\\:ss"],
                    CultureInfo.InvariantCulture,
                    out var time))
                owner.Requested?.Invoke(time);
        }

        protected override object GetPatternCore(PatternInterface pattern) =>
            pattern is PatternInterface.RangeValue or PatternInterface.Value ? this : base.GetPatternCore(pattern);

        protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Slider;

        protected override string GetClassNameCore() => nameof(TimelineKnob);
    }
}
