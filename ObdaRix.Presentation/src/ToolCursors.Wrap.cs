using System.Runtime.InteropServices;
using Microsoft.UI.Input;

namespace ObdaRix.Presentation;

internal sealed partial class ToolCursors
{
    /// <summary>
    ///     An InputCursor made from a cursor handle through InputCursor's statics interop
    ///     (IInputCursorStaticsInterop::CreateFromHCursor), or null when that fails.
    /// </summary>
    private static unsafe InputCursor? Wrap(nint handle)
    {
        var statics = WinRT.ActivationFactory.Get("Microsoft.UI.Input.InputCursor", StaticsInterop);
        try
        {
            var self = statics.ThisPtr;
            // HRESULT CreateFromHCursor(HCURSOR cursor, IInputCursor** result)
            var create = (delegate* unmanaged[Stdcall]<nint, nint, nint*, int>)(*(void***)self)[CreateFromHCursorSlot];
            nint made = 0;
            if (create(self, handle, &made) < 0 || made == 0)
            {
                return null;
            }

            try
            {
                return InputCursor.FromAbi(made);
            }
            finally
            {
                Marshal.Release(made);
            }
        }
        finally
        {
            statics.Dispose();
        }
    }
}
