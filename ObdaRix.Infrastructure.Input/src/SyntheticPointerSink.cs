using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Pen and touch messages injected from this process through synthetic pointer devices, made
/// on first use: a touch frame goes in as one injection of all its contacts.
/// </summary>
internal sealed class SyntheticPointerSink : IInputSink, IDisposable
{
    private const uint Pen = 1, Touch = 2;
    private const int MostContacts = 10;

    // The builder's flags.
    private const uint Down = 1, Up = 2, Present = 4, Barrel = 8, Inverted = 16, Cancelled = 32;

    // POINTER_FLAGS.
    private const uint InRange = 0x2, InContact = 0x4, FirstButton = 0x10, Primary = 0x2000, Confidence = 0x4000,
        Canceled = 0x8000, PointerDown = 0x10000, PointerUpdate = 0x20000, PointerUp = 0x40000;

    private const uint PenBarrel = 0x1, PenInverted = 0x2;
    private const uint PenPressure = 0x1, PenRotation = 0x2, PenTiltX = 0x4, PenTiltY = 0x8;
    private const int ContactRadius = 2;

    private nint touch;
    private nint pen;
    private bool penInContact;

    public unsafe void Deliver(ReadOnlySpan<SdInputMessage> batch)
    {
        var infos = stackalloc Injection.PointerTypeInfo[MostContacts];
        var contacts = 0;
        foreach (var message in batch)
        {
            if (message.Kind == Touch && contacts < MostContacts)
            {
                infos[contacts++] = TouchInfo(message);
            }
            else if (message.Kind == Pen && Device(ref pen, Injection.PointerPen, 1) is var device and not 0)
            {
                var info = PenInfo(message);
                Injection.InjectSyntheticPointerInput(device, &info, 1);
            }
        }

        if (contacts > 0 && Device(ref touch, Injection.PointerTouch, MostContacts) is var touchDevice and not 0)
            Injection.InjectSyntheticPointerInput(touchDevice, infos, (uint)contacts);
    }

    public void Dispose()
    {
        if (touch != 0) Injection.DestroySyntheticPointerDevice(touch);
        if (pen != 0) Injection.DestroySyntheticPointerDevice(pen);
        touch = pen = 0;
    }

    private static nint Device(ref nint device, uint type, uint count)
    {
        if (device == 0) device = Injection.CreateSyntheticPointerDevice(type, count, Injection.FeedbackDefault);
        return device;
    }

    private static Injection.PointerTypeInfo TouchInfo(in SdInputMessage message)
    {
        var flags = (message.Flags & Cancelled) != 0 ? Canceled | PointerUp
            : (message.Flags & Down) != 0 ? PointerDown | InRange | InContact
            : (message.Flags & Up) != 0 ? PointerUp
            : PointerUpdate | InRange | InContact;
        var info = Pointer(Injection.PointerTouch, message, flags | Confidence | (message.PointerId == 0 ? Primary : 0));
        return new Injection.PointerTypeInfo
        {
            Type = Injection.PointerTouch,
            Touch = new Injection.PointerTouchInfo
            {
                Info = info,
                TouchMask = 0x1, // TOUCH_MASK_CONTACTAREA
                Contact = new Injection.Rect
                {
                    Left = message.X - ContactRadius, Top = message.Y - ContactRadius,
                    Right = message.X + ContactRadius, Bottom = message.Y + ContactRadius,
                },
            },
        };
    }

    private Injection.PointerTypeInfo PenInfo(in SdInputMessage message)
    {
        // The pen's contact is known from its transitions: down starts it, up and leaving end it.
        if ((message.Flags & Down) != 0) penInContact = true;
        if ((message.Flags & (Up | Cancelled)) != 0 || (message.Flags & Present) == 0) penInContact = false;

        var flags = (message.Flags & Down) != 0 ? PointerDown
            : (message.Flags & Up) != 0 ? PointerUp
            : PointerUpdate;
        if ((message.Flags & Present) != 0) flags |= InRange;
        if (penInContact) flags |= InContact | FirstButton;
        if ((message.Flags & Cancelled) != 0) flags |= Canceled;

        return new Injection.PointerTypeInfo
        {
            Type = Injection.PointerPen,
            Pen = new Injection.PointerPenInfo
            {
                Info = Pointer(Injection.PointerPen, message, flags | Primary),
                PenFlags = ((message.Flags & Barrel) != 0 ? PenBarrel : 0) | ((message.Flags & Inverted) != 0 ? PenInverted : 0),
                PenMask = PenPressure | PenRotation | PenTiltX | PenTiltY,
                Pressure = message.Pressure,
                Rotation = message.Rotation,
                TiltX = message.TiltX,
                TiltY = message.TiltY,
            },
        };
    }

    private static Injection.PointerInfo Pointer(uint type, in SdInputMessage message, uint flags) => new()
    {
        PointerType = type,
        PointerId = message.PointerId,
        PointerFlags = flags,
        PixelLocation = new Injection.Point { X = message.X, Y = message.Y },
        Time = message.Time,
    };
}
