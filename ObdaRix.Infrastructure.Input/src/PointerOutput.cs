using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Pointer and wheel messages injected from this process with SendInput: absolute positions are
/// normalized over the virtual desktop, relative ones moved by as given.
/// </summary>
internal sealed class PointerOutput : IInputSink
{
    private const uint Absolute = 3, Wheel = 4, Relative = 11;
    private const uint Down = 1, Up = 2;
    private const uint Move = 0x0001, AbsoluteFlag = 0x8000, VirtualDesktop = 0x4000;
    private const uint VerticalWheel = 0x0800, HorizontalWheel = 0x1000;

    // Down and up flags per button, in the order the builder numbers them: left, right, middle,
    // first and second extra button.
    private static readonly (uint Down, uint Up, uint Data)[] Buttons =
        [(0x0002, 0x0004, 0), (0x0008, 0x0010, 0), (0x0020, 0x0040, 0), (0x0080, 0x0100, 1), (0x0080, 0x0100, 2)];

    public unsafe void Deliver(ReadOnlySpan<SdInputMessage> batch)
    {
        var inputs = stackalloc Injection.Input[batch.Length];
        var count = 0;
        var (left, top) = (Injection.GetSystemMetrics(Injection.VirtualScreenX), Injection.GetSystemMetrics(Injection.VirtualScreenY));
        var (width, height) = (Injection.GetSystemMetrics(Injection.VirtualScreenWidth), Injection.GetSystemMetrics(Injection.VirtualScreenHeight));

        foreach (var message in batch)
        {
            var mouse = new Injection.MouseInput { Time = message.Time };
            switch (message.Kind)
            {
                case Wheel:
                    // One message carries both axes; each moved axis is its own input.
                    if (message.Y != 0)
                        inputs[count++] = Mouse(mouse with { Data = (uint)message.Y, Flags = VerticalWheel });
                    if (message.X != 0)
                        inputs[count++] = Mouse(mouse with { Data = (uint)message.X, Flags = HorizontalWheel });
                    continue;
                case Absolute:
                    mouse.X = CoordinateMapping.Normalize(message.X, left, width);
                    mouse.Y = CoordinateMapping.Normalize(message.Y, top, height);
                    mouse.Flags = Move | AbsoluteFlag | VirtualDesktop;
                    break;
                case Relative:
                    mouse.X = message.X;
                    mouse.Y = message.Y;
                    mouse.Flags = Move;
                    break;
                default:
                    continue;
            }

            if ((message.Flags & (Down | Up)) != 0 && message.PointerId < Buttons.Length)
            {
                var button = Buttons[message.PointerId];
                mouse.Flags |= (message.Flags & Down) != 0 ? button.Down : button.Up;
                mouse.Data = button.Data;
            }
            inputs[count++] = Mouse(mouse);
        }

        if (count > 0) Injection.SendInput((uint)count, inputs, sizeof(Injection.Input));
    }

    private static Injection.Input Mouse(Injection.MouseInput mouse) =>
        new() { Type = Injection.InputMouse, Mouse = mouse };
}

/// <summary>
/// Key and character messages injected from this process with SendInput: keys by scan code,
/// characters as Unicode.
/// </summary>
internal sealed class KeyboardOutput : IKeyboardOutput
{
    private const uint Key = 5, Character = 6;
    private const uint Down = 1, Up = 2, Extended = 0x100;
    private const uint ExtendedKey = 0x0001, KeyUp = 0x0002, Unicode = 0x0004, ScanCode = 0x0008;

    public unsafe void Deliver(ReadOnlySpan<SdInputMessage> keys)
    {
        var inputs = stackalloc Injection.Input[keys.Length];
        var count = 0;
        foreach (var message in keys)
        {
            if (message.Kind is not (Key or Character)) continue;
            var flags = message.Kind == Key
                ? ScanCode | ((message.Flags & Extended) != 0 ? ExtendedKey : 0)
                : Unicode;
            if ((message.Flags & Up) != 0) flags |= KeyUp;
            inputs[count++] = new Injection.Input
            {
                Type = Injection.InputKeyboard,
                Keyboard = new Injection.KeyboardInput { ScanCode = (ushort)message.PointerId, Flags = flags, Time = message.Time },
            };
        }

        if (count > 0) Injection.SendInput((uint)count, inputs, sizeof(Injection.Input));
    }
}
