namespace ObdaRix.Host;

/// <summary>This build's version as the displays and the log are told it, read from the assembly's version (major.minor.patch.build).</summary>
internal static class AppVersion
{
    private static readonly System.Version Assembly = typeof(AppVersion).Assembly.GetName().Version ?? new System.Version(0, 0, 0, 0);

    /// <summary>Major, minor and patch, for example "1.4.2".</summary>
    public static string Version { get; } = $"{Assembly.Major}.{Assembly.Minor}.{Math.Max(Assembly.Build, 0)}";

    /// <summary>The build number, the version's fourth part.</summary>
    public static long Build { get; } = Math.Max(Assembly.Revision, 0);
}
