using ObdaRix.Domain;

namespace ObdaRix.Presentation;

internal static class AppIdentity
{
    /// The first of every application, for the lists whose computer keeps
    /// none: their instances are one application's windows kept apart, and
    /// saving one saves them all.
    public static List<SavedApp> Distinct(IEnumerable<SavedApp> apps)
    {
        var distinct = new List<SavedApp>();
        // Keeps the first of each group in input order; each item is compared with every kept one,
        // so the cost grows with the square of the count.
        foreach (var app in apps.Where(app => !distinct.Any(app.IsSameApp)))
            distinct.Add(app);
        return distinct;
    }
}
