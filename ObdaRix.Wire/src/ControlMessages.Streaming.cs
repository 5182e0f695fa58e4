namespace ObdaRix.Wire;

/// <summary>
/// On the primary display, a window shares the microphone. This message requests that participants
/// should route out any capture or use of the secondary displays microphone that they are managing,
/// so that only the primary display has the microphone while the window is visible.
/// </summary>
public sealed record MicrophonePermissionWithdrawal()
    : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 34;
}

/// <summary>
/// On the primary display, a window shares the camera. This message requests that participants
/// should route out any capture or use of the secondary displays camera that they are managing,
/// so that only the primary display has the camera while the shared window is visible.
/// </summary>
public sealed record CameraPermissionWithdrawal()
    : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 35;
}

/// <summary>
/// Records which device window is active and which surface (screen or window panel) is being
/// shared. Sent while streaming between surface changes. The kind says what the active panel is.
/// </summary>
/// <param name="Panel">The device window that owns the current surface sharing.</param>
/// <param name="Surface">The surface being shared.</param>
/// <param name="Formats">The formats the display will stream.</param>
/// <param name="DeviceKind">The kind of device that owns the panel, or <c>null</c> when not given.</param>
public sealed record PanelChanged(Panel Panel, Surface Surface, FormatOffer[] Formats, string? DeviceKind = null)
    : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 4;

    /// <summary>
    /// Panel and Surface are checked before Formats and DeviceKind, so a fault in either of them is
    /// reported before any format offer or the device kind is looked at.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // Panel and Surface are checked in place and nothing replaces them in the returned copy,
        // so whatever these calls accept goes on unchanged. The "panel." and "surface." prefixes
        // name the nested fields in any failure report.
        Panel.Check("panel.");
        Surface.Check("surface.");

        // Formats and DeviceKind are replaced by their checked values in a copy, so the returned
        // message is a new record and this instance keeps the values it arrived with. Callers must
        // use the return value, not the original.
        return this with
        {
            Formats = FormatOffer.Checked(Formats, check),
            DeviceKind = check.Known(DeviceKind, ObdaRix.Wire.DeviceKind.All, "deviceKind", "")
        };
    }
}

/// <summary>
/// Carries the active surface (screen or window panel) of the device window that owns the current
/// publication. Sent during streaming between surface changes, matching the decoder's expectation
/// of "since last sent announcement".
/// </summary>
/// <param name="Surface">The surface being shared.</param>
public sealed record SurfaceChanged(Surface Surface)
    : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 5;

    /// <summary>
    /// Only the surface carries anything to check here, so the message is returned as it is rather
    /// than copied, unlike PanelChanged, which rebuilds its formats and device kind.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // The "surface." prefix matches the one PanelChanged uses for the same field, so a bad
        // surface is reported under the same name whichever of the two messages carried it.
        Surface.Check("surface.");

        return this;
    }
}

/// <summary>
/// Describes the tile grid of a tiled stream for one announced generation. Tiles are numbered in
/// raster order within the grid (<c>columns</c> wide, <c>rows</c> high); every tile carries the
/// same codec as the announcement. The secondary decodes each tile on its own worker thread and
/// composites them into one frame. This record's presence <em>is</em> the tiling capability signal:
/// only capable primary displays include it on the wire. <paramref name="Compression"/> is one
/// compression level for every tile.
/// </summary>
/// <param name="Tile">The raster-order index of this encoder.</param>
/// <param name="Columns">The number of tiles across.</param>
/// <param name="Rows">The number of tiles down.</param>
/// <param name="Width">The width of this tile's window (covers the whole screen for overlay tiles).</param>
/// <param name="Height">The height of this tile's window (covers the whole screen for overlay tiles).</param>
/// <param name="Compression">The same as the stream's for the NVENC presets; for the hardware
/// encoders the same fixed label on every tile (see the codec specifications).</param>
/// <param name="Skip">On overlay tiles, suppress the encoder's own cursor overlay (cursor-free
/// desktop tile); the per-pixel-alpha cursor is the renderer's job. Always <c>false</c> on grid
/// tiles.</param>
/// <param name="Overlay">Whether this tile is an overlay tile rather than a grid tile.</param>
public sealed record TileLayout(
    long Tile,
    long Columns,
    long Rows,
    long Width,
    long Height,
    string Compression,
    bool Skip,
    bool Overlay
);

