/*
 * Carries the sharing controls' flags; None turns every flag off.
 */
namespace ObdaRix.Presentation;

public sealed record ShareView(bool ShowsButton, bool ShowsAsk, bool IsSending, bool IsShared, string? Failure)
{
    public static readonly ShareView None = new(false, false, false, false, "");
}
