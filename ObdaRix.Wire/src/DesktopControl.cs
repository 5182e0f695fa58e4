using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace ObdaRix.Wire;

/// <summary>One desktop input event out of those captured on the presented display's desktop,
/// sent host→display over the datagram so it arrives where it is sent rather than
/// accumulating behind the server's motion stream (<c>DCC-120</c>, <c>DES-092</c>).</summary>
/// <param name="Event">What happened; <see cref="DesktopControlEvent"/>.</param>
/// <remarks><para>What the display replays is only the discrete ones: the kind, the relative
/// motion, the scrolling and the key itself. What came from the captured environment is
/// carried so a replay cannot depend on it later — the button take-ups, the modifiers and the
/// key's symbol — and everything else the captured event reported is <b>dropped</b> so a
/// replay cannot act on a state the capturing host knew or believed about buttons, modifiers
/// or the keyboard layout, and every cadence figure that merely describes how the event was
/// delivered is dropped too.</para>
/// <para>The manner of a scroll and the touchpad measurements are not wire fields at all: they
/// arrive as axis quantities and the values derived from them are not transmitted, so the
/// contract cannot carry a derived value that could disagree with its components.</para></remarks>
public sealed partial record DesktopSample(
    string Event,
    string? Button = null,
    string? Unit = null,
    long? Dx = null,
    long? Dy = null,
    string? Phase = null,
    string? Momentum = null,
    long? Usage = null,
    string[]? Modifiers = null) {
  /// <summary>The largest movement one event may carry, in events' own units.</summary>
  /// <remarks>A capturing host delivers a bounded rate, so no honest event comes near this:
  /// the limit exists so that nothing larger is ever handed to the compositor's relative
  /// motion, which adds without saturating and so could carry the pointer over the whole
  /// space from one event.</remarks>
  public const long MaximumDelta = 10_000_000;

  /// <summary>The sample out of one readable event field after another's, naming the field
  /// the code failed on and the sample's place in the array.</summary>
  /// <remarks>The code's failure keeps its own description, since each code's own wording is
  /// the one part of the contract a receiver can quote to a person.</remarks>
  private DesktopSample Carrying(FieldCheck check, string prefix, params string[] carried) {
    // The prefix places every field failure at this sample's position in the array, so a report
    // can name which sample failed.
    var group = check.Carrying(prefix, carried);
    // Event is copied unchanged. Every other field passes through Kept under its wire key, so a
    // renamed property needs its key string changed here too.
    return new DesktopSample(
        Event,
        group.Kept(Button, "button"),
        group.Kept(Unit, "unit"),
        group.Kept(Dx, "dx"),
        group.Kept(Dy, "dy"),
        group.Kept(Phase, "phase"),
        group.Kept(Momentum, "momentum"),
        group.Kept(Usage, "usage"),
        group.Kept(Modifiers, "modifiers"));
  }

  /// <summary>A movement this build acts on: present and within <see cref="MaximumDelta"/>.
  /// Each figure's limit is too large for a coordinate to reach on its own, which is what
  /// makes the shared one here the binding constraint and not this pair's widest range.</summary>
  private static long Delta(long? value, string key, FieldCheck check, string prefix) {
    // The presence check comes first because reading Value of an absent figure throws, and a
    // missing movement must fail as a named field instead.
    FieldCheck.Require(value.HasValue, key, prefix);
    // Both directions share the one bound of plus or minus MaximumDelta. A dx of 25,000,000 is
    // checked against 10,000,000, so no single event can carry the pointer further than that.
    return check.Clamp(value.Value, -MaximumDelta, MaximumDelta, key, prefix);
  }
}

/// <summary>Desktop input captured on the presented display's desktop, recorded against that
/// desktop at capture rather than where it is shown (`DES-093`) — the second instance of the
/// ring rule, applied a second time because the positions a pointer event carries are the
/// coordinates of the desktop it was captured on (`DES-034`). It travels with the other
/// datagrams because it is superseded by its own successor rather than retransmitted, may be
/// reordered and may be lost, and <c>DCC-203</c> refuses what a missing counterpart would
/// make it depend on.</summary>
/// <remarks>The samples arrive in the order they happened, the array being the wire's. A
/// release, a key-up or a translation is never in an undelivered one and the next remains
/// computed from where the pointer is: a lost sample changes where a later replayed one
/// lands, never the state of something a person put down unreleased.</remarks>
public sealed record DesktopInput(DesktopSample[] Samples) : IControlMessage {
  /// <summary>Samples one message may carry. A reporter delivers a bounded rate and forwards
  /// one held at most a fraction of a second, so no honest report comes near it: the limit
  /// bounds one decode's allocation, and a later sample supersedes as many earlier ones as it
  /// carried.</summary>
  public const int MaximumSamples = 64;

