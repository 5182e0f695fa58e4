using System.Xml.Linq;
using ObdaRix.Infrastructure.Updates;

namespace ObdaRix.Tests.Infrastructure;

/// <summary>Which version the update feed offers this PC.</summary>
public sealed class AppcastVersionReaderTests
{
    private const string Item = """<item><enclosure url="https://example.com/{0}" sparkle:os="{0}" sparkle:version="{1}" sparkle:shortVersionString="{2}" /></item>""";

    [Theory]
    [InlineData("macos:9.0.0.1:9.0|windows:2.1.0.7:2.1|windows-x64:2.0.3.1:2.0.3", "2.1")]
    [InlineData("macos:9.0.0.1:9.0", null)]
    [InlineData("", null)]
    public void The_newest_Windows_item_is_offered_and_a_feed_without_one_offers_none(string items, string? offered)
    {
        // Each item is "os:version:short". The string[] from Split is passed as the format
        // arguments, so its parts fill {0}, {1} and {2}.
        var feed = XDocument.Parse($"""<rss xmlns:sparkle="http://www.andymatuschak.org/xml-namespaces/sparkle"><channel>{string.Concat(
            items.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(item => string.Format(Item, item.Split(':'))))}</channel></rss>""");

        // The short version string is what is offered, not the full version.
        Assert.Equal(offered, AppcastVersionReader.Newest(feed));
    }
}
