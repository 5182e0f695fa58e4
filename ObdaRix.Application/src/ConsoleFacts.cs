namespace ObdaRix.Application;

/// <summary>Receiver console as the OS process watching it reports it.</summary>
/// <param name="Session">Console session, if any.</param>
/// <param name="IsLocked">Whether the console is locked.</param>
/// <param name="UserSid">Security identifier of the console user.</param>
/// <param name="LogonTime">When the console user logged on.</param>
public readonly record struct ConsoleFacts(uint? Session, bool IsLocked, string UserSid, DateTimeOffset LogonTime);
