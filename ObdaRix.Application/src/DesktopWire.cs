/*
 * Translates between the app's desktop-control values and the strings and records of the wire
 * layer, through static, stateless methods that each map one way. Stage presentation maps both
 * ways, with anything that is not picture-in-picture treated as full screen. Captured input events
 * become wire samples one by one, keeping their order, and keyboard modifier flags become a list
 * of tokens.
 */
using System.Collections.Generic;
using System.Linq;
using ObdaRix.Domain;
using ObdaRix.Wire;
using StagePresentation = ObdaRix.Domain.StagePresentation;
using DesktopControlEnd = ObdaRix.Domain.DesktopControlEnd;
using DesktopControlState = ObdaRix.Domain.DesktopControlState;
namespace ObdaRix.Application;

/// Translation between the app's desktop-control values and the wire
/// vocabulary. An unknown state reads as starting, an unknown reason as none.
internal static class DesktopWire
{
    /// <summary>
    /// The order of this table sets the order of the output tokens: Shift plus Command gives
    /// ["shift", "command"] whatever order the flags were set in.
    /// </summary>
    private static readonly (DesktopKeyModifiers Flag, string Token)[] ModifierTokens =
    {
        (DesktopKeyModifiers.Shift, "shift"),
        (DesktopKeyModifiers.Control, "control"),
        (DesktopKeyModifiers.Option, "option"),
        (DesktopKeyModifiers.Command, "command"),
        (DesktopKeyModifiers.CapsLock, "capsLock"),
    };

    /// <summary>
    /// Any presentation other than PictureInPicture, including values added later, is sent as
    /// "fullScreen".
    /// </summary>
    public static StagePresentationRequest Request(StagePresentation presentation) =>
        new(presentation == StagePresentation.PictureInPicture ? "pictureInPicture" : "fullScreen");

    /// <summary>
    /// This is an exact, case-sensitive match, so "fullScreen" and any unknown or differently cased
    /// string all read as FullScreen.
    /// </summary>
    public static StagePresentation Presentation(StagePresentationState state) =>
        state.Presentation == "pictureInPicture" ? StagePresentation.PictureInPicture : StagePresentation.FullScreen;

    /// <summary>
    /// Any state or end reason this side does not know falls back to Off and no end, so new
    /// wire values never throw here.
    /// </summary>
    public static (DesktopControlState State, DesktopControlEnd? Ended) State(Wire.DesktopControlState state) =>
        (
            state.State switch
            {
                "active" => DesktopControlState.Active,
                "needsPermission" => DesktopControlState.NeedsPermission,
                "heldByOther" => DesktopControlState.HeldByOther,
                "locked" => DesktopControlState.Locked,
                _ => DesktopControlState.Off,
            },
            state.Ended switch
            {
                "backToFullScreen" => DesktopControlEnd.BackToFullScreen,
                "declined" => DesktopControlEnd.Declined,
                "lostPermission" => DesktopControlEnd.LostPermission,
                _ => null,
            });

    /// Events out of the capture in the order it saw them.
    public static DesktopInput Input(IReadOnlyList<DesktopInputEvent> events) =>
        new(events.Select(Sample).ToArray());

    /// <summary>
    /// Each sample fills only the fields of its kind, such as Dx and Dy for a move. Scroll is
    /// always tagged with the "line" unit. An event type not listed here throws, which aborts the
    /// whole Input conversion.
    /// </summary>
    private static DesktopSample Sample(DesktopInputEvent input) => input switch
    {
        DesktopInputEvent.Move move => new DesktopSample("move", Dx: move.Dx, Dy: move.Dy),
        DesktopInputEvent.ButtonDown down => new DesktopSample("down", Button: ButtonToken(down.Button)),
        DesktopInputEvent.ButtonUp up => new DesktopSample("up", Button: ButtonToken(up.Button)),
        DesktopInputEvent.Scroll scroll => new DesktopSample("scroll", Unit: "line", Dx: scroll.Dx, Dy: scroll.Dy),
        DesktopInputEvent.KeyDown down => new DesktopSample("keyDown", Usage: down.Usage, Modifiers: Tokens(down.Modifiers)),
        DesktopInputEvent.KeyUp up => new DesktopSample("keyUp", Usage: up.Usage, Modifiers: Tokens(up.Modifiers)),
        _ => throw new ArgumentOutOfRangeException(nameof(input), input, "Not a desktop input event."),
    };

    /// <summary>
    /// Any button outside the four named ones, Forward included, becomes "forward".
    /// </summary>
    private static string ButtonToken(DesktopButton button) => button switch
    {
        DesktopButton.Left => "left",
        DesktopButton.Right => "right",
        DesktopButton.Middle => "middle",
        DesktopButton.Back => "back",
        _ => "forward",
    };

    /// <summary>
    /// None gives null rather than an empty array, so the sample carries no modifiers field. Bits
    /// with no entry in the table produce no token, so a value made only of such bits gives an
    /// empty array.
    /// </summary>
    private static string[]? Tokens(DesktopKeyModifiers modifiers) =>
        modifiers == DesktopKeyModifiers.None
            ? null
            : ModifierTokens.Where(pair => modifiers.HasFlag(pair.Flag)).Select(pair => pair.Token).ToArray();
}
