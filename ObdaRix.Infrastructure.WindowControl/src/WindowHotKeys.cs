/*
 * Gives each row and key pair its own hotkey id. It registers a row's keys on one HotKeyThread and
 * turns a pressed id back into its row and key for the Pressed event. Register and Unregister pass
 * the thread a test that picks out one row's ids by decoding them.
 */
namespace ObdaRix.Infrastructure.WindowControl;

using ObdaRix.Application;
using ObdaRix.Domain;

/// <summary>
/// Registers global key combinations for window shortcut rows on a
/// HotKeyThread and reports which row and key was pressed.
/// </summary>
public sealed class WindowHotKeys : IWindowHotKeys
{
	private static readonly int IdsPerRow = Enum.GetValues<ShortcutKey>().Length;

	private readonly HotKeyThread thread;

	public WindowHotKeys(ILog log) =>
		thread = new HotKeyThread("Window", log, id => Pressed?.Invoke(RowOf(id), KeyOf(id)));

	public event Action<WindowShortcutRow, ShortcutKey>? Pressed;

	public IReadOnlyDictionary<ShortcutKey, HotKeyRegistration> Register(WindowShortcutRow row, ShortcutModifiers modifiers, IReadOnlyCollection<ShortcutKey> keys)
	{
		var results = thread.Register([.. keys.Select(key => (Id(row, key), modifiers, VirtualKey(key)))], id => RowOf(id) == row);
		return results.ToDictionary(result => KeyOf(result.Key), result => result.Value);
	}

	public void Unregister(WindowShortcutRow row) => thread.Unregister(id => RowOf(id) == row);

	public void Dispose() => thread.Dispose();

	/// <summary>
	/// Digits become character codes: Digit3 gives '1' + 2.
	/// </summary>
	internal static uint VirtualKey(ShortcutKey key) => key switch
	{
		ShortcutKey.LeftArrow  => 0x25,
		ShortcutKey.RightArrow => 0x27,
		ShortcutKey.UpArrow    => 0x26,
		ShortcutKey.DownArrow  => 0x28,
		ShortcutKey.U     => 0x55,
		ShortcutKey.I     => 0x49,
		ShortcutKey.J     => 0x4A,
		ShortcutKey.K     => 0x4B,
		ShortcutKey.P     => 0x50,
		_                 => '1' + ((uint)key - (uint)ShortcutKey.Digit1),
	};

	/// <summary>
	/// With N keys per row, row 2 and key 3 give 2N + 4. RowOf then gives (2N + 3) / N = 2 and
	/// KeyOf gives 3, as long as key values stay below N. The + 1 keeps every id above zero.
	/// </summary>
	private static int Id(WindowShortcutRow row, ShortcutKey key) => ((int)row * IdsPerRow) + (int)key + 1;

	private static WindowShortcutRow RowOf(int id) => (WindowShortcutRow)((id - 1) / IdsPerRow);

	private static ShortcutKey KeyOf(int id) => (ShortcutKey)((id - 1) % IdsPerRow);
}
