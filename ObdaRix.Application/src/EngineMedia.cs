/*
 * Wraps one unsigned integer as a distinct type; equality compares only Value.
 */
namespace ObdaRix.Application;

public readonly record struct EngineMedia(uint Value);
