using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ObdaRix.Tests.Text;

/// <summary>
/// The words live in ObdaRix.Presentation/Strings/en-US: keys starting "win." in Windows.resw, the rest in
/// Resources.resw, each under its dotted key as the data name. The keys asked for are read off the source: every
/// dotted key literal in the Text classes, catalogue lookups and x:Uid in Presentation and App, plural keys as
/// "_one"/"_other", acknowledgement notices, and keys built from a Domain enum or the swatch names.
/// </summary>
public sealed class ResourceKeysTests
{
    private static readonly string Root = FindRoot(AppContext.BaseDirectory);
    private static readonly Regex Key = new(@"""([a-z][A-Za-z0-9]*(?:\.[A-Za-z0-9]+)+)""");
    private static readonly string[] TextFiles = Sources("ObdaRix.Text", "*.cs");
    private static readonly string[] UiFiles = [.. Sources("ObdaRix.Presentation", "*.cs"), .. Sources("ObdaRix.App", "*.cs")];
    private static readonly Dictionary<string, string> Words = Resw("Resources").Concat(Resw("Windows"))
        .ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);

    [Fact]
    public void EveryAskedKeyIsThereAndInTheRightFile()
    {
        var (asked, _) = Asked();
        var uids = Sources("ObdaRix.Presentation", "*.xaml").Concat(Sources("ObdaRix.App", "*.xaml"))
            .SelectMany(xaml => Regex.Matches(xaml, @"x:Uid=""/?([^""]+)""").Select(match => match.Groups[1].Value));

        var missing = asked.Where(key => !Words.ContainsKey(key)).Order().ToList();
        var unmatchedUids = uids.Where(uid => !Words.Keys.Any(key => key.StartsWith(uid + ".", StringComparison.OrdinalIgnoreCase))).ToList();

        Assert.Empty(missing);
        Assert.Empty(unmatchedUids);
        Assert.All(Resw("Windows").Keys, key => Assert.StartsWith("win.", key));
        Assert.DoesNotContain(Resw("Resources").Keys, key => key.StartsWith("win.", StringComparison.Ordinal));
        // MakePri refuses a name that is both an entry and the start of another ("a.b" and "a.b.c").
        Assert.DoesNotContain(Words.Keys, key => Words.Keys.Any(other => other.StartsWith(key + ".", StringComparison.OrdinalIgnoreCase)));
    }

    [Fact]
    public void EachFormatKeyTakesExactlyItsCallersArguments()
    {
        var (asked, arguments) = Asked();

        foreach (var key in asked.Where(Words.ContainsKey))
        {
            var used = Regex.Matches(Words[key].Replace("{{", "").Replace("}}", ""), @"\{(\d+)[,:}]")
                .Select(match => int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)).ToHashSet();
            foreach (var count in arguments.GetValueOrDefault(key) ?? [0])
            {
                Assert.True(used.SetEquals(Enumerable.Range(0, count)), $"{key} has {{{string.Join(",", used)}}} for {count} argument(s)");
                if (count > 0) _ = string.Format(CultureInfo.InvariantCulture, Words[key], new object[count]);
            }
        }
    }

    /// <summary>Every key asked for, and for each key passed to Format or Plural the argument counts it gets
    /// (a plural's count is its {0}).</summary>
    private static (HashSet<string> Asked, Dictionary<string, HashSet<int>> Arguments) Asked()
    {
        var asked = TextFiles.SelectMany(source => Key.Matches(source).Select(match => match.Groups[1].Value)).ToHashSet();
        var arguments = new Dictionary<string, HashSet<int>>();
        var plurals = new HashSet<string>();
        foreach (var source in TextFiles.Concat(UiFiles))
        {
            var ui = !TextFiles.Contains(source);
            foreach (Match call in Regex.Matches(source, ui ? @"\b(?:Catalog|catalog|text)\.(Get|Format|Plural)\(" : @"\b(Get|Format|Plural)\("))
            {
                var passed = Arguments(source, call.Index + call.Length);
                foreach (var key in Key.Matches(passed[0]).Select(match => match.Groups[1].Value))
                {
                    asked.Add(key);
                    if (call.Groups[1].Value == "Plural") plurals.Add(key);
                    if (call.Groups[1].Value != "Get") (arguments.TryGetValue(key, out var counts) ? counts : arguments[key] = []).Add(passed.Count - 1);
                }
            }

            asked.UnionWith(Regex.Matches(source, @"\bEntry\(\s*""([^""]+)""").Select(match => match.Groups[1].Value + "Notice"));
            foreach (Match built in Regex.Matches(source, @"\$""([a-z][\w.]*)\{([^}]+)\}"""))
                asked.UnionWith(Names(source, built.Groups[2].Value).Select(name => built.Groups[1].Value + name));
        }

        // A plural form "key#one" is named "key_one" in the maps, since a resource name ends at '#'
        // (ResourceLoaderText reads it so).
        foreach (var key in plurals)
        {
            asked.Remove(key);
            asked.UnionWith([key + "_one", key + "_other"]);
            if (arguments.Remove(key, out var counts)) arguments[key + "_one"] = arguments[key + "_other"] = counts;
        }

        return (asked, arguments);
    }

    /// <summary>What a key built as prefix + {hole} can end in: the swatch names, or the members (but None) of
    /// the Domain enum that the hole's parameter is declared as.</summary>
    private static IEnumerable<string> Names(string source, string hole)
    {
        var domain = string.Join("\n", Sources("ObdaRix.Domain", "*.cs"));
        if (hole.StartsWith("MarkColour.SwatchName(", StringComparison.Ordinal))
            return Regex.Matches(domain, @"\(\s*""([a-z]+)"",\s*new\(").Select(match => CultureInfo.InvariantCulture.TextInfo.ToTitleCase(match.Groups[1].Value));
        var type = Regex.Match(source, @"\b(\w+)\s+" + Regex.Escape(hole) + @"\s*[,)]").Groups[1].Value;
        var members = Regex.Match(domain, @"\benum\s+" + type + @"\b[^{]*\{([^}]*)\}");
        Assert.True(type.Length > 0 && members.Success, $"No way to list the keys built from {{{hole}}}");
        return members.Groups[1].Value.Split(',').Select(member => member.Split('=')[0].Trim()).Where(member => member is not ("" or "None"));
    }

    /// <summary>The top-level arguments of the call whose '(' ends just before <paramref name="at"/>.</summary>
    private static List<string> Arguments(string source, int at)
    {
        var found = new List<string>();
        for (int depth = 0, start = at, i = at; i < source.Length; i++)
        {
            switch (source[i])
            {
                case '"' or '\'':
                    for (var quote = source[i++]; source[i] != quote; i += source[i] == '\\' ? 2 : 1) { }
                    break;
                case '(' or '[' or '{': depth++; break;
                case ')' or ']' or '}' when depth > 0: depth--; break;
                case ')': found.Add(source[start..i]); return found;
                case ',' when depth == 0: found.Add(source[start..i]); start = i + 1; break;
            }
        }

        return found;
    }

    private static Dictionary<string, string> Resw(string map) =>
        XDocument.Load(Path.Combine(Root, "ObdaRix.Presentation", "Strings", "en-US", map + ".resw")).Root!
            .Elements("data").ToDictionary(data => (string)data.Attribute("name")!, data => (string?)data.Element("value") ?? "");

    /// <summary>The files of a folder's src, with comments and #if false blocks taken out.</summary>
    private static string[] Sources(string folder, string pattern) =>
        [.. Directory.EnumerateFiles(Path.Combine(Root, folder, "src"), pattern, SearchOption.AllDirectories)
            .Select(file => Regex.Replace(Regex.Replace(File.ReadAllText(file), @"#if false\b.*?#endif", "", RegexOptions.Singleline),
                @"^\s*//.*$|//[^\n""]*$", "", RegexOptions.Multiline))];

    private static string FindRoot(string directory) =>
        File.Exists(Path.Combine(directory, "ObdaRix.sln")) ? directory : FindRoot(Path.GetDirectoryName(directory.TrimEnd(Path.DirectorySeparatorChar))!);
}
