using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

// The removal notification of one opened instance.
internal sealed partial class DriverDevice
{
    // Registers OnDeviceEvent for this instance's handle, rooted by `self` until it is unregistered.
    // Without the registration a removal is still seen, later, as calls failing.
    private unsafe void WatchRemoval()
    {
        self = GCHandle.Alloc(this);
        var filter = new WinDriver.NotifyFilter
        {
            Size = (uint)sizeof(WinDriver.NotifyFilter),
            FilterType = WinDriver.FilterDeviceHandle,
            Target = handle.DangerousGetHandle(),
        };
        if (WinDriver.CM_Register_Notification(&filter, GCHandle.ToIntPtr(self), &OnDeviceEvent, out removalNotification)
            != ConfigManagerSuccess)
        {
            removalNotification = 0;
            self.Free();
        }
    }
}
