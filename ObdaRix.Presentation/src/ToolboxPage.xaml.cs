/*
 * A settings section page that loads its XAML layout on construction and re-reads its compiled
 * bindings whenever the base type requests a refresh.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Hosts capture-shortcut editor rows and reset-to-default controls.</summary>
public sealed partial class ToolboxPage : SettingsSection
{
	public ToolboxPage() => InitializeComponent();

	/// <summary>
	/// Bindings.Update re-evaluates every x:Bind compiled binding on this page at once, so the
	/// controls show the current source values.
	/// </summary>
	protected override void UpdateBindings() => Bindings.Update();
}
