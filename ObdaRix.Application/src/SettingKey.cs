/*
 * Names a typed setting; Default falls back to T's default value.
 */
namespace ObdaRix.Application;

public sealed record SettingKey<T>(string Name, T Default = default!);
