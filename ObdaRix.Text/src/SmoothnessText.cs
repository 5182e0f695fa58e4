/*
 * Produces the smoothness check's texts: titles, progress, verdicts, measured figures, suggestions
 * and sharing prompts, each read from the wrapped TextCatalog on demand. Counts go through
 * text.Whole before formatting, or through text.Plural where the wording depends on the number.
 * Verdict and VerdictLine build a one-line summary from an enum value and a list of details. Clock
 * builds its minute, second and millisecond fields locally with invariant digits before handing
 * them to the catalog. The sharing link is the one member not drawn from the catalog.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ObdaRix.Domain;

namespace ObdaRix.Text
{
    public sealed class SmoothnessText
    {
        private readonly TextCatalog text;

        public SmoothnessText(TextCatalog text)
        {
            this.text = text;
            // Built once here, unlike the text properties, so every read of ShareWhatAddress
            // returns the same Uri instance and no catalog entry can change it.
            ShareWhatAddress = new Uri("https://product.example/support/statistics/#share-results");
        }

        public string Title => text.Get("smoothness.title");
        public string Check => text.Get("smoothness.check");
        public string NotChecked => text.Get("smoothness.notChecked");
        public string Running => text.Get("smoothness.running");
        public string Interrupted => text.Get("smoothness.interrupted");
        public string MotionTitle => text.Get("smoothness.motionTitle");
        public string MotionConfirm => text.Get("smoothness.motionConfirm");
        public string PatternTitle => text.Get("smoothness.patternTitle");
        public string PatternHint => text.Get("smoothness.patternHint");
        public string PatternLabel => text.Get("smoothness.patternLabel");
        public string Ticker => text.Get("smoothness.ticker");
        public string FullColour => text.Get("smoothness.fullColour");
        public string StreamChanged => text.Get("smoothness.streamChanged");
        public string NothingMeasured => text.Get("smoothness.nothingMeasured");
        public string NoneDropped => text.Get("smoothness.noneDropped");
        public string TryLower => text.Get("smoothness.tryLower");
        public string NeedsNoDrops => text.Get("smoothness.needsNoDrops");
        public string ShareAskTitle => text.Get("smoothness.shareAskTitle");
        public string ShareWhat => text.Get("smoothness.shareWhat");
        public Uri ShareWhatAddress { get; }
        public string ShareAccept => text.Get("common.share");
        public string ShareDecline => text.Get("win.smoothness.shareDecline");
        public string Share => text.Get("win.smoothness.share");
        public string Shared => text.Get("smoothness.shared");
        public string ShareOffline => text.Get("smoothness.shareOffline");
        public string ShareUnavailable => text.Get("smoothness.shareUnavailable");

        public string NotCheckedMessage(string displayName) => text.Format("smoothness.notCheckedMessage", displayName);
        public string NeedsPicture(string displayName) => text.Format("smoothness.needsPicture", displayName);
        public string OtherRunning(string displayName) => text.Format("smoothness.otherRunning", displayName);
        public string MotionMessage(string displayName) => text.Format("win.smoothness.motionMessage", displayName);
        public string ShareAskMessage(string displayName) => text.Format("win.smoothness.shareAskMessage", displayName);
        public string SecondsLeft(long seconds) => text.Plural("smoothness.secondsLeft", seconds);

        /// <summary>
        /// Only Smooth and MostlySmooth have their own keys. The discard arm sends every other
        /// value, including any undefined enum number, to the choppy text.
        /// </summary>
        public string Verdict(SmoothnessVerdict verdict) => verdict switch
        {
            SmoothnessVerdict.Smooth => text.Get("smoothness.smooth"),
            SmoothnessVerdict.MostlySmooth => text.Get("smoothness.mostlySmooth"),
            _ => text.Get("smoothness.choppy")
        };

        /// <summary>
        /// Joins the details left to right through format.commaPair, starting from the first: for
        /// [a, b, c] it formats commaPair(commaPair(a, b), c), and a single detail is used
        /// unchanged. The list must hold at least one item because details[0] is read first. The
        /// joined line is then placed with the verdict text into smoothness.verdictLine.
        /// </summary>
        public string VerdictLine(SmoothnessVerdict verdict, IReadOnlyList<string> details) =>
            text.Format("smoothness.verdictLine", Verdict(verdict),
                details.Skip(1).Aggregate(details[0], (line, next) => text.Format("format.commaPair", line, next)));

        public string FramesPerSecond(long frames) => text.Plural("smoothness.framesPerSecond", frames);

        /// <summary>
        /// Both numbers go through text.Whole first, so the pattern receives strings.
        /// FramesPerSecond, by contrast, hands its raw count to Plural.
        /// </summary>
        public string FramesOfCap(long frames, long cap) => text.Format(
            "smoothness.framesOfCap", text.Whole(frames), text.Whole(cap));

        public string Dropped(long frames) => text.Format("smoothness.dropped", text.Whole(frames));
        public string CheckedAt(string time) => text.Format("smoothness.checkedAt", time);
        public string CheckedOn(string moment) => text.Format("smoothness.checkedOn", moment);

        public string TryLevel(string level) => text.Format("smoothness.tryLevel", level);
        public string TryStandardColour(string section) => text.Format("smoothness.tryStandardColour", section);
        public string TryPreferThunderbolt(string setting, string section) =>
            text.Format("smoothness.tryPreferThunderbolt", setting, section);
        public string TryPreferredConnection(string setting, string section) =>
            text.Format("smoothness.tryPreferredConnection", setting, section);

        public string NeedsFrameRate(long frames) => text.Format("smoothness.needsFrameRate", text.Whole(frames));
        public string NeedsLatency(string budget) => text.Format("smoothness.needsLatency", budget);

        public string PictureLost(string displayName) => text.Format("smoothness.pictureLost", displayName);
        public string PatternNotShown(string displayName) => text.Format("smoothness.patternNotShown", displayName);
        public string Mirrored(string displayName) => text.Format("smoothness.mirrored", displayName);
        public string Frame(long number) => text.Format("smoothness.frame", text.Whole(number));

        public string Clock(TimeSpan elapsed)
        {
            // Negative spans clamp to zero, and the cast drops fractional milliseconds. Minutes
            // wrap at 100 and are padded to two digits, seconds to two and milliseconds to three.
            // For example, 83,456.7 ms becomes 83456, giving minutes 01, seconds 23 and
            // milliseconds 456, while 6,000,000 ms (100 minutes) shows its minutes as 00.
            long ms = Math.Max((long)elapsed.TotalMilliseconds, 0);
            return text.Format("smoothness.clock", (ms / 60000 % 100).ToString("00", CultureInfo.InvariantCulture),
                (ms / 1000 % 60).ToString("00", CultureInfo.InvariantCulture), (ms % 1000).ToString("000", CultureInfo.InvariantCulture));
        }
    }
}
