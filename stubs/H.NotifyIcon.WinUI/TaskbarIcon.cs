// Stand-in for H.NotifyIcon.WinUI (namespace H.NotifyIcon), used where the real library can't be had: its
// TaskbarIcon puts an icon in the Windows notification area (Shell_NotifyIcon), which exists on Windows only.
// Only the members ObdaRix.Presentation calls, with the real signatures; the icon keeps what it is given,
// is never shown and raises nothing.
using System.Windows.Input;
using H.NotifyIcon.Core;
using Microsoft.UI.Xaml;

namespace H.NotifyIcon;

/// <summary>Defines context menu modes.</summary>
public enum ContextMenuMode
{
    PopupMenu = 0,
}

public partial class TaskbarIcon : FrameworkElement, IDisposable
{
    /// <summary>The icon shown in the notification area.</summary>
    public System.Drawing.Icon? Icon { get; set; }

    public string? ToolTipText { get; set; }

    public PopupActivationMode MenuActivation { get; set; } = PopupActivationMode.RightClick;

    public ContextMenuMode ContextMenuMode { get; set; } = ContextMenuMode.PopupMenu;

    public ICommand? LeftClickCommand { get; set; }

    public ICommand? RightClickCommand { get; set; }

    /// <summary>Whether the icon has been created in the notification area.</summary>
    public bool IsCreated { get; private set; }

    /// <summary>Creates the icon; on Windows this also turns on Efficiency Mode by default.</summary>
    public void ForceCreate(bool enablesEfficiencyMode = true) => IsCreated = true;

    public void Dispose() => IsCreated = false;
}
