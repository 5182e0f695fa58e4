/*
 * Keeps an observable list of DisplayItem rows in step with each ComputerStatus. Known displays
 * come first, then, when listsNearby is set, nearby displays that are not already known. Show
 * drops rows whose id has just become nearby, syncs the list by id through KeyedItems, then
 * updates the items of the known displays.
 */
namespace ObdaRix.Presentation;

using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Domain;

public sealed class DisplayList(DisplayServices services, bool listsNearby)
{
    public ObservableCollection<DisplayItem> Items { get; } = [];

    public void Show(ComputerStatus status, DateTimeOffset now)
    {
        // A nearby display whose id is already among the known displays is left out.
        var nearby = listsNearby
            ? [.. status.Nearby.Where(display =>
                status.Displays.All(known => known.Id != display.Id))]
            : new List<NearbyDisplay>();
        HashSet<InstallationId> nearbyIds = [.. nearby.Select(display => display.Id)];
        List<(InstallationId Id, string Name)> wanted =
        [
            .. status.Displays.Select(display => (display.Id, display.Name)),
            .. nearby.Select(display => (display.Id, display.Name)),
        ];

        // The loop runs backwards so RemoveAt does not shift indices it has yet to visit. It
        // removes rows whose id has become nearby since the last Show, so Sync creates fresh items
        // for them.
        for (var index = Items.Count - 1; index >= 0; index--)
        {
            if (nearbyIds.Contains(Items[index].Id)
                && !shownNearby.Contains(Items[index].Id))
            {
                Items.RemoveAt(index);
            }
        }

        KeyedItems.Sync(Items, wanted.ConvertAll(display => display.Id),
            item => item.Id, index => new(wanted[index].Id,
                wanted[index].Name, services));

        shownNearby = nearbyIds;
        var pattern = status.Pattern is null
            ? null
            : status.Displays.FirstOrDefault(display => display.Id == status.Pattern.Display);

        // Zip pairs the displays with Items by position, so nearby rows past the number of known
        // displays get no Update.
        foreach (var (display, item) in status.Displays.Zip(Items))
        {
            item.Update(display, now);
            // The pattern display's name goes to every other row, and the pattern display itself
            // gets null.
            item.Smoothness.Show(display.Smoothness, display.Name,
                pattern?.Id == display.Id ? null : pattern?.Name, now);
        }
    }

    readonly DisplayServices services = services;
    readonly bool listsNearby = listsNearby;
    HashSet<InstallationId> shownNearby = [];
}
