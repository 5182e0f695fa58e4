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

    /// <summary>
    /// The Host's name for <see cref="Own"/>: as SYSTEM it captures on the kernel's display thread itself.
    /// </summary>
    KernelDisplayThread = Own,
}
