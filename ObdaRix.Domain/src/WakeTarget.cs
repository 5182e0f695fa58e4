namespace ObdaRix.Domain;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

/// <summary>
/// Six octets, held as an unsigned integer so two addresses are comparable and the
/// formatting is ours.
/// </summary>
/// <remarks>
/// The width is fixed by the protocol: the magic packet is six 0xFF octets followed by the
/// target's address sixteen times.
/// </remarks>
public readonly record struct HardwareAddress(ulong Value)
{
    /// <summary>Octets in an address, and so in one slot of the packet's body.</summary>
    public const int Length = 6;

    /// <summary>
    /// Parses the hexadecimal form of an address. Colons, if present, are dropped rather than
    /// grammar-checked.
    /// </summary>
    public static HardwareAddress From(string text) =>
        new(ulong.Parse(text.Replace(":", string.Empty, StringComparison.Ordinal), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));

    /// <summary>Copies the six octets, most significant first, into <paramref name="destination"/>.</summary>
    public void CopyTo(Span<byte> destination)
    {
        // The destination must hold at least six bytes; a shorter span throws.
        for (var index = 0; index < Length; index++)
        {
            destination[index] = Byte(index);
        }
    }

    /// <summary>Six colon-separated lowercase octets, the form a human expects to read.</summary>
    public override string ToString()
    {
        HardwareAddress address = this;

        return string.Join(
            ':',
            Enumerable.Range(0, Length).Select(index => address.Byte(index).ToString("x2", CultureInfo.InvariantCulture)));
    }

    /// <summary>
    /// Index 0 takes bits 40 to 47, so the top two bytes of the ulong never appear in any output.
    /// </summary>
    private byte Byte(int index) => (byte)(Value >> (8 * (Length - 1 - index)));
}

/// <summary>
/// The magic packet: six octets of 0xFF, then the target's address sixteen times.
/// </summary>
public static class WakePacket
{
    /// <summary>
    /// The packet's length, fixed by the protocol.
    /// </summary>
    public const int Length = 6 + 16 * HardwareAddress.Length;

    /// <summary>The conventional wake port.</summary>
    public const int Port = 9;

    /// <summary>The 102 octets to send to one address.</summary>
    public static byte[] For(HardwareAddress address)
    {
        // A new array per call, so callers can keep or change the packet without affecting others.
        var packet = new byte[Length];
        // The first six octets are the synchronisation stream; the sixteen address copies start at
        // offset 6.
        packet.AsSpan(0, 6).Fill(0xFF);

        for (var repetition = 0; repetition < 16; repetition++)
        {
            // Each copy takes the next six-byte slot, so the last ends exactly at 6 + 16 × 6 =
            // 102.
            address.CopyTo(packet.AsSpan(6 + repetition * HardwareAddress.Length));
        }

        return packet;
    }
}

/// <summary>A wakeable display, keyed on what it is rather than on what remembered it.</summary>
/// <param name="Display">The projection address of the display this wakes.</param>
/// <param name="Addresses">Its wired addresses, which stay put while it sleeps.</param>
/// <param name="StoredAt">When it was last seen, so the newest few can be kept.</param>
/// <param name="WakePort">The port to wake it on, when one is known.</param>
public sealed record WakeTarget(
    InstallationId Display,
    IReadOnlyList<HardwareAddress> Addresses,
    DateTimeOffset StoredAt,
    int? WakePort = null);

/// <summary>
/// Rules for keeping the stored set from growing without limit.
/// </summary>
public static class WakeTargets
{
    /// <summary>A target is dropped once the display behind it has gone away for this long.</summary>
    public static readonly TimeSpan MaximumAge = TimeSpan.FromDays(7);

    /// <summary>How long the owner transmits after a request before a still-unanswered display is reported failed.</summary>
    public static readonly TimeSpan RoundWindow = TimeSpan.FromSeconds(60);

    /// <summary>
    /// The offsets into <see cref="RoundWindow"/> at which an unanswered round wakes sleeping displays again.
    /// </summary>
    /// <remarks>
    /// At once, after two seconds, then every five seconds up to the end of the window.
    /// </remarks>
    public static readonly TimeSpan[] RoundSchedule =
    [
        TimeSpan.Zero,
        TimeSpan.FromSeconds(2),
        .. Enumerable.Range(1, (int)(RoundWindow.TotalSeconds / 5)).Select(step => TimeSpan.FromSeconds(step * 5))
    ];

    /// <summary>The most displays held at once, and so the most packets one wake may send.</summary>
    public const int MaximumCount = 32;

    /// <param name="targets">What is stored already.</param>
    /// <param name="target">What the display that just announced itself contributed.</param>
    public static IReadOnlyList<WakeTarget> Storing(
        IReadOnlyList<WakeTarget> targets,
        WakeTarget target)
    {
        // The newest of the other displays, across all of them, then the one just announced.
        return
        [
            .. targets
                .Where(stored => stored.Display != target.Display)
                .OrderBy(stored => stored.StoredAt)
                .TakeLast(MaximumCount - 1),
            target
        ];
    }

    /// <param name="targets">What is stored.</param>
    /// <param name="now">The moment staleness is judged at.</param>
    public static IReadOnlyList<WakeTarget> Fresh(IReadOnlyList<WakeTarget> targets, DateTimeOffset now) =>
        [.. targets.Where(target => now - target.StoredAt < MaximumAge)];
}
