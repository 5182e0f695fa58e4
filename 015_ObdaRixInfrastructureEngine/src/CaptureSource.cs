namespace ObdaRix.Infrastructure.Engine;

/// <summary>
/// Values match EngineNative.Capture one for one, so a member can be cast to the byte the engine
/// expects; renumbering either side breaks that.
/// </summary>
public enum CaptureSource
{
    Own = 0,
    OwnThenHelper = 1,
    HelperOnly = 2,
}
