/*
 * Keeps each generated ComboBoxItem's enabled state in step with its ChoiceOption's IsEnabled
 * flag. Preparing a container copies the flag and subscribes a handler to the option's change
 * events. Clearing the container removes that same handler before the container is reused.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

public sealed class ChoiceComboBox : ComboBox
{
    /// <summary>
    /// Holds each container's handler so clearing can unsubscribe it. The table's weak keys keep no
    /// container alive.
    /// </summary>
    private readonly ConditionalWeakTable<ComboBoxItem, PropertyChangedEventHandler> handlers = new();

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
        base.PrepareContainerForItemOverride(element, item);

        if (element is not ComboBoxItem container || item is not ChoiceOption option)
            return;

        container.IsEnabled = option.IsEnabled;

        // Re-reads IsEnabled on any property change, whichever property was named.
        PropertyChangedEventHandler handler = (_, _) => container.IsEnabled = option.IsEnabled;
        handlers.AddOrUpdate(container, handler);
        option.PropertyChanged += handler;
    }

    protected override void ClearContainerForItemOverride(DependencyObject element, object item)
    {
        if (element is ComboBoxItem container && item is ChoiceOption option && handlers.TryGetValue(container, out PropertyChangedEventHandler? handler))
        {
            option.PropertyChanged -= handler;
            handlers.Remove(container);
        }

        base.ClearContainerForItemOverride(element, item);
    }
}
