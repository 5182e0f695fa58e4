using System.Net;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>Where a display is reachable: the interface that reached it and the address there.</summary>
public sealed record DisplayEndpoint(LinkInterfaceId Interface, IPEndPoint Address);
