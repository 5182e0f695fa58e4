/*
 * Pairs a requested camera pixel size with its frame rate.
 */
namespace ObdaRix.Application;

using ObdaRix.Domain;

public sealed record CameraDemand(PixelSize Size, FrameRate FrameRate);
