using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.WindowControl.Native;

/// <summary>Shell items, window property stores and app activation (shobjidl_core.h, shellapi.h, propvarutil.h).</summary>
internal static partial class Shell
{
    /// <summary>CLSID_ApplicationActivationManager.</summary>
    public static readonly Guid ApplicationActivationManagerClass = new("45BA127D-10A8-46EA-8AB7-56EA9078943C");

    /// <summary>BHID_EnumItems: binds a folder item to an IEnumShellItems of what it holds.</summary>
    public static readonly Guid EnumItemsHandler = new("94F60519-2850-4924-AA5A-D15E84868039");

    /// <summary>PKEY_AppUserModel_ID.</summary>
    public static readonly PropertyKey AppUserModelId = new(new("9F4C2855-9F79-4B39-A8D0-E1D42DE1D5F3"), 5);

    [LibraryImport("shell32.dll", StringMarshalling = StringMarshalling.Utf16)]
    public static partial int SHCreateItemFromParsingName(string path, nint bindContext, in Guid interfaceId, out nint item);

    [LibraryImport("shell32.dll")]
    public static partial int SHGetPropertyStoreForWindow(nint window, in Guid interfaceId, out nint propertyStore);

    [LibraryImport("ole32.dll")]
    public static partial int PropVariantClear(ref PropVariant value);
}

/// <summary>PROPERTYKEY.</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly record struct PropertyKey(Guid FormatId, uint PropertyId);

/// <summary>
/// PROPVARIANT: the type, three reserved words, then the value's union, two pointers wide.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PropVariant
{
    /// <summary>The VARTYPE, such as VT_LPWSTR (31).</summary>
    public ushort Type;
    private ushort reserved1, reserved2, reserved3;

    /// <summary>The first word of the value: a pointer, or the start of a number.</summary>
    public nint Value;
    private nint rest;
}
