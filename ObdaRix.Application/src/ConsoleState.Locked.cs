namespace ObdaRix.Application;

public readonly partial record struct ConsoleState
{
    /// <summary>A locked console, with nothing known yet of its session, its user or its screens.</summary>
    public static readonly ConsoleState Locked = new(IsLocked: true, IsElsewhere: false, IsDisplayOff: false);
}
