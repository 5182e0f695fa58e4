using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObdaRix.Presentation;

/// <summary>
/// Lets UI bind to the presentation layer — a thin base for
/// observable subjects: notify the change, and stand still when the value does.
/// </summary>
public abstract class Observable : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores value under field and notifies, but only when it differs.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        // The default comparer is used, so records compare by value and references by identity.
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }
        field = value;
        // CallerMemberName fills name with the calling property, so it is only null if a caller
        // passes null explicitly.
        Raise(name!);
        return true;
    }

    /// <summary>Notifies that every property of this subject may have changed.</summary>
    public void Reread() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));

    /// <summary>Notifies a derived property — one with no field behind it.</summary>
    protected void Raise(params ReadOnlySpan<string> names)
    {
        foreach (var name in names)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
