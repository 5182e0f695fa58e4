using System.Globalization;

namespace ObdaRix.Application;

// One formatting convention for every overlay: whole numbers for the primary
// metrics, single decimals for the detail cells.
//
// Every figure here is formatted with the invariant culture. A bare
// `double.ToString()` follows the user's display language, so where the
// decimal separator is the comma a value would be drawn with a comma and
// could be misread. Digits only, localized in nothing.
internal static class StatisticsFormat
{
  /// <summary>
  /// Negative counts are shown as "0", never with a minus sign.
  /// </summary>
  public static string Count(long value) =>
    Math.Max(value, 0).ToString(CultureInfo.InvariantCulture);

  /// <summary>
  /// Math.Round defaults to rounding halves to even, so 2.5 is shown as "2" and 3.5 as "4".
  /// Negative inputs are clamped to "0" first.
  /// </summary>
  public static string Whole(double value) =>
    Math.Round(Math.Max(value, 0)).ToString(CultureInfo.InvariantCulture);

  // One decimal: enough to tell adjacent values apart without making a
  // reading fluctuate on noise.
  public static string OneDecimal(double value) =>
    Math.Max(value, 0).ToString("0.0", CultureInfo.InvariantCulture);

  /// <summary>
  /// TotalMilliseconds keeps the fraction, so a 16.667 ms span is shown as "16.7".
  /// </summary>
  public static string Milliseconds(TimeSpan span) =>
    OneDecimal(span.TotalMilliseconds);

  // Delivered bytes over the span they actually arrived within, in megabits
  // per second (decimal megabits).
  public static string Megabits(long bytes, double seconds) =>
    OneDecimal(Math.Max(bytes, 0) * 8 / seconds / 1_000_000);
}
