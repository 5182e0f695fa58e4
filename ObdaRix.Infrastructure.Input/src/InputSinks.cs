using ObdaRix.Application;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>Takes built input messages and injects them from this process.</summary>
internal interface IInputSink
{
    void Deliver(ReadOnlySpan<SdInputMessage> batch);
}

/// <summary>Takes key and character messages and injects them from this process.</summary>
internal interface IKeyboardOutput
{
    void Deliver(ReadOnlySpan<SdInputMessage> keys);
}

/// <summary>Publishes pen samples to applications that read the pen through WinTab.</summary>
internal interface IPenPublisher
{
    void Publish(PenUpdate update, uint time);
}
