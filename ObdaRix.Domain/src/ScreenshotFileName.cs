using System;
using System.Globalization;

namespace ObdaRix.Domain;

/// <summary>
/// Names for a screenshot saved to disk.
/// </summary>
public static class ScreenshotFileName
{
    public const string PictureExtension = ".png";

    public static string DatePart(DateTime time) =>
        time.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    public static string TimePart(DateTime time) =>
        time.ToString("HHmmss", CultureInfo.InvariantCulture);

    /// <summary>
    /// The first name that is still free, beginning with <paramref name="baseName"/>
    /// itself and then <c>baseName (2)</c>, <c>baseName (3)</c> and so on, each with
    /// <paramref name="extension"/>. Nothing is ever overwritten.
    /// </summary>
    public static string Free(string baseName, string extension, Func<string, bool> exists)
    {
        // The first try carries no number; numbering starts at 2, so the second file is "name
        // (2)".
        var name = baseName + extension;
        var number = 2;
        // The check happens before the save, so a file created between the check and the write is
        // not guarded against here; if exists always answers true, the loop never ends.
        while (exists(name))
        {
            name = $"{baseName} ({number.ToString(CultureInfo.InvariantCulture)}){extension}";
            number++;
        }

        return name;
    }
}
