namespace ObdaRix.App;

/// <summary>
/// This build's version as the update feed, the backend and the displays are told it: the first
/// three parts of the assembly version, and its fourth part as the build number.
/// </summary>
internal static class AppVersion
{
    private static readonly Version Assembly = typeof(AppVersion).Assembly.GetName().Version ?? new Version(1, 0, 0, 0);

    public static string Version => Assembly.ToString(3);

    public static long Build => Math.Max(0, Assembly.Revision);
}
