using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Screenshots.Native;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>
/// Writes the captured BGRA pixels as a PNG, and says where the Screenshots folder lives.
/// </summary>
/// <remarks>
/// <para>
/// The pixels go to the Windows PNG encoder as they are; the scale only sets the DPI the image
/// claims, so the pixel size is the picture's own.
/// </para>
/// </remarks>
public sealed class PngWriter : IPictureWriter
{
    private const double UnscaledDpi = 96.0;

    private static readonly Guid ScreenshotsFolder = new("B7BEDE81-DF94-4682-A7D8-57A52620B86F");

    public ScreenshotFolders Folders { get; } = new(
        KnownFolder(ScreenshotsFolder)
            // Pictures\Screenshots when the known folder can't be resolved.
            ?? Path.Combine(
                System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures),
                "Screenshots"
            ),

        System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory),

        Path.Combine(
            Path.GetTempPath(),
            "ObdaRix",
            "Screenshots"
        )
    );

    private static string? KnownFolder(Guid folder)
    {
        // A nonzero HRESULT means the folder could not be resolved and the caller uses its
        // fallback path.
        if (Shell32.GetKnownFolderPath(folder, 0, 0, out var text) != 0)
        {
            return null;
        }

        try
        {
            return Marshal.PtrToStringUni(text);
        }
        finally
        {
            // The shell allocates the path with the COM allocator, so it is freed here even if
            // conversion throws.
            Marshal.FreeCoTaskMem(text);
        }
    }

    public bool FolderExists(string folder)
    {
        return Directory.Exists(folder);
    }

    /// <summary>
    /// Writes the picture under the first free name built from <c>baseName</c> in
    /// <c>folder</c>, and returns the full path written.
    /// </summary>
    public async Task<string> WriteNewAsync(
        StillPicture picture,
        double scale,
        string folder,
        string baseName
    )
    {
        var bytes = await EncodeAsync(picture, scale);

        // CreateDirectory does nothing when the folder exists, so repeated writes need no check.
        Directory.CreateDirectory(folder);

        // "CreateNew" fails rather than overwrite a file that appeared after the name was chosen.
        var file = ScreenshotFileName.Free(
            baseName,
            ".png",
            candidate => File.Exists(Path.Combine(folder, candidate))
        );

        var path = Path.Combine(folder, file);

        // Encoding finishes before the file is opened, so a failed encode never leaves an empty
        // file behind.
        await using (var stream = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
        {
            await stream.WriteAsync(bytes);
        }

        return path;
    }

    public async Task WriteAsync(StillPicture picture, double scale, string path)
    {
        var png = await EncodeAsync(picture, scale);

        // Unlike WriteNewAsync, this overwrites whatever is at path.
        await File.WriteAllBytesAsync(path, png);
    }

    private static async Task<byte[]> EncodeAsync(StillPicture picture, double scale)
    {
        using var stream = new InMemoryRandomAccessStream();

        var encoder = await BitmapEncoder.CreateAsync(
            BitmapEncoder.PngEncoderId,
            stream
        );

        encoder.SetPixelData(
            BitmapPixelFormat.Bgra8,
            BitmapAlphaMode.Premultiplied,
            (uint)picture.Width,
            (uint)picture.Height,
            UnscaledDpi * scale,
            UnscaledDpi * scale,
            picture.Pixels
        );

        await encoder.FlushAsync();

        // The size is read after FlushAsync, when the encoder has written the whole PNG.
        var bytes = new byte[stream.Size];

        // The encoder leaves the position at the end, so the stream is rewound before reading.
        stream.Seek(0);
        await stream.ReadAsync(bytes.AsBuffer(), (uint)bytes.Length, InputStreamOptions.None);

        return bytes;
    }
}
