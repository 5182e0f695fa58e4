using System;
using System.Threading;
using System.Threading.Tasks;
using ObdaRix.Application;

namespace ObdaRix.Presentation;

/// <summary>
/// The bundle of behaviour behind the rail: every operation opens something, hands the OS a
/// document, or changes something on this machine.
/// </summary>
public sealed record SystemActions(
    Func<PurchaseEntryPoint, Task> OpenPurchasePage,
    Func<Task<bool>> OpenDisplaySettings,
    Func<bool> OpensAtStartup,
    Func<bool, bool> SetOpensAtStartup,
    Func<bool> StartupTurnedOffInWindows,
    Func<Task<bool>> OpenStartupSettings,
    Func<Task<bool>> OpenWebsite,
    Func<string, CancellationToken, Task> ExportDiagnostics,
    Func<Task<bool>> RevealLogs,
    Action<LogVerbosity> ChooseLogVerbosity,
    Action<LogVerbosity> ApplyLogVerbosity,
    Action CheckForUpdates,
    Action InstallUpdate,
    Action RefreshMenuTheme,
    Action Quit);
