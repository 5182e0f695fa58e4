using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Input.Native;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Escape pressed anywhere, whichever window has the keyboard: a low-level keyboard hook on a thread of
/// its own for each watch. The key still goes on to that window.
/// </summary>
public sealed class EscapeKey : IEscapeKey
{
    private const int KeyboardHookKind = 13;                    // WH_KEYBOARD_LL
    private const uint QuitMessage = 0x0012;                    // WM_QUIT
    private const uint KeyReleased = 0x80;                      // LLKHF_UP

    [ThreadStatic] private static Action? pressedHere;

    public IDisposable Watch(Action pressed)
    {
        var watching = new Watching(pressed);
        watching.Start();
        return watching;
    }

    // Only the key going down counts; held down, it repeats as Windows repeats it.
    [UnmanagedCallersOnly(CallConvs = new[] { typeof(CallConvStdcall) })]
    private static unsafe nint OnKeyboard(int code, nuint message, nint data)
    {
        if (code >= 0 && pressedHere is { } pressed)
        {
            var key = (WindowApi.KeyboardHookData*)data;
            if (key->VirtualKey == (uint)VirtualKey.Escape && (key->Flags & KeyReleased) == 0)
                pressed();
        }
        return LowLevelHooks.CallNextHookEx(0, code, message, data);
    }

    private sealed class Watching(Action pressed) : IDisposable
    {
        private Thread? thread;
        private uint threadId;

        /// <summary>Returns once the hook is in place, or Windows refused it.</summary>
        public void Start()
        {
            var installed = new TaskCompletionSource<bool>();
            thread = new Thread(() => Run(installed)) { IsBackground = true, Name = "Escape key" };
            thread.Start();
            if (!installed.Task.GetAwaiter().GetResult())
            {
                thread.Join();
                thread = null;
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref thread, null) is not { } running)
                return;
            LowLevelHooks.PostThreadMessage(threadId, QuitMessage, 0, 0);
            // A watch ended from its own callback lets its thread finish on its own.
            if (running != Thread.CurrentThread)
                running.Join();
        }

        private unsafe void Run(TaskCompletionSource<bool> installed)
        {
            threadId = LowLevelHooks.GetCurrentThreadId();
            pressedHere = pressed;
            var hook = WindowApi.SetWindowsHookEx(KeyboardHookKind, &OnKeyboard, Kernel32.GetModuleHandle(null), 0);
            installed.SetResult(hook != 0);
            if (hook == 0)
                return;
            // The loop serves the hook until Dispose posts the quit message.
            HiddenWindow.Pump();
            WindowApi.UnhookWindowsHookEx(hook);
        }
    }
}
