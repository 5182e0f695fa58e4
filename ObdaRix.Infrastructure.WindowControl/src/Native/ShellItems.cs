using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
namespace ObdaRix.Infrastructure.WindowControl.Native;

// The shell's COM interfaces (shobjidl_core.h, propsys.h) in their method table order, each
// declared up to the last method called on it.

/// <summary>IShellItem: display names are allocated with CoTaskMemAlloc and freed by the caller.</summary>
[GeneratedComInterface, Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
internal partial interface IShellItem
{
    [PreserveSig]
    int BindToHandler(nint bindContext, in Guid handler, in Guid interfaceId, out nint instance);

    [PreserveSig]
    int GetParent(out nint parent);

    /// <summary>Form is a SIGDN.</summary>
    [PreserveSig]
    int GetDisplayName(uint form, out nint name);
}

/// <summary>IEnumShellItems.</summary>
[GeneratedComInterface, Guid("70629033-E363-4A28-A567-0DB78006E6D7")]
internal partial interface IEnumShellItems
{
    /// <summary>S_OK when as many items as asked were fetched, S_FALSE when fewer.</summary>
    [PreserveSig]
    int Next(uint count, out nint items, out uint fetched);
}

/// <summary>IShellItemImageFactory: the bitmap handed back is the caller's to delete.</summary>
[GeneratedComInterface, Guid("BCC18B79-BA16-442F-80C4-8A59C30C463B")]
internal partial interface IShellItemImageFactory
{
    /// <summary>Flags are SIIGBF values.</summary>
    [PreserveSig]
    int GetImage(ImageSize size, uint flags, out nint bitmap);
}

/// <summary>IPropertyStore.</summary>
[GeneratedComInterface, Guid("886D8EEB-8CF2-4446-8D02-CDBA1DBDCF99")]
internal partial interface IPropertyStore
{
    [PreserveSig]
    int GetCount(out uint count);

    [PreserveSig]
    int GetAt(uint index, out PropertyKey key);

    /// <summary>The value is the caller's to clear with PropVariantClear.</summary>
    [PreserveSig]
    int GetValue(in PropertyKey key, out PropVariant value);
}

/// <summary>IApplicationActivationManager: options are ACTIVATEOPTIONS.</summary>
[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("2E941141-7F97-4756-BA1D-9DECDE894A3D")]
internal partial interface IApplicationActivationManager
{
    [PreserveSig]
    int ActivateApplication(string appUserModelId, string? arguments, uint options, out uint processId);
}

/// <summary>SIZE, declared here since a struct taken by value from another assembly cannot be marshalled.</summary>
[StructLayout(LayoutKind.Sequential)]
internal readonly struct ImageSize(int width, int height)
{
    public readonly int Width = width;
    public readonly int Height = height;
}
