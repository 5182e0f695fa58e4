using System.Runtime.InteropServices;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input;

// Reads the element that has the keyboard focus as a text field: its bounds, its caret and whether it holds
// a password. Anything other than an editable text control yields nothing.
internal static class FocusedFieldReader
{
    /// <summary>
    /// Returns null when nothing has focus, the focus is not an editable text control, or its
    /// bounds are empty; a missing caret still yields a field.
    /// </summary>
    public static FocusedTextField? Read(IUIAutomation automation)
    {
        using var focused = ComObjects.Take<IUIAutomationElement>(automation.GetFocusedElement());
        var element = focused.Value;
        if (element is null || !IsEditableText(element))
            return null;

        var rectangle = element.CurrentBoundingRectangle();
        // A zero or negative width or height means the control is hidden or collapsed, so it is
        // not reported.
        if (rectangle.Right <= rectangle.Left || rectangle.Bottom <= rectangle.Top)
            return null;

        return new FocusedTextField(
            new DesktopFrame(rectangle.Left, rectangle.Top, rectangle.Right - rectangle.Left,
                rectangle.Bottom - rectangle.Top),
            Caret(element),
            element.CurrentIsPassword());
    }

    // A text control is editable when its value pattern says it is writable; one without a value pattern
    // counts as editable only if it offers the text-edit pattern.
    internal static bool IsEditableText(int controlType, bool? valueIsReadOnly, bool hasTextEdit)
        => IsTextKind(controlType) && (valueIsReadOnly is { } readOnly ? !readOnly : hasTextEdit);

    // The insertion edge of a flat list of (x, y, width, height) spans, as a zero-width frame: the trailing
    // edge of the last span, or the leading edge of the first.
    internal static DesktopFrame? CaretEdge(ReadOnlySpan<double> rectangles, bool trailing)
    {
        // Each span takes four doubles, so a trailing remainder of fewer than four is ignored; for
        // example, ten values give two spans.
        var lines = rectangles.Length / 4;
        if (lines == 0) return null;

        var span = rectangles.Slice(trailing ? (lines - 1) * 4 : 0, 4);
        // A span at x 100, width 8 gives a trailing edge at 108 with the span's own top and
        // height.
        return new DesktopFrame(trailing ? span[0] + span[2] : span[0], span[1], 0, span[3]);
    }

    private static bool IsEditableText(IUIAutomationElement element)
    {
        var controlType = element.CurrentControlType();
        if (!IsTextKind(controlType))
            return false;

        using var values = UIAutomation.Pattern<IUIAutomationValuePattern>(element, UIAutomation.ValuePattern);
        var readOnly = values.Value?.CurrentIsReadOnly();
        // The text-edit pattern is only queried when the control has no value pattern, since a
        // value pattern decides on its own.
        return IsEditableText(controlType, readOnly, readOnly is null && HasTextEdit(element));
    }

    private static bool IsTextKind(int controlType)
        => controlType is UIAutomation.EditControl or UIAutomation.DocumentControl
            or UIAutomation.ComboBoxControl;

    // Only asks whether the text-edit pattern is present; the reference it hands back is released at once.
    private static bool HasTextEdit(IUIAutomationElement element)
    {
        var raw = element.GetCurrentPattern(UIAutomation.TextEditPattern);
        // Released at once because the pattern itself is never used, so nothing else would free
        // the reference.
        if (raw != nint.Zero)
            Marshal.Release(raw);

        return raw != nint.Zero;
    }

    private static DesktopFrame? Caret(IUIAutomationElement element)
    {
        using var caret = CaretRange(element);
        return caret.Value is { } range ? CaretOf(range) : null;
    }

    private static Owned<IUIAutomationTextRange> CaretRange(IUIAutomationElement element)
    {
        // The caret range from TextPattern2 comes first; the first selection range is the fallback
        // for controls without it.
        using (var text2 = UIAutomation.Pattern<IUIAutomationTextPattern2>(element, UIAutomation.TextPattern2))
            if (text2.Value is { } caret)
                return ComObjects.Take<IUIAutomationTextRange>(caret.GetCaretRange(out _));

        using var text = UIAutomation.Pattern<IUIAutomationTextPattern>(element, UIAutomation.TextPattern);
        if (text.Value is null) return default;

        using var selection = ComObjects.Take<IUIAutomationTextRangeArray>(text.Value.GetSelection());
        var ranges = selection.Value;
        // An empty selection array gives no caret rather than an error.
        return ranges is not null && ranges.Length() > 0 ? ComObjects.Take<IUIAutomationTextRange>(ranges.GetElement(0)) : default;
    }

    // A collapsed range has no rectangles of its own, so it is widened by one character: forward, taking the
    // leading edge, or else backward, taking the trailing edge.
    private static DesktopFrame? CaretOf(IUIAutomationTextRange range)
        => CaretEdge(UIAutomation.TakeDoubles(range.GetBoundingRectangles()), trailing: true)
           ?? (range.MoveEndpointByUnit(UIAutomation.EndEndpoint, UIAutomation.CharacterUnit, 1) is 1
                ? CaretEdge(UIAutomation.TakeDoubles(range.GetBoundingRectangles()), trailing: false)
                : range.MoveEndpointByUnit(UIAutomation.StartEndpoint, UIAutomation.CharacterUnit, -1) is (not -1)
                    ? null
                    : CaretEdge(UIAutomation.TakeDoubles(range.GetBoundingRectangles()), trailing: true));
}
