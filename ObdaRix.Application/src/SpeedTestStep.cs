using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>One thing for the speaker loop to do next: put <see cref="Probe.Message"/> on the wire, then
/// listen again within <see cref="Probe.Next"/>'s gap.</summary>
internal abstract record SpeedTestStep
{
    /// <summary>
    /// Private constructor keeps the step set closed: only the nested records can derive, so a
    /// switch over them covers every case.
    /// </summary>
    private SpeedTestStep() { }

    public sealed record Probe(TimeProbe Message, TimeSpan Next) : SpeedTestStep;

    /// <summary>
    /// Nothing to send; listen again within this gap.
    /// </summary>
    public sealed record Wait(TimeSpan Next) : SpeedTestStep;

    public sealed record Phase(SpeedTestPlan Plan) : SpeedTestStep;

    /// <summary>The test ended — with a rate or a named failure. Stop the loop.</summary>
    public sealed record Finished(SpeedTestOutcome Outcome) : SpeedTestStep;
}
