namespace ObdaRix.Application;

using System.Net;

/// <summary>Endpoints and security settings used to connect to a display.</summary>
public sealed record SessionDial(IPEndPoint IPv6, IPEndPoint IPv4, SealMode Seal, ConnectionIdentity PinnedIdentity, bool ShowsSecureScreens);
