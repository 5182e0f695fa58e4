using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Registers the capture shortcuts on a <see cref="HotKeyThread"/> of their own, as one group,
/// and reports which capture action was pressed.
/// </summary>
public sealed class CaptureHotKeys : ICaptureHotKeys, IDisposable
{
    /// <summary>VK_SNAPSHOT, and VK_F1, which F2 to F24 follow.</summary>
    private const uint PrintScreenKey = 0x2C, F1Key = 0x70;

    private readonly HotKeyThread thread;

    public CaptureHotKeys(ILog log) =>
        thread = new HotKeyThread("Capture", log, id => Pressed?.Invoke(ActionOf(id)));

    public event Action<CaptureAction>? Pressed;

    /// <summary>Every shortcut registered before is let go first, so the group is exactly what is asked for.</summary>
    public IReadOnlyDictionary<CaptureAction, HotKeyRegistration> Register(IReadOnlyDictionary<CaptureAction, CaptureShortcut> shortcuts)
    {
        var results = thread.Register([.. shortcuts.Select(pair => (Id(pair.Key), pair.Value.Modifiers, VirtualKey(pair.Value.Key)))], _ => true);
        return results.ToDictionary(result => ActionOf(result.Key), result => result.Value);
    }

    public void Unregister() => thread.Unregister(_ => true);

    public void Dispose() => thread.Dispose();

    /// <summary>
    /// The virtual key of a capture key name: "A"-"Z" and "0"-"9" are their own characters,
    /// "F1"-"F24" run on from VK_F1, and "PrintScreen" is VK_SNAPSHOT.
    /// </summary>
    internal static uint VirtualKey(string key) =>
        key == "PrintScreen" ? PrintScreenKey
        : CaptureShortcut.FunctionNumber(key) is { } number ? F1Key + (uint)number - 1
        : key[0];

    /// <summary>Ids start at 1, as for the window shortcuts.</summary>
    private static int Id(CaptureAction action) => (int)action + 1;

    private static CaptureAction ActionOf(int id) => (CaptureAction)(id - 1);
}
