using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The outcome of one desktop change attempt: which way the change went and
/// its error code.
/// </summary>
public readonly record struct DesktopAttempt(
    DesktopChangeWay Way,
    int Error,
    bool Unread = false,
    bool Pathless = false);
