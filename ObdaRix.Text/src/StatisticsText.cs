/*
 * Formats the statistics overlay's texts from the wrapped TextCatalog: codec names, frame rates,
 * bitrates, dropped frames and the encryption line.
 */
using ObdaRix.Domain;

namespace ObdaRix.Text
{
    public sealed class StatisticsText
    {
        private readonly TextCatalog text;

        public StatisticsText(TextCatalog text) => this.text = text;

        public string ShowInMenu => text.Get("advanced.menuStatistics");

        public string Encryption => text.Format("statistics.encryptionLine", text.Get("statistics.encryptionOn"));

        public string Encoding(CodecKind codec, bool hasTileLayer)
        {
            var name = text.CodecName(codec, text.Get("statistics.raw"));
            // Raw codecs are named with the statistics.raw text. When a tile layer is present, the
            // name is combined with the advanced.bc7 label through statistics.withBC7.
            return hasTileLayer ? text.Format("statistics.withBC7", name, text.Get("advanced.bc7")) : name;
        }

        public string FrameRate(FrameRate rate) => text.Spaced(text.Whole(rate.FramesPerSecond), "unit.framesPerSecond");
        public string Megabits(double megabits) => text.Decimal(megabits, "unit.megabits");
        public string Dropped(long framesPerSecond) => text.Plural("statistics.dropped", framesPerSecond);
    }
}
