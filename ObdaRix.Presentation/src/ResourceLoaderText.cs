using Microsoft.Windows.ApplicationModel.Resources;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>The shell's words, read from the bundled resource map.</summary>
///
/// <remarks>Keys arrive dotted, while the resource maps name their
/// entries with slashes, so the conversion happens here, in one place.
///
/// Two trees: keys that start with <c>win.</c> are read from
/// <c>Windows</c>; every other key is read from <c>Resources</c>.</remarks>
public sealed class ResourceLoaderText : ITextSource
{
    /// <summary>
    /// Each map is the subtree named by the assembly name, a slash, then the file. Both maps are
    /// built once, at construction.
    /// </summary>
    private static ResourceMap Map(string file) => new ResourceManager()
        .MainResourceMap.GetSubtree(typeof(ResourceLoaderText).Assembly.GetName().Name + '/' + file);

    private const string WindowsPrefix = "win.";

    private readonly ResourceMap generated = Map("Resources");
    private readonly ResourceMap windows = Map("Windows");

    /// <summary>
    /// Ordinal prefix test. The prefix stays in the key, so "win.a.b" is read as "win/a/b" from
    /// Windows. A missing entry yields null. A resource name ends at '#', so a plural form
    /// "a.b#one" is named "a.b_one" in the maps and read as "a/b_one".
    /// </summary>
    public string? Find(string key) =>
        (key.StartsWith(WindowsPrefix, StringComparison.Ordinal) ? windows : generated)
            .TryGetValue(key.Replace('.', '/').Replace('#', '_'))?.ValueAsString;
}
