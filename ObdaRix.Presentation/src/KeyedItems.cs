using System.Collections.ObjectModel;

namespace ObdaRix.Presentation;

/// <summary>
/// Keeps a collection of items showing the wanted ids in the wanted order, reusing the
/// ones there are and moving them rather than replacing them - so that a list shows what
/// remains of it while it changes, instead of blanking and redrawing.
///
/// The viewmodel decides the list; the view only draws it.
/// </summary>
internal static class KeyedItems
{
    /// <summary>
    /// Sets items to the wanted ids - make is asked, for an id there was none of, with the
    /// position it is to be inserted at.
    /// </summary>
    public static void Sync<T, TKey>(
        ObservableCollection<T> items, IReadOnlyList<TKey> wanted, Func<T, TKey> idOf, Func<int, T> make)
        where TKey : IEquatable<TKey>
    {
        // Removal runs from the end so the indexes not yet visited stay valid after each RemoveAt.
        for (var i = items.Count - 1; i >= 0; i--)
        {
            // Contains and IndexOf scan linearly, so a sync costs about items times wanted
            // comparisons.
            if (!wanted.Contains(idOf(items[i])))
            {
                items.RemoveAt(i);
            }
        }

        // After the removals every item left is wanted, so fixing positions 0 up to the end in
        // turn leaves items equal to wanted; for example [b, a] wanted as [a, c, b] moves a to 0
        // then inserts c at 1.
        for (var position = 0; position < wanted.Count; position++)
        {
            var current = IndexOf(items, wanted[position], idOf);
            if (current < 0)
            {
                items.Insert(position, make(position));
            }
            else if (current != position)
            {
                items.Move(current, position);
            }
        }
    }

    private static int IndexOf<T, TKey>(ObservableCollection<T> items, TKey id, Func<T, TKey> idOf)
        where TKey : IEquatable<TKey>
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (idOf(items[i]).Equals(id))
            {
                return i;
            }
        }
        return -1;
    }
}
