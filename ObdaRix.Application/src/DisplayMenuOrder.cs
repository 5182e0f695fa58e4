using System.Linq;

namespace ObdaRix.Application;

/// <summary>
/// The one order displays appear in the menu: by their names, ignoring case in the current culture. Displays that share a name
/// keep the order they came in.
/// </summary>
internal static class DisplayMenuOrder
{
    /// <summary>
    /// OrderBy is a stable sort, which is what keeps displays with equal names in their incoming
    /// order; the result depends on the current culture, so menus may order differently on
    /// differently set-up computers.
    /// </summary>
    public static IOrderedEnumerable<T> OrderByMenu<T>(this IEnumerable<T> displays, Func<T, string> name) => displays.OrderBy(name, StringComparer.CurrentCultureIgnoreCase);
}
