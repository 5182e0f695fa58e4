/*
 * Asks the shell for an app's icon-only image at size by size pixels and copies it into a
 * StillPicture of 32-bit BGRA rows. The shell item comes from the found apps-folder id with its
 * prefix, or else from the exe path. Each failure along the way yields null, and the bitmap is
 * deleted after Pixels has copied it.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// An app's icon as the shell draws it, read back as square pixels.
/// </summary>
public sealed class AppIcons
{
	private const int Bytes = 4; // BGRA

	public StillPicture? Read(SavedApp app, int size)
	{
		const uint SIIGBF_ICONONLY = 0x4;

		var found = AppLauncher.Find(app);
		if (found is null)
		{
			return null;
		}

		using var item = AppsFolder.Item<IShellItemImageFactory>(found.AppsFolderId is { } id ? AppsFolder.Prefix + id : found.ExePath);
		IShellItemImageFactory? factory = item.Value;
		if (factory is null || factory.GetImage(new ImageSize(size, size), SIIGBF_ICONONLY, out nint bitmap) != 0 || bitmap == 0)
		{
			return null;
		}

		try
		{
			return Pixels(bitmap);
		}
		finally
		{
			Gdi32.DeleteObject(bitmap);
		}
	}

	private static unsafe StillPicture? Pixels(nint bitmap)
	{
		var info = new BitmapObject();
		// Height is negative for a top-down bitmap, so the square check compares the width with
		// its absolute value.
		if (Gdi32.GetObjectW(bitmap, sizeof(BitmapObject), out info) == 0 || info.Width <= 0 || info.Width != Math.Abs(info.Height))
		{
			return null; // an image that came back flat or awkward shaped is not an icon
		}

		// A negative height asks for top-down rows. For a 32-pixel icon the buffer is 32 × 32 × 4
		// = 4096 bytes.
		var header = new BitmapHeader { Size = (uint)sizeof(BitmapHeader), Width = info.Width, Height = -info.Width, Planes = 1, BitCount = Bytes * 8 };
		var pixels = new byte[info.Width * info.Width * Bytes];
		nint screen = Gdi32.CreateCompatibleDC(0);
		try
		{
			fixed (byte* target = pixels)
			{
				return Gdi32.GetDIBits(screen, bitmap, 0, (uint)info.Width, target, ref header, 0) == info.Width ? new StillPicture(info.Width, info.Width, pixels) : null;
			}
		}
		finally
		{
			Gdi32.DeleteDC(screen);
		}
	}
}
