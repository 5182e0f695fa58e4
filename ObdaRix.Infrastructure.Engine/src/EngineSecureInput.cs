using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>Secure Input answers: the OS protection state of the
/// session that owns the engine.</summary>
public static unsafe class EngineSecureInput
{
    /// <summary>The exact length of a query and of its answer; the check
    /// spares the pinning call.</summary>
    private const int MessageSize = 48;
    private static Action? focusMoved;

    /// <returns>True if the engine accepted the messages.</returns>
    public static bool Write(ReadOnlySpan<byte> messages)
    {
        // Pinned for the native call only; the engine must not keep the pointer after it returns.
        fixed (byte* addressed = messages)
            return EngineNative.SecureInputWrite(addressed, (uint)messages.Length)
                == EngineNative.Result.Ok;
    }

    /// <returns>True if the answer was written; false if the engine
    /// refused or the sizes disagree.</returns>
    public static bool Query(ReadOnlySpan<byte> query, Span<byte> answer)
    {
        // Both spans must be exactly MessageSize; any other length returns false before anything
        // is pinned.
        if (query.Length != MessageSize || answer.Length != MessageSize) return false;
        fixed (byte* queried = query)
        fixed (byte* filled = answer)
            return EngineNative.SecureInputQuery(queried, filled) == EngineNative.Result.Ok;
    }

    public static void Release() => EngineNative.SecureInputRelease();

    /// <summary>Calls <paramref name="moved"/> whenever the focus on the secure desktop moves; null ends the watch.</summary>
    public static void Watch(Action? moved)
    {
        Volatile.Write(ref focusMoved, moved);
        EngineNative.SecureInputWatch(moved is null ? null : &FocusMoved);
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void FocusMoved() => Volatile.Read(ref focusMoved)?.Invoke();
}
