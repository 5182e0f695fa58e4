using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using TesseractOCR;
using TesseractOCR.Enums;
using TesseractOCR.Pix;
using Windows.System.UserProfile;
using static System.Globalization.CultureInfo;
using static System.Math;
using static System.StringSplitOptions;
using Page = TesseractOCR.Page;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>Reads a frozen picture's text with Tesseract, band by band on several engines at once.</summary>
public sealed class TextRecognizer(Func<IReadOnlyList<string>> profileLanguages) : ITextRecognizer
{
    // Three-letter language code for Tesseract.
    private const string English = "eng";

    private static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "tessdata");
    private static readonly Lazy<IReadOnlySet<string>> Bundled = new(() => Directory.EnumerateFiles(DataFolder, "*.traineddata").Select(Path.GetFileNameWithoutExtension).OfType<string>().ToHashSet());

    // The engines a recognition may run at once: one per core but one, up to eight.
    private static readonly int Readers = Clamp(Environment.ProcessorCount - 1, 1, 8);

    private readonly Lock gate = new();

    public TextRecognizer() : this(() => GlobalizationPreferences.Languages) { }

    // One engine kept between texts, with the languages it was made for.
    private Engine? spare;
    private string spareLanguages = "";
    public Task<string> RecognizeAsync(StillPicture picture) => Task.Run(() => Recognize(picture));

    /// <summary>The picture's text, read band by band on several engines at once.</summary>
    private string Recognize(StillPicture picture)
    {
        var languages = Languages(profileLanguages(), Bundled.Value);
        var grey = Grey(picture);
        // Fewer bands on short pictures: a 320-row picture gets at most 2 bands, and below 160
        // rows a single band.
        var bands = TextBands.Split(grey, picture.Width, picture.Height, Min(picture.Height / BandRows, Readers));
        var lines = new List<string>?[bands.Count];
        // Each worker rents one engine and gives it back at its end, so no engine is ever used on
        // two threads.
        Parallel.For(0, bands.Count, new() { MaxDegreeOfParallelism = Readers }, () => Rent(languages), (index, _, engine) =>
        {
            using var pix = Pix(grey, picture.Width, picture.Height, bands[index]);
            using var scaled = pix.Scale(Upscale, Upscale);
            using var page = engine.Process(scaled);
            lines[index] = Lines(page.TsvText);
            return engine;
        }, engine => Return(engine, languages));

        // Bands are joined in order of their index, top to bottom, whichever order they finished
        // in.
        return string.Join("\n", lines.SelectMany(band => band!));
    }

    /// <summary>An engine for <paramref name="languages"/>: the one waiting if it already carries that pack, a new one otherwise.</summary>
    /// <remarks>
    /// An engine is not safe to use on two threads, and a profile can gain a language between two texts, so the pack an engine carries is recorded with it.
    /// </remarks>
    private Engine Rent(string languages)
    {
        using (gate.EnterScope())
        {
            var engine = spare;
            spare = null;
            // An engine made for other languages is not reused; it is disposed of and a new one is
            // made.
            if (engine is not null && spareLanguages == languages) return engine;

            engine?.Dispose();
        }

        // Made outside the lock, so one slow engine start does not hold up other threads renting
        // or returning.
        return new(DataFolder, languages, EngineMode.LstmOnly);
    }

    private void Return(Engine engine, string languages)
    {
        // Only one spare is kept; any other engine is disposed of.
        using (gate.EnterScope())
            if (spare is null)
            {
                spare = engine;
                spareLanguages = languages;
                return;
            }

        engine.Dispose();
    }

    /// <summary>The page's lines of words, top to bottom and each line's words in reading order.</summary>
    internal static List<string> Lines(string tsv) => [.. tsv.Split('\n')
        .Select(row => row.Split('\t')).Where(cells => cells.Length == 12 && cells[0] == "5" && !string.IsNullOrWhiteSpace(cells[11]))
        .GroupBy(cells => (Block: cells[2], Paragraph: cells[3], Line: cells[4]))
        .Select(words => (Top: words.Min(cells => int.Parse(cells[7], InvariantCulture)), Text: string.Join(' ', words.Select(cells => cells[11].Trim()))))
        .OrderBy(line => line.Top).Select(line => line.Text)];

    /// <summary>The picture greyed: OCR reads text from light and dark shades alone, and colour only brings in an icon's gradient.</summary>
    private static byte[] Grey(StillPicture picture)
    {
        var pixels = new byte[picture.Width * picture.Height];
        for (var index = 0; index < pixels.Length; index++)
        {
            var pixel = index * 4;
            // Pixels are read as blue, green and red in that order, weighted 114, 587 and 299 in
            // thousandths, four bytes apart.
            pixels[index] = (byte)((picture.Pixels[pixel] * 114 + picture.Pixels[pixel + 1] * 587 + picture.Pixels[pixel + 2] * 299) / 1000);
        }

        return pixels;
    }

    /// <summary>The band as the greyscale picture Tesseract reads, with a row's margin above and below for anything cut off.</summary>
    /// <param name="grey">The monitor's greyscale picture.</param>
    private static unsafe Image Pix(byte[] grey, int width, int height, Band band)
    {
        // Top and bottom edges of the monitor get no margin, since nothing lies beyond them to cut
        // off.
        var above = band.Top > 0 ? BandMargin : 0;
        var below = band.Top + band.Height < height ? BandMargin : 0;
        var pix = Image.Create(width, above + band.Height + below, 8)!;
        var data = pix.GetData();
        for (var line = 0; line < above + band.Height + below; line++)
        {
            var row = (byte*)data.PixData + line * data.WordsPerLine * sizeof(uint);
            // Margin rows repeat the band's first or last row rather than reading past the band.
            var source = Clamp(band.Top + line - above, band.Top, band.Top + band.Height - 1) * width;
            // Within each 32-bit word bytes go in reverse order, so the index is flipped with x ^
            // 3: x = 0 lands at byte 3.
            for (var x = 0; x < width; x++) row[x ^ 3] = grey[source + x]; // Pix's own lines are written most significant byte first.
        }

        return pix;
    }

    /// <summary>The language packs Tesseract reads with: the profile's bundled ones, then English.</summary>
    internal static string Languages(IEnumerable<string> profile, IReadOnlySet<string> bundled) =>
        string.Join('+', profile.Select(tag => CultureInfo.GetCultureInfo(tag).ThreeLetterISOLanguageName)
            .Where(language => language != English && bundled.Contains(language))
            .Distinct().Append(English));

    // The rows and margin Tesseract's heuristics are tuned to, scaled up to fit: below a few pixels of x-height and it drops the glyphs.
    private const float Upscale = 2f;
    private const int BandRows = 160;
    private const int BandMargin = 8;
}
