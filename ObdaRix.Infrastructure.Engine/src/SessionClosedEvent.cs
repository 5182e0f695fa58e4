/*
 * Declares immutable engine event records, each passing its session number to the EngineEvent base
 * constructor alongside its own payload, such as a close reason, a message body or a file chunk.
 */
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

internal sealed record SessionClosedEvent(uint Session, ConnectionClose Close)
    : EngineEvent(Session);

internal sealed record StreamClosedEvent(uint Session, uint Stream, ConnectionClose Close)
    : EngineEvent(Session);

internal sealed record MediaClosedEvent(uint Session, uint Media, ConnectionClose Close)
    : EngineEvent(Session);

internal sealed record FilesOpenedEvent(uint Session, uint Files, ControlOpened Opened)
    : EngineEvent(Session);

/// <summary>
/// Record equality compares the byte array by reference, so two events holding identical bytes in
/// separate arrays are not equal.
/// </summary>
internal sealed record FilesMessageEvent(uint Session, uint Files, ushort Kind, byte[] Body)
    : EngineEvent(Session);

internal sealed record FileContentEvent(
    uint Session, uint Files, uint Request,
    ulong Offset, byte[] Chunk)
    : EngineEvent(Session);

internal sealed record CameraPictureNeededEvent(uint Session, uint Media)
    : EngineEvent(Session);

internal sealed record TilesStoppedEvent(uint Session, uint Stream)
    : EngineEvent(Session);