/// <summary>
/// Announces that a generation (every frame from this point to the next announcement) is encoded with
/// a specific codec and layout, that it fills a specific backing block, and how. The backing-block
/// fields carry the geometry the display side needs to realise this announcement as an ordinary
/// windowed openh264/h264-qsv/nvenc/hevc-qsv/hevc-nvenc/av1-qsv/av1-nvenc/amf block, or as the
/// display-side bootstrapping block for a FreeBSD-hosted hardware stream.
/// </summary>
/// <param name="Generation">The generation this announcement attaches to.</param>
/// <param name="Codec">The wire codec label. <c>"openh264"</c>, <c>"h264-qsv"</c>,
/// <c>"h264-nvenc"</c>, <c>"hevc-qsv"</c>, <c>"hevc-nvenc"</c>, <c>"av1-qsv"</c>, <c>"av1-nvenc"</c> or <c>"h264-amf"</c> name a real video stream;
/// <c>"none"</c> marks a generation whose frames are outside the described backing block, so the display keeps
/// showing the previous generation's last presented contents until a real stream arrives.</param>
/// <param name="Layout">The frame layout.</param>
/// <param name="Width">The frame width in pixels.</param>
/// <param name="Height">The frame height in pixels.</param>
/// <param name="Colour">The declared colorimetry for a real video stream. It is <see cref="Colour.Unspecified"/>
/// only with <see cref="Codec"/> = <c>"none"</c>; every real hardware encoder declares it and the display applies
/// it; the OpenH264 arm keeps its encoder's own tag.</param>
/// <param name="Quality">The encode quality the encoder was configured for. <c>"balanced"</c>, <c>"speed"</c>,
/// <c>"quality"</c>, <c>"custom-speed"</c>, <c>"custom-balanced"</c> and <c>"custom-quality"</c> name the
/// windowed NVENC preset profiles. <c>"h264-qsv-balanced"</c>, <c>"h264-qsv-speed"</c> and
/// <c>"h264-qsv-quality"</c> name the H.264 Quick Sync profiles; both Media Foundation sync-major paths
/// implement the speed and quality profiles and <c>h264-qsv-balanced</c> is the established operator-selected
/// oneVPL path. The speed and balanced profiles use 720p/1080p/1440p/greater low-power ladders; quality uses
/// normal-power ladders. <c>"h264-amf-balanced"</c>, <c>"h264-amf-speed"</c> and <c>"h264-amf-quality"</c>
/// name H.264 AMF profiles. Frame cadence,
/// this window's tile-count cap, tile geometry, reference structure, VBV delivery pacing and frame source are
/// advisory display-side hints or local resource limits and are not part of the wire. Values are implementation
/// identifiers (kebab-case).</param>
/// <param name="FrameRateCap">The live frame-rate cap (frames per second), the display's advisory rendering cap
/// for its compositing thread. <c>null</c> is sent for the <c>"software"</c> frame source, which rations its
/// own windows.</param>
/// <param name="BitRate">The live bit-rate cap (video bits per second), <c>null</c> for uncapped encoding.
/// Unimplemented.</param>
/// <param name="VideoStreams">The live decode-graph's count of parallel video streams, or <c>1</c> for a
/// single-stripe arrangement without striping.</param>
/// <param name="Stripes">The AMF parallel encoder instances per output; otherwise <c>1</c>.</param>
/// <param name="Tiles">The tile grid for this generation (tiles are numbered in raster order within the
/// grid — grid tiles first, overlay tiles after), or <c>null</c> for a
/// single-encode generation. Present exactly when N&gt;1 was opted in; this presence is the tiling
/// capability signal — only capable primary displays include it on the wire. One <see cref="TileLayout.Compression"/>
/// level applies to every tile in the grid.</param>
public sealed record StreamAnnouncement(
    long Generation,
    string Codec,
    string Layout,
    long Width,
    long Height,
    Colour Colour,
    string Quality,
    long? FrameRateCap,
    long? BitRate,
    long VideoStreams,
    long Stripes,
    TileLayout? Tiles = null
) : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 6;
}

/// <summary>
/// Acknowledges that a <see cref="FormatOffer">format</see> offer was accepted, so the sender can stop
/// re-sending it. The (<paramref name="Generation"/>, <paramref name="Sequence"/>) pair identifies the offer, matching
/// its <see cref="FormatOffer.Generation"/> and <see cref="FormatOffer.Sequence"/>.
/// </summary>
/// <param name="Generation">The accepted offer's generation.</param>
/// <param name="Sequence">The accepted offer's sequence number.</param>
public sealed record FrameAccepted(long Generation, long Sequence) : IControlMessage
{
    /// <summary>
    /// The wire kind.
    /// </summary>
    public static ushort Kind => 7;
}
