/*
 * Records how a connection closed: its reason, and whether it was refused.
 */
namespace ObdaRix.Application;

/// <summary>
/// WasRefused stays false unless a caller sets it.
/// </summary>
public sealed record ConnectionClose(ConnectionCloseReason Reason, bool WasRefused = false);
