/*
 * Sets up hidden windows that exist only to receive messages. Register must first record a window
 * class with an unmanaged window procedure, Create then makes a window of that class, and Pump
 * runs the message loop that delivers its messages. Windows belong to the thread that creates
 * them, so Pump must run on the thread that called Create.
 */
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

internal static partial class HiddenWindow
{
    /// <summary>
    /// Passing this as the parent to Create makes a message-only window, which is never shown and
    /// gets no broadcast messages.
    /// </summary>
    public const nint MessageOnly = -3;

    private const int ErrorClassAlreadyExists = 1410;

    [LibraryImport("user32.dll", EntryPoint = "DefWindowProcW")]
    public static partial nint DefWindowProc(nint window, uint message, nuint wParam, nint lParam);

    public static unsafe bool Register(string className, delegate* unmanaged[Stdcall]<nint, uint, nuint, nint, nint> procedure)
    {
        fixed (char* name = className)
        {
            WindowClass windowClass = new()
            {
                Size = (uint)sizeof(WindowClass),
                Procedure = procedure,
                Instance = Kernel32.GetModuleHandle(null),
                ClassName = name,
            };

            if (RegisterClassExW(&windowClass) != 0)
            {
                return true;
            }

            // SetLastError on the import makes the error readable here; a class already registered
            // under this name counts as success, so repeated calls still return true.
            return Marshal.GetLastPInvokeError() == ErrorClassAlreadyExists;
        }
    }

    public static nint Create(string className, nint parent = 0)
    {
        return WindowApi.CreateWindowEx(
            0,
            className,
            null,
            0,
            0,
            0,
            0,
            0,
            parent,
            0,
            Kernel32.GetModuleHandle(null),
            0);
    }

    public static void Pump()
    {
        // GetMessage returns 0 for WM_QUIT and -1 on error, and both end the loop.
        while (WindowApi.GetMessage(out var message, 0, 0, 0) > 0)
        {
            WindowApi.DispatchMessage(in message);
        }
    }

    private struct WindowClass
    {
        public uint Size;

        public uint Style;

        public unsafe delegate* unmanaged[Stdcall]<nint, uint, nuint, nint, nint> Procedure;

        public int ClassExtra;

        public int WindowExtra;

        public nint Instance;

        public nint Icon;

        public nint Cursor;

        public nint Background;

        public unsafe char* MenuName;

        public unsafe char* ClassName;

        public nint SmallIcon;
    }

    [LibraryImport("user32.dll", EntryPoint = "RegisterClassExW", SetLastError = true)]
    private static unsafe partial ushort RegisterClassExW(WindowClass* windowClass);
}
