using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The link-choice log lines, the computer's side: the link choice, the routes this
/// display has been found over, and whether this computer may use each of them.</summary>
internal static class PathLines
{
    /// <summary>Which links the display is reachable over right now and which of them this
    /// computer may use: the auditable record of a choice, the usage rule among them.</summary>
    public static string Sightings(LinkChoiceFacts facts, LinkPreferences preferences)
    {
        // No sightings gives the fixed word rather than an empty list, so the line still reads as
        // a statement.
        if (facts.Sightings.Count == 0) return "none";
        IReadOnlyList<LinkInterface> candidates = LinkChoicePolicy.Candidates(facts, preferences);
        return string.Join(", ", facts.Sightings.Select(sighting =>
            $"{sighting.Id.Value} {sighting.Kind} {Usability(sighting, facts, candidates)}"));
    }

    /// <summary>The watch value: which interface the start would dial, or why it would not try.</summary>
    public static string Choice(LinkChoice choice) => choice switch
    {
        LinkChoice.Dial dial => $"dial {dial.Interface.Id.Value} {dial.Interface.Kind}",
        LinkChoice.Wait => "waits for a better link",
        LinkChoice.Unavailable unavailable => $"unavailable: {unavailable.Reason}",
        _ => "unknown",
    };

    /// <summary>The one-line statement of the outcome: the choice and the sightings it rests on.</summary>
    public static string Summary(string choice, string sightings) => "link choice " + choice + "; sightings " + sightings;

    private static string Usability(LinkInterface sighting, LinkChoiceFacts facts, IReadOnlyList<LinkInterface> candidates)
    {
        // Checks run from the most basic reason to the policy one, so each sighting reports only
        // the first rule that rules it out.
        if (!sighting.IsLive) return "unusable (not live)";
        if (!LinkChoicePolicy.IsCandidate(sighting)) return "unusable (kind unidentified)";
        if (LinkChoicePolicy.IsHeldBackForThunderbolt(facts, sighting)) return "unusable (held back for Thunderbolt)";
        // Compared by kind, not by interface, so a sighting counts as usable when any candidate of
        // its kind is allowed.
        return candidates.Any(candidate => candidate.Kind == sighting.Kind) ? "usable" : "unusable (not allowed)";
    }
}
