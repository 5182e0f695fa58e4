/*
 * Shared window setup for WinUI 3 screens. Prepare sets title, icons and backdrop, then centres
 * the window once its content loads; the other helpers place windows, make floating windows and
 * tie event handlers to a window's lifetime. WhenClosed is the common piece: each helper that
 * subscribes to Activated registers the matching removal through it, so handlers are detached when
 * the window closes.
 */
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using System;
using System.Drawing;
using System.IO;
using Windows.Foundation;
using Windows.Graphics;
using WinRT.Interop;

namespace ObdaRix.Presentation;

// 各画面の初期化で同じだった部品。挙動が揃うように一か所へ置く。
internal static class WindowSetup
{
	private static readonly string AppIconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "ObdaRix.ico");
	/// <summary>
	/// Each icon file is read at the given size on first use, then shared by every window.
	/// </summary>
	private static readonly Lazy<Icon> TitleBarIcon = new(() => new Icon(AppIconPath, 24, 24));
	private static readonly Lazy<Icon> TaskbarIcon = new(() => new Icon(AppIconPath, 48, 48));

	// 題名、アイコン、Mica の背景を整え、読み込み後に主画面の作業領域の中央へ置く
	public static void Prepare(Window window, object bindings, string title, int width, int height)
	{
		ReleaseBindingsOnClose(window, bindings);
		window.Title = title;
		window.AppWindow.SetTitleBarIcon(Win32Interop.GetIconIdFromIcon(TitleBarIcon.Value.Handle));
		window.AppWindow.SetTaskbarIcon(Win32Interop.GetIconIdFromIcon(TaskbarIcon.Value.Handle));
		window.SystemBackdrop = new MicaBackdrop();
		window.AppWindow.TitleBar.PreferredTheme = TitleBarTheme.UseDefaultAppMode;
		// Window.Content must be a FrameworkElement, or the cast throws.
		FrameworkElement root = (FrameworkElement)window.Content;
		root.Loaded += (_, _) =>
		{
			// Width and height are view units scaled to physical pixels; 400 by 300 at scale 1.5
			// becomes 600 by 450, centred in the work area of the window's display, or of the
			// primary one.
			double scale = root.XamlRoot.RasterizationScale;
			SizeInt32 size = new SizeInt32((int)(width * scale), (int)(height * scale));
			RectInt32 work = DisplayArea.GetFromWindowId(window.AppWindow.Id, DisplayAreaFallback.Primary).WorkArea;
			window.AppWindow.MoveAndResize(new RectInt32(work.X + (work.Width - size.Width) / 2, work.Y + (work.Height - size.Height) / 2, size.Width, size.Height));
		};
	}

	// 窓の Win32 ハンドルを返す
	public static IntPtr Handle(Window window)
	{
		return WinRT.Interop.WindowNative.GetWindowHandle(window);
	}

	// 窓を置く。位置か大きさが指定どおりにならなかったときはもう一度置く
	public static void Place(AppWindow window, RectInt32 frame)
	{
		window.MoveAndResize(frame);
		// Compares the actual position and size with the request and retries once only.
		if (window.Position != new PointInt32(frame.X, frame.Y) || window.Size != new SizeInt32(frame.Width, frame.Height))
		{
			window.MoveAndResize(frame);
		}
	}

	// 窓が前面に来るたびに自動起動の状態を読み直す
	public static void RefreshOnActivation(Window window, StartupSwitch startup)
	{
		TypedEventHandler<object, WindowActivatedEventArgs> activated = (_, args) =>
		{
			// Code and pointer activation both refresh; losing focus does not.
			if (args.WindowActivationState != WindowActivationState.Deactivated)
			{
				startup.Refresh();
			}
		};
		window.Activated += activated;
		WhenClosed(window, () => window.Activated -= activated);
	}

	// 窓が閉じたときに一度だけ closed を呼ぶ
	public static void WhenClosed(Window window, Action closed)
	{
		TypedEventHandler<object, WindowEventArgs> handler = null;
		handler = (_, _) =>
		{
			// Removing itself first makes closed run at most once.
			window.Closed -= handler;
			closed();
		};
		window.Closed += handler;
	}

	// 窓が閉じたときに bindings の Activated を窓から外す
	public static void ReleaseBindingsOnClose(Window window, object bindings)
	{
		// Binds by reflection to an instance method named Activated on bindings; CreateDelegate
		// throws if none matches the signature. The removal only takes effect if that same method
		// on that same object was added to window.Activated, since delegates compare by target and
		// method.
		var activated = (TypedEventHandler<object, WindowActivatedEventArgs>)Delegate.CreateDelegate(
			typeof(TypedEventHandler<object, WindowActivatedEventArgs>), bindings, "Activated");
		WhenClosed(window, () => window.Activated -= activated);
	}

	// 常に前面に出し、大きさを変えられず、タスクバーや Alt+Tab に出ない窓にする
	public static void Floating(Window window, bool framed)
	{
		var presenter = OverlappedPresenter.Create();
		// The border follows framed; the title bar is never shown.
		presenter.SetBorderAndTitleBar(framed, false);
		presenter.IsAlwaysOnTop = true;
		presenter.IsResizable = false;
		presenter.IsMaximizable = false;
		presenter.IsMinimizable = false;
		window.AppWindow.SetPresenter(presenter);
		window.AppWindow.IsShownInSwitchers = false;
	}
}
