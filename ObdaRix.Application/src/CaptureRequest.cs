/*
 * Bundles a capture action with a frozen desktop; Screen stays null unless given.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed record CaptureRequest(
    CaptureAction Action,
    FrozenDesktop Desktop,
    nint? Screen = null);
