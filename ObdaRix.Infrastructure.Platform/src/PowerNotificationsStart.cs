using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>The subscriptions PowerNotifications takes down in Dispose, taken here.</summary>
public sealed unsafe partial class PowerNotifications
{
    public PowerNotifications(
        Action willSleep,
        Action didWake,
        Action<SessionEnd> sessionEnding,
        IRestartSignal restarts,
        ILog log)
    {
        this.willSleep = willSleep;
        this.didWake = didWake;
        this.sessionEnding = sessionEnding;
        this.restarts = restarts;
        this.log = log;
        self = new GCHandle<PowerNotifications>(this);

        // Native memory, because the power manager keeps reading the parameters until unregistered.
        parameters = (SubscribeParameters*)NativeMemory.Alloc((nuint)sizeof(SubscribeParameters));
        parameters->Callback = &OnPowerEvent;
        parameters->Context = GCHandle<PowerNotifications>.ToIntPtr(self);

        var result = PowerRegisterSuspendResumeNotification(DeviceNotifyCallback, parameters, out registration);
        if (result is not 0)
        {
            registration = 0;
            log.Write(LogLevel.Warning, "power", $"Sleep and wake are not reported (error {result})");
        }

        endWindowSettled = new ManualResetEventSlim(false);
        endWatch = new Thread(WatchSessionEnd) { IsBackground = true, Name = "ObdaRix session end" };
        endWatch.Start();
    }

    private static bool RegisterWindowClass() => HiddenWindow.Register(WindowClassName, &OnWindowMessage);
}
