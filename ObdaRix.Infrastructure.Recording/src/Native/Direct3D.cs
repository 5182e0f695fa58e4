using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Interop;
using Windows.Graphics.DirectX.Direct3D11;
using WinRT;

namespace ObdaRix.Infrastructure.Recording.Native;

/// <summary>The Direct3D 11 texture behind a WinRT surface (d3d11.h, windows.graphics.directx.direct3d11.interop.h).</summary>
internal static class Direct3D
{
    /// <summary>IID_ID3D11Texture2D.</summary>
    public static readonly Guid Texture2DId = new("6F15AAF2-D208-4E89-9AB4-489535D34F9C");

    /// <summary>IID_IDirect3DDxgiInterfaceAccess.</summary>
    private static readonly Guid DxgiInterfaceAccessId = new("A9B3D012-3DF2-4EE3-B8D1-8695F457D3C1");

    /// <summary>The surface's ID3D11Texture2D; the reference is the caller's to release.</summary>
    public static unsafe nint Texture(IDirect3DSurface surface)
    {
        // FromManaged hands back a reference this method owns, which is why the outer finally
        // releases it.
        nint unknown = MarshalInterface<IDirect3DSurface>.FromManaged(surface);
        try
        {
            // This is released in the inner finally, before the surface reference, so references
            // are dropped in the reverse of the order they were taken.
            nint access = Direct3DDevices.Query(unknown, DxgiInterfaceAccessId);
            try
            {
                Guid textureId = Texture2DId;
                nint texture;
                // IDirect3DDxgiInterfaceAccess::GetInterface, the first method after IUnknown's three.
                Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, Guid*, nint*, int>)Direct3DDevices.Slot(access, 3))(
                    access, &textureId, &texture));
                // The texture is not released here: its reference passes to the caller, while both
                // finally blocks still run.
                return texture;
            }
            finally
            {
                Marshal.Release(access);
            }
        }
        finally
        {
            Marshal.Release(unknown);
        }
    }
}
