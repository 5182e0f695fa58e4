using ObdaRix.Application;
using ObdaRix.Infrastructure.Screenshots;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;

namespace ObdaRix.Tests.Infrastructure;

public sealed class ScreenshotsTests
{
    /// <summary>The Windows PNG encoder the writer goes through is there only on Windows.</summary>
    [WindowsFact]
    public async Task PngDecodesToThePixelsGiven()
    {
        // Every pixel is opaque, so a premultiplied decode gives back the same bytes.
        byte[] pixels = [0, 0, 255, 255, 0, 255, 0, 255, 255, 0, 0, 255, 10, 20, 30, 255];
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.png");
        try
        {
            await new PngWriter().WriteAsync(new StillPicture(2, 2, pixels), 1.5, path);

            using var stream = await (await StorageFile.GetFileFromPathAsync(path)).OpenAsync(FileAccessMode.Read);
            var decoder = await BitmapDecoder.CreateAsync(stream);
            var decoded = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
                new BitmapTransform(), ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);
            Assert.Equal(pixels, decoded.DetachPixelData());
            // A scale of 1.5 is written as 96 × 1.5 = 144 dpi.
            Assert.Equal(144, decoder.DpiX, 1);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void RecognisedTextComesBackLineByLineTopToBottom()
    {
        const string tsv = """
            level	page_num	block_num	par_num	line_num	word_num	left	top	width	height	conf	text
            1	1	0	0	0	0	0	0	800	600	-1	
            5	1	1	1	2	1	10	300	40	12	96	second
            5	1	1	1	1	1	10	100	40	12	95	Hello
            5	1	1	1	1	2	60	101	40	12	95	world
            5	1	1	1	1	3	110	100	40	12	95	 
            """;

        // Only level-5 word rows count. The page row and the blank word are dropped, and lines are
        // ordered by top, 100 before 300.
        Assert.Equal(["Hello world", "second"], TextRecognizer.Lines(tsv.ReplaceLineEndings("\n")));
    }

    [Fact]
    public void TextIsReadInTheProfilesBundledLanguagesThenEnglish()
    {
        // Profile languages map to the bundled codes in profile order. de-AT adds nothing new, ja
        // is not bundled, and eng comes last.
        Assert.Equal("deu+fra+eng", TextRecognizer.Languages(["de-DE", "en-GB", "fr-FR", "ja-JP", "de-AT"], new HashSet<string> { "deu", "fra", "eng" }));
    }

    [Fact]
    public void PictureIsCutIntoBandsAlongBlankRows()
    {
        // 8 rows: text on rows 1-2 and 5-6, blank rows 0, 3, 4 and 7.
        int width = 4, height = 8;
        var grey = new byte[width * height];
        Array.Fill(grey, (byte)255);
        foreach (int row in new[] { 1, 2, 5, 6 }) grey[row * width + 1] = 0;

        var bands = TextBands.Split(grey, width, height, 2);

        // A band is a start row and a height. The cut falls between blank rows 3 and 4, giving
        // rows 0 to 3 and 4 to 7.
        Assert.Equal([new Band(0, 4), new Band(4, 4)], bands);
    }
}

/// <summary>A fact that runs on Windows only, and says so when skipped elsewhere.</summary>
public sealed class WindowsFactAttribute : FactAttribute
{
    public WindowsFactAttribute()
    {
        // Setting Skip in the constructor makes xUnit report the test as skipped instead of
        // running it.
        if (!OperatingSystem.IsWindows()) Skip = "needs Windows";
    }
}
