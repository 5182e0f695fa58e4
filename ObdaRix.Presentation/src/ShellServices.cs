/*
 * Groups the application services, settings store, analytics recorder and system actions into one
 * immutable record that is passed around as a unit.
 */
using ObdaRix.Application;

namespace ObdaRix.Presentation;

/// <summary>
/// Entitlement is a function rather than a snapshot, so each call can return the current
/// entitlement.
/// </summary>
public sealed record ShellServices(ComputerIdentity Computer, ComputerStatusBoard Board, ComputerSessions Sessions, ComputerSound Sound,
    ComputerCamera Camera, AccountUseCases Account, UpdateUseCases Updates, WindowFeatures Windows,
    WorkspacesActions Workspaces, ComputerDesktop Desktop, SmartPower Power, ComputerFiles Files, ScreenshotFeature Screenshots,
    ScreenRecordings Recordings, ReviewPrompt ReviewPrompt,
    Func<EntitlementSnapshot> Entitlement, ISettingsStore Settings,
    IAnalyticsRecorder Analytics, SystemActions System);
