namespace ObdaRix.Domain;


// A machine as it shows in a shared result: its model, system version and app version.
public sealed record SharedComputer( string Model, string SystemVersion, string AppVersion, long AppBuild );
