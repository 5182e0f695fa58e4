/*
 * Builds the engine's speed-test parameter struct from a plan, then starts or cancels that test on
 * a session through the engine host; Cancel names the test by the same number that Start passed as
 * TestNumber.
 */
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed class EngineSpeedTestSender(EngineHost host) : ISpeedTestSender
{
    public bool Start(EngineSession session, SpeedTestPlan plan)
    {
        // Integer fields are cast to uint, and the spacing is truncated to whole microseconds, so
        // 1.5 ms gives 1500.
        var native = new SdSpeedTestParams
        {
            StructSize = EngineNative.SizeOf<SdSpeedTestParams>(),
            TestNumber = (uint)plan.Test,
            BurstCount = (uint)plan.Bursts,
            BurstBytes = (uint)plan.BurstBytes,
            SpacingUs = (uint)plan.Spacing.TotalMicroseconds,
            FrameLimit = plan.FrameLimit,
        };
        // Returns false when the host call fails; nothing is retried here.
        return host.Call(engine => EngineNative.SpeedTestStart(
            engine, session.Value, in native));
    }

    public void Cancel(EngineSession session, int test) =>
        host.Call(engine => EngineNative.SpeedTestCancel(
            engine, session.Value, (uint)test));
}
