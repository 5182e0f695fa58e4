namespace ObdaRix.Domain;

/// <summary>Dodges a conflicting file name by adding the sender's computer and, where needed, a number.</summary>
public static class ConflictNames
{
    public static string Next(string name, string computer, Func<string, bool> isTaken)
    {
        var dot = name.LastIndexOf('.');
        // A leading dot or no dot leaves the whole name as the stem, so ".profile" becomes
        // ".profile (PC)".
        var (stem, extension) = dot <= 0 ? (name, string.Empty) : (name[..dot], name[dot..]);
        var candidate = $"{stem} ({computer}){extension}";

        // Numbering starts at 2 after the unnumbered try; the loop never ends if isTaken never
        // returns false.
        for (var n = 2; isTaken(candidate); n++)
            candidate = $"{stem} ({computer}) {n}{extension}";

        return candidate;
    }
}
