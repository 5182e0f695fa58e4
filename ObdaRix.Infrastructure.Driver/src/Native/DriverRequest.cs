using System.Runtime.CompilerServices;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// The header every request to the driver starts with: the size of the whole request and the
/// contract version it was written against, so the driver can refuse a layout it does not know.
/// </summary>
struct DriverRequest
{
    public uint StructSize;
    public uint ContractVersion;

    public static DriverRequest For<T>() where T : unmanaged =>
        new() { StructSize = (uint)Unsafe.SizeOf<T>(), ContractVersion = DriverContract.Version };
}
