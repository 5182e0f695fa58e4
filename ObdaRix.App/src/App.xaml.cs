using Microsoft.UI.Xaml;

namespace ObdaRix.App;

/// <summary>The ObdaRix application.</summary>
public sealed partial class App : Microsoft.UI.Xaml.Application
{
    private readonly Composition composition;

    /// <summary>Initializes a new instance of the <see cref="App"/> class.</summary>
    /// <param name="composition">The composition.</param>
    internal App(Composition composition)
    {
        // The composition stays in this field for the life of the app, because OnLaunched only
        // starts it and the app never builds it again.
        this.composition = composition;
        // The app keeps running after its last window closes and only stops when shutdown is
        // requested explicitly.
        DispatcherShutdownMode = DispatcherShutdownMode.OnExplicitShutdown;
        InitializeComponent();
    }

    /// <inheritdoc/>
    protected override void OnLaunched(LaunchActivatedEventArgs args) => composition.Start();
}
