using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial class HostConsole
{
    // Whether the record's entitlement and switch let the Host show the console screen now
    // (AccessPolicy.AllowsConsoleScreen). A change is told to the apps; losing it retires the
    // streams; the next moment the entitlement changes on its own brings Follow back.
    private bool FollowEntitlement()
    {
        var now = clock.WallNow;
        var allowed = AccessPolicy.AllowsConsoleScreen(entitlement, record?.ShowsSignInScreen == true, now);

        if (AccessPolicy.NextChange(entitlement, now) is { } next)
            timers.Arm(HostTimer.EntitlementChange, next - now, Follow);
        else
            timers.Cancel(HostTimer.EntitlementChange);

        if (allowed != showsConsole)
        {
            showsConsole = allowed;
            log.Write(LogLevel.Info, Category, allowed
                ? "The record's entitlement allows the console screen"
                : "The record's entitlement or switch does not allow the console screen");
            TellApps();
        }

        if (!allowed)
            Retire(forUpdate: false);

        return allowed;
    }
}
