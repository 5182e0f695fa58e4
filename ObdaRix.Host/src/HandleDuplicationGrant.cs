using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ObdaRix.Host;

/// <summary>
/// Lets SYSTEM duplicate handles into this process: the capture helper, running with the Host's SYSTEM
/// token on the secure desktop, hands its frames over as handles in this service process. Granted once,
/// on this process's own access list, before the engine starts the helper.
/// </summary>
internal static unsafe partial class HandleDuplicationGrant
{
    private const uint ErrorAccessDenied = 5;
    private const int KernelObject = 6;                 // SE_KERNEL_OBJECT
    private const uint DaclSecurityInformation = 0x4;   // DACL_SECURITY_INFORMATION
    private const uint ProcessDupHandle = 0x0040;       // PROCESS_DUP_HANDLE
    private const int GrantAccess = 1;                  // GRANT_ACCESS
    private const int TrusteeIsSid = 0;                 // TRUSTEE_IS_SID
    private const int TrusteeIsUser = 1;                // TRUSTEE_IS_USER

    /// <summary>Null once SYSTEM may duplicate handles into this process; otherwise the Windows error.</summary>
    public static int? GrantSystem()
    {
        using (var identity = WindowsIdentity.GetCurrent())
        {
            // Only a SYSTEM Host has the token the helper needs.
            if (!identity.IsSystem)
                return (int)ErrorAccessDenied;
        }

        var system = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
        var sid = new byte[system.BinaryLength];
        system.GetBinaryForm(sid, 0);

        var self = GetCurrentProcess();
        var error = GetSecurityInfo(self, KernelObject, DaclSecurityInformation, null, null, out var dacl, null, out var descriptor);
        if (error != 0)
            return (int)error;
        try
        {
            fixed (byte* trustee = sid)
            {
                var entry = new ExplicitAccess
                {
                    AccessPermissions = ProcessDupHandle,
                    AccessMode = GrantAccess,
                    Inheritance = 0,
                    Trustee = new Trustee { Form = TrusteeIsSid, Type = TrusteeIsUser, Name = (char*)trustee },
                };
                error = SetEntriesInAcl(1, &entry, dacl, out var granted);
                if (error != 0)
                    return (int)error;
                try
                {
                    error = SetSecurityInfo(self, KernelObject, DaclSecurityInformation, null, null, granted, null);
                    return error == 0 ? null : (int)error;
                }
                finally
                {
                    LocalFree(granted);
                }
            }
        }
        finally
        {
            LocalFree(descriptor);
        }
    }

    /// <summary>EXPLICIT_ACCESS_W.</summary>
    private struct ExplicitAccess
    {
        public uint AccessPermissions;
        public int AccessMode;
        public uint Inheritance;
        public Trustee Trustee;
    }

    /// <summary>TRUSTEE_W; with TRUSTEE_IS_SID its name is the SID.</summary>
    private struct Trustee
    {
        public Trustee* MultipleTrustee;
        public int MultipleTrusteeOperation;
        public int Form;
        public int Type;
        public char* Name;
    }

    [LibraryImport("kernel32.dll")]
    private static partial nint GetCurrentProcess();

    [LibraryImport("advapi32.dll")]
    private static partial uint GetSecurityInfo(nint handle, int objectType, uint securityInfo,
        void** owner, void** group, out nint dacl, void** sacl, out nint securityDescriptor);

    [LibraryImport("advapi32.dll", EntryPoint = "SetEntriesInAclW")]
    private static partial uint SetEntriesInAcl(uint countOfExplicitEntries, ExplicitAccess* listOfExplicitEntries,
        nint oldAcl, out nint newAcl);

    [LibraryImport("advapi32.dll")]
    private static partial uint SetSecurityInfo(nint handle, int objectType, uint securityInfo,
        void* owner, void* group, nint dacl, void* sacl);

    [LibraryImport("kernel32.dll")]
    private static partial nint LocalFree(nint memory);
}
