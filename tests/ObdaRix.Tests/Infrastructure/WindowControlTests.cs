using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.WindowControl;

namespace ObdaRix.Tests.Infrastructure;

public sealed class WindowControlTests
{
    private const uint Own = 10;
    private static readonly WindowFacts Editor = new(1, "Notepad", 20, IsVisible: true, IsMinimised: false,
        IsCloaked: false, ExtendedStyle: 0, HasArea: true);

    [Fact]
    public void MonitorAreaIsTheMonitorAndItsWorkAreaInDesktopPixels()
    {
        var info = new MonitorList.MonitorInfo
        {
            Monitor = new WindowApi.Rect(-1920, 0, 0, 1080),
            Work = new WindowApi.Rect(-1920, 0, 0, 1032),
        };

        // The native rects are left, top, right and bottom, so (-1920, 0, 0, 1080) becomes a width
        // of 1920.
        Assert.Equal(new MonitorArea(new DesktopRect(-1920, 0, 1920, 1080), new DesktopRect(-1920, 0, 1920, 1032), 144),
            MonitorAreas.Of(info, 144));
    }

    [Theory]
    // A taskbar along the left of a second monitor: the frame moves right by its width.
    [InlineData(1920, 0, 1968, 0, 148, 50)]
    // A taskbar along the top of the first: the frame moves down by its height.
    [InlineData(0, 0, 0, 40, 100, 90)]
    public void KeptFrameIsPutOnTheScreenFromTheWorkAreaCorner(int monitorX, int monitorY, int workX, int workY, int x, int y)
    {
        var monitor = new MonitorArea(new DesktopRect(monitorX, monitorY, 1920, 1080),
            new DesktopRect(workX, workY, 1920 - (workX - monitorX), 1080 - (workY - monitorY)), 96);

        Assert.Equal(new DesktopRect(x, y, 800, 600), WorkspaceWindows.OnScreen(new DesktopRect(100, 50, 800, 600), monitor));
    }

    [Fact]
    public void WorkspaceKeepsMinimisedWindowsTheMenuWouldNotAct()
    {
        var minimised = Editor with { IsMinimised = true };

        Assert.True(WorkspaceWindows.IsAppWindow(minimised, Own));
        Assert.False(MenuTargets.IsCandidate(minimised, Own));
        // The minimised window is passed over, so the first candidate is handle 2.
        Assert.Equal(2, MenuTargets.First([minimised, Editor with { Handle = 2 }], Own));
    }

    [Theory]
    [InlineData("hidden")]
    [InlineData("own")]
    [InlineData("tool")]
    [InlineData("floating")]
    [InlineData("taskbar")]
    [InlineData("no area")]
    public void WorkspaceLeavesOutWhatIsNoAppWindow(string kind)
    {
        var window = kind switch
        {
            "hidden" => Editor with { IsVisible = false },
            "own" => Editor with { ProcessId = Own },
            "tool" => Editor with { ExtendedStyle = MenuTargets.ToolWindowStyle },
            "floating" => Editor with { ExtendedStyle = MenuTargets.NoActivateStyle },
            "taskbar" => Editor with { ClassName = "Shell_TrayWnd" },
            _ => Editor with { HasArea = false },
        };

        // Each kind is refused by the workspace and the menu alike.
        Assert.False(WorkspaceWindows.IsAppWindow(window, Own));
        Assert.False(MenuTargets.IsCandidate(window, Own));
    }

    [Theory]
    [InlineData("A", 0x41)]
    [InlineData("7", 0x37)]
    [InlineData("F1", 0x70)]
    [InlineData("F24", 0x87)]
    [InlineData("PrintScreen", 0x2C)]
    public void CaptureKeyNamesAreTheirVirtualKeys(string key, uint virtualKey) =>
        Assert.Equal(virtualKey, CaptureHotKeys.VirtualKey(key));

    [Theory]
    [InlineData(ShortcutKey.LeftArrow, 0x25)]
    [InlineData(ShortcutKey.DownArrow, 0x28)]
    [InlineData(ShortcutKey.K, 0x4B)]
    [InlineData(ShortcutKey.Digit1, 0x31)]
    [InlineData(ShortcutKey.Digit9, 0x39)]
    public void WindowShortcutKeysAreTheirVirtualKeys(ShortcutKey key, uint virtualKey) =>
        Assert.Equal(virtualKey, WindowHotKeys.VirtualKey(key));

    [Fact]
    public void HotKeysDoNotRepeatAndSayWhyTheyFailed()
    {
        // 0x4000, MOD_NOREPEAT, is always added, so holding the keys fires once. Alt is 1, Control
        // is 2 and Win is 8.
        Assert.Equal(0x4000u | 0x1 | 0x2 | 0x8, HotKeyThread.Flags(ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win));
        Assert.Equal(HotKeyRegistration.Succeeded, HotKeyThread.Result(true, 0));
        // ERROR_HOTKEY_ALREADY_REGISTERED: another app has it.
        Assert.Equal(HotKeyRegistration.Taken, HotKeyThread.Result(false, 1409));
        // Any other error code is a plain failure.
        Assert.Equal(HotKeyRegistration.Failed, HotKeyThread.Result(false, 5));
    }
}
