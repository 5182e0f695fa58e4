using System.Net;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One display this computer can reach. It holds the link it is reached over, its IPv6 and IPv4
/// endpoints, whether it is a touch display and whether it offers keyboard and mouse.
/// </summary>
public sealed record DisplayRoute(LinkInterface Interface, IPEndPoint IPv6, IPEndPoint IPv4, bool IsTouchDisplay, bool OffersKeyboardMouse = false);