  /// <summary>
  /// Kind numbers are fixed per type. Changing this one breaks every peer that still sends 54 for a
  /// batch of samples.
  /// </summary>
  public static ushort Kind => 54;

  /// <summary>The checked form of each sample; an unrecognised event or axis is dropped on
  /// its own rather than ending the report (<c>DCC-171.3</c>).</summary>
  IControlMessage IControlMessage.Checked(FieldCheck check) => this with {
    Samples = check.Skippable(Samples, static (sample, fields, prefix) => sample.Checked(fields, prefix))
  };
}

/// <summary>Asks the presented display for its shown-display mode (the display's client →
/// display local command, `DCC-101`'s wire counterpart). The display applies it through the
/// client to the display window.</summary>
/// <param name="Presentation">A <see cref="StagePresentation"/> value.</param>
public sealed record StagePresentationRequest(string Presentation) : IControlMessage {
  /// <summary>
  /// The request and the state use separate Kind numbers, so a report of the current presentation
  /// is never taken as a command to change it.
  /// </summary>
  public static ushort Kind => 50;

  /// <summary>
  /// The request and the state check against the same StagePresentation.All list with the same
  /// "fullScreen" and "presentation" arguments. A value one side accepts, the other accepts too, so
  /// keep the two calls alike.
  /// </summary>
  IControlMessage IControlMessage.Checked(FieldCheck check) =>
      new StagePresentationRequest(check.Recognised(Presentation, StagePresentation.All,
          "fullScreen", "presentation"));
}

/// <summary>Reports the display window's presentation to the connected host: its currently
/// effective setting and that it supports authenticated display-management commands, after the
/// hello/hello-ack handshake and when it changes (<c>DCC-102</c>).</summary>
/// <param name="Presentation">The effective display-window presentation, a
/// <see cref="StagePresentation"/> value.</param>
public sealed record StagePresentationState(string Presentation) : IControlMessage {
  /// <summary>
  /// This number is kept distinct from the request's 50 so the two records with identical shape
  /// stay apart.
  /// </summary>
  public static ushort Kind => 51;

  /// <summary>
  /// This must match the request's check exactly. If the lists differed, a presentation the display
  /// reports could be refused when the host asks for it back.
  /// </summary>
  IControlMessage IControlMessage.Checked(FieldCheck check) =>
      new StagePresentationState(check.Recognised(Presentation, StagePresentation.All,
          "fullScreen", "presentation"));
}

/// <summary>Asks the presented display to report whether it withdraws desktop grabs while the
/// host's presented display is in use (the display's client → display local command,
/// <c>DCC-108</c>'s wire counterpart).</summary>
public sealed record DesktopControlRequest(bool Active) : IControlMessage {
  /// <summary>
  /// Only a flag travels here, and a bool has no out-of-range value, so this record defines no
  /// Checked of its own.
  /// </summary>
  public static ushort Kind => 52;
}

/// <summary>Reports the desktop-control state and, if it has ended, why, to the presented
/// display and relayed back to the host (<c>DCC-109</c>).</summary>
public sealed record DesktopControlState(string State, string? Ended = null) : IControlMessage {
  /// <summary>
  /// The request is 52 and the state is 53. Keep the pair adjacent and distinct, like the
  /// presentation pair.
  /// </summary>
  public static ushort Kind => 53;

  /// <summary>
  /// The reason an ended state carries only means something once control is off. While it is
  /// active, any Ended value is dropped instead of passed on.
  /// </summary>
  IControlMessage IControlMessage.Checked(FieldCheck check) {
    // "off" is passed with the recognised set for State. The branch below depends on comparing the
    // checked value, not the raw one, against "off".
    var state = check.Recognised(State, DesktopControl.All, "off", "state");
    return state != "off"
        ? new DesktopControlState(state, check.Dropped(Ended, "ended"))
        : new DesktopControlState(state, check.Known(Ended, DesktopControlEnd.All, "ended"));
  }
}
