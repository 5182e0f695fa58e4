using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>
/// The user32 calls that inject input from this process: SendInput for the mouse and keyboard,
/// the synthetic pointer devices for pen and touch, and the system metrics and keyboard settings
/// they are measured against.
/// </summary>
internal static unsafe partial class Injection
{
    public const uint InputMouse = 0, InputKeyboard = 1;
    public const int VirtualScreenX = 76, VirtualScreenY = 77, VirtualScreenWidth = 78, VirtualScreenHeight = 79;
    public const uint GetKeyboardSpeed = 0x000A, GetKeyboardDelay = 0x0016;
    public const uint PointerTouch = 2, PointerPen = 3;           // POINTER_INPUT_TYPE
    public const uint FeedbackDefault = 1;                        // POINTER_FEEDBACK_DEFAULT

    [LibraryImport("user32.dll", SetLastError = true)]
    public static partial uint SendInput(uint count, Input* inputs, int size);

    [LibraryImport("user32.dll")]
    public static partial int GetSystemMetrics(int index);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool SystemParametersInfoW(uint action, uint param, void* value, uint winIni);

    [LibraryImport("user32.dll", SetLastError = true)]
    public static partial nint CreateSyntheticPointerDevice(uint pointerType, uint maxCount, uint mode);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool InjectSyntheticPointerInput(nint device, PointerTypeInfo* pointerInfo, uint count);

    [LibraryImport("user32.dll")]
    public static partial void DestroySyntheticPointerDevice(nint device);

    /// <summary>INPUT: its type, then the MOUSEINPUT or KEYBDINPUT union.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Input
    {
        [FieldOffset(0)] public uint Type;
        [FieldOffset(8)] public MouseInput Mouse;
        [FieldOffset(8)] public KeyboardInput Keyboard;
    }

    public struct MouseInput
    {
        public int X;
        public int Y;
        public uint Data;
        public uint Flags;
        public uint Time;
        public nuint ExtraInfo;
    }

    public struct KeyboardInput
    {
        public ushort VirtualKey;
        public ushort ScanCode;
        public uint Flags;
        public uint Time;
        public nuint ExtraInfo;
    }

    /// <summary>POINTER_INFO.</summary>
    public struct PointerInfo
    {
        public uint PointerType;
        public uint PointerId;
        public uint FrameId;
        public uint PointerFlags;
        public nint SourceDevice;
        public nint TargetWindow;
        public Point PixelLocation;
        public Point HimetricLocation;
        public Point PixelLocationRaw;
        public Point HimetricLocationRaw;
        public uint Time;
        public uint HistoryCount;
        public int InputData;
        public uint KeyStates;
        public ulong PerformanceCount;
        public int ButtonChangeType;
    }

    public struct Point
    {
        public int X;
        public int Y;
    }

    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    /// <summary>POINTER_TOUCH_INFO.</summary>
    public struct PointerTouchInfo
    {
        public PointerInfo Info;
        public uint TouchFlags;
        public uint TouchMask;
        public Rect Contact;
        public Rect ContactRaw;
        public uint Orientation;
        public uint Pressure;
    }

    /// <summary>POINTER_PEN_INFO.</summary>
    public struct PointerPenInfo
    {
        public PointerInfo Info;
        public uint PenFlags;
        public uint PenMask;
        public uint Pressure;
        public uint Rotation;
        public int TiltX;
        public int TiltY;
    }

    /// <summary>POINTER_TYPE_INFO: its type, then the touch or pen union.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct PointerTypeInfo
    {
        [FieldOffset(0)] public uint Type;
        [FieldOffset(8)] public PointerTouchInfo Touch;
        [FieldOffset(8)] public PointerPenInfo Pen;
    }
}
