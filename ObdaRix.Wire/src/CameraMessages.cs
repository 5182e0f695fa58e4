using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Wire;

/// <summary>The host's camera: whether one is present, and what the peers ask for.</summary>
/// <param name="Availability">
/// How things stand, one <see cref="CameraAvailability"/> value.
/// </param>
/// <param name="Width">
/// The capture width, in pixels; absent until it is known.
/// </param>
/// <param name="Height">The capture height, in pixels.</param>
/// <param name="FrameRate">The capture frame rate, in frames a second.</param>
/// <param name="HoldsPicture">Whether the host is holding the shared camera for peers.</param>
public sealed record CameraState(string Availability,
                                 long? Width = null,
                                 long? Height = null,
                                 long? FrameRate = null,
                                 bool? HoldsPicture = null) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 30;

    /// <summary>Its value made even by rounding toward zero, listing the key once when it was odd.</summary>
    private static long Even(long value, string key, FieldCheck check)
    {
        // The key is added only if it is not already listed, so several odd values under one key
        // still give a single entry.
        if (value % 2 != 0 && !check.Listed.Contains(key))
            check.Listed.Add(key);

        // In C# the remainder takes the sign of the dividend, so subtracting it always moves
        // toward zero: 7 becomes 6 and -5 becomes -4. Even values come back unchanged.
        return value - value % 2;
    }
}

/// <summary>Asks the host for a turn at the shared camera.</summary>
public sealed record CameraPermissionRequest() : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 31;
}

/// <summary>Asks the host to capture at a different format.</summary>
/// <param name="Width">The wanted width; the host may negotiate the nearest it offers.</param>
/// <param name="Height">The wanted height.</param>
/// <param name="FrameRate">The wanted frame rate.</param>
public sealed record CameraFormatRequest(long Width,
                                         long Height,
                                         long FrameRate) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 32;
}

/// <summary>Asks the host for one camera picture.</summary>
public sealed record CameraPictureRequest() : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 33;
}
