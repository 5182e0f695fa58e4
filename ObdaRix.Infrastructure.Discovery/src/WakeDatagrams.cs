using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Sends a wake datagram as an IPv4 broadcast out of every interface that is up, since a sleeping
/// display answers no address of its own.
/// </summary>
public sealed class WakeDatagrams : IWakePacketSender
{
    /// <summary>The number of interfaces the datagram could not leave on; 0 when it left on all of them.</summary>
    public int Send(byte[] datagram, int port)
    {
        var failures = 0;
        foreach (var address in Sources())
        {
            try
            {
                // Bound to the interface's own address, the limited broadcast leaves on that interface.
                using var socket = new UdpClient(new IPEndPoint(address, 0)) { EnableBroadcast = true };
                socket.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Broadcast, port));
            }
            catch (SocketException)
            {
                failures++;
            }
        }
        return failures;
    }

    /// <summary>One IPv4 address of each interface that is up, loopback left out.</summary>
    private static IEnumerable<IPAddress> Sources() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .Where(adapter => adapter.OperationalStatus == OperationalStatus.Up
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(adapter => adapter.GetIPProperties().UnicastAddresses
                .Select(unicast => unicast.Address)
                .FirstOrDefault(address => address.AddressFamily == AddressFamily.InterNetwork))
            .OfType<IPAddress>();
}
