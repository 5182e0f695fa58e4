namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// The driver's device contract: the interface class its device registers, the contract version
/// requests carry, and the control codes, each CTL_CODE(FILE_DEVICE_UNKNOWN, function,
/// METHOD_BUFFERED, FILE_ANY_ACCESS). Must match IDD.h.
/// </summary>
static class DriverContract
{
    /// <summary>A placeholder: replace it with the interface class GUID the real driver registers.</summary>
    public static readonly Guid InterfaceGuid = new("5B8D4E9A-3C21-4F6B-9E7D-0A1C2B3D4E5F");

    /// <summary>Major version in the upper 16 bits, minor in the lower.</summary>
    public const uint Version = 0x00010000;

    private const uint DeviceUnknown = 0x22;

    public const uint QueryCaps = DeviceUnknown << 16 | 0x800 << 2;
    public const uint AddMonitor = DeviceUnknown << 16 | 0x801 << 2;
    public const uint RemoveMonitor = DeviceUnknown << 16 | 0x802 << 2;
    public const uint UpdateModes = DeviceUnknown << 16 | 0x803 << 2;
    public const uint SetRenderAdapter = DeviceUnknown << 16 | 0x804 << 2;
    public const uint WaitCursor = DeviceUnknown << 16 | 0x805 << 2;
}
