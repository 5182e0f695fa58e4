using System.IO.MemoryMappedFiles;
using System.Runtime.CompilerServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Writes pen samples into the WinTab link's shared ring and signals each one, so the WinTab
/// shim that drawing applications load sees the display's pen as a tablet.
/// </summary>
internal sealed class WinTabPublisher : IPenPublisher, IDisposable
{
    private readonly MemoryMappedFile section;
    private readonly MemoryMappedViewAccessor view;
    private readonly EventWaitHandle packet;
    private uint serial;

    private WinTabPublisher(MemoryMappedFile section, MemoryMappedViewAccessor view, EventWaitHandle packet)
        => (this.section, this.view, this.packet) = (section, view, packet);

    /// <summary>The link, or null when its section or event cannot be made.</summary>
    public static WinTabPublisher? Create()
    {
        try
        {
            var section = MemoryMappedFile.CreateOrOpen(WinTabLink.SectionName, Unsafe.SizeOf<SdWinTabShared>());
            var view = section.CreateViewAccessor();
            var packet = new EventWaitHandle(false, EventResetMode.AutoReset, WinTabLink.PacketEventName);
            var header = new SdWinTabShared
            {
                Magic = WinTabLink.Magic,
                Version = WinTabLink.Version,
                PressureMaximum = PenMath.PressureMaximum,
            };
            view.Write(0, ref header);
            return new WinTabPublisher(section, view, packet);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or WaitHandleCannotBeOpenedException)
        {
            return null;
        }
    }

    public void Publish(PenUpdate update, uint time)
    {
        var orientation = PenUnits.WinTab(update.Pose);
        var inRange = update.State.HasFlag(PenState.InRange) || update.State.HasFlag(PenState.InContact);
        var sample = new SdWinTabPacket
        {
            Serial = ++serial,
            Time = time,
            State = (inRange ? WinTabLink.FlagProximity : 0)
                | (update.State.HasFlag(PenState.InContact) ? WinTabLink.FlagTip : 0)
                | (update.State.HasFlag(PenState.Barrel) ? WinTabLink.FlagBarrel : 0)
                | (update.State.HasFlag(PenState.Eraser) ? WinTabLink.FlagEraser : 0),
            X = (int)Math.Floor(update.X),
            Y = (int)Math.Floor(update.Y),
            Pressure = update.State.HasFlag(PenState.InContact) ? update.Pose.Pressure : 0u,
            Azimuth = orientation.Azimuth,
            Altitude = orientation.Altitude,
            Twist = orientation.Twist,
        };

        // The packet goes into its slot before the count moves on, so a reader never sees a slot
        // counted that is not written yet.
        var slot = (serial - 1) % WinTabLink.RingPackets;
        var packets = Unsafe.SizeOf<SdWinTabShared>() - Unsafe.SizeOf<SdWinTabPackets>();
        view.Write(packets + slot * Unsafe.SizeOf<SdWinTabPacket>(), ref sample);
        view.Write(8, serial);
        packet.Set();
    }

    public void Dispose()
    {
        view.Dispose();
        section.Dispose();
        packet.Dispose();
    }
}
