/*
 * Pairs a managed COM wrapper with deterministic release: Dispose calls FinalRelease, and a
 * default value, holding null, does nothing.
 */
namespace ObdaRix.Infrastructure.Interop;

internal readonly struct Owned<T> : IDisposable where T : class
{
    private readonly T value;

    public Owned(T value)
    {
        this.value = value;
    }

    public T Value => value;

    public void Dispose()
    {
        if (value is System.Runtime.InteropServices.Marshalling.ComObject comObject)
        {
            comObject.FinalRelease();
        }
    }
}
