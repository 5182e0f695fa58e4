using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.WindowControl.Native;

/// <summary>The shell's virtual desktop manager (shobjidl_core.h).</summary>
internal static class VirtualDesktops
{
    /// <summary>CLSID_VirtualDesktopManager.</summary>
    public static readonly Guid ManagerClass = new("AA509086-5CA9-4C25-8F95-589D3C07B48A");
}

[GeneratedComInterface, Guid("A5CD92FF-29BE-454C-8D04-D82879FB3F1B")]
internal partial interface IVirtualDesktopManager
{
    /// <summary>
    /// The HRESULT is returned rather than thrown, and the out value means something only when that
    /// result is 0.
    /// </summary>
    [PreserveSig]
    int IsWindowOnCurrentVirtualDesktop(nint topLevelWindow, out int onCurrentDesktop);

    [PreserveSig]
    int GetWindowDesktopId(nint topLevelWindow, out Guid desktopId);

    /// <summary>
    /// This one is not PreserveSig, so a failed move throws.
    /// </summary>
    void MoveWindowToDesktop(nint topLevelWindow, in Guid desktopId);
}
