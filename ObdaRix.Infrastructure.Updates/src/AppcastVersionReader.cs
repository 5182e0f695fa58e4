using System.Net.Http;
using System.Xml;
using System.Xml.Linq;

namespace ObdaRix.Infrastructure.Updates;

/// <summary>
/// Reads which version the update feed offers, for the moment WinSparkle reports it found one: its
/// callback says only that there is an update, not which.
/// </summary>
internal sealed class AppcastVersionReader(string appcastUrl, HttpClient http)
{
    private static readonly XNamespace Sparkle = "http://www.andymatuschak.org/xml-namespaces/sparkle";

    /// <summary>The newest Windows item's version as shown to people, or null when the feed cannot be read or has no Windows item.</summary>
    public string? Read()
    {
        try
        {
            using var response = http.Send(new HttpRequestMessage(HttpMethod.Get, appcastUrl));
            response.EnsureSuccessStatusCode();
            using var feed = response.Content.ReadAsStream();
            return Newest(XDocument.Load(feed));
        }
        catch (Exception failure) when (failure is HttpRequestException or IOException or XmlException or TaskCanceledException)
        {
            return null;
        }
    }

    /// <summary>
    /// Takes each item's version as WinSparkle does: from the item's sparkle elements, else from its
    /// enclosure's attributes; items whose enclosure names another system are passed over.
    /// </summary>
    internal static string? Newest(XDocument feed) => feed.Descendants("item")
        .Select(item => (Item: item, Enclosure: item.Element("enclosure")))
        .Where(entry => (string?)entry.Enclosure?.Attribute(Sparkle + "os") is null or "windows" or "windows-x64" or "windows-arm64" or "windows-x86")
        .Select(entry => (
            Version: (string?)entry.Item.Element(Sparkle + "version") ?? (string?)entry.Enclosure?.Attribute(Sparkle + "version"),
            Shown: (string?)entry.Item.Element(Sparkle + "shortVersionString") ?? (string?)entry.Enclosure?.Attribute(Sparkle + "shortVersionString")))
        .Where(entry => entry.Version is not null)
        .DefaultIfEmpty()
        .MaxBy(entry => Version.TryParse(entry.Version, out var version) ? version : new Version()) is { Version: { } newest } found
            ? found.Shown ?? newest
            : null;
}
