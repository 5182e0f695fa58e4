using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Files;

internal sealed unsafe partial class SyncRoot
{
    /// <summary>
    /// The callback table every connection is given: native memory that lives as long as the process, ended by
    /// CF_CALLBACK_TYPE_NONE as the facility requires.
    /// </summary>
    private static CfCallbackRegistration* Table()
    {
        var table = (CfCallbackRegistration*)NativeMemory.Alloc(6, (nuint)sizeof(CfCallbackRegistration));
        table[0] = Entry(CfCallback.FetchPlaceholders, &OnFetchPlaceholders);
        table[1] = Entry(CfCallback.FetchData, &OnFetchData);
        table[2] = Entry(CfCallback.CancelFetchData, &OnCancelFetchData);
        table[3] = Entry(CfCallback.NotifyDelete, &OnNotifyDelete);
        table[4] = Entry(CfCallback.NotifyRename, &OnNotifyRename);
        table[5] = new CfCallbackRegistration { Type = (uint)CfCallback.None };
        return table;
    }

    private static CfCallbackRegistration Entry(CfCallback type, delegate* unmanaged[Stdcall]<CfCallbackInfo*, byte*, void> callback) =>
        new() { Type = (uint)type, Callback = (nint)callback };
}
