/*
 * Creates COM objects and wraps raw interface pointers through one shared
 * StrategyBasedComWrappers; Create requests the interface whose GUID is on T and passes the
 * pointer it gets to Take.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Interop;

internal static partial class ComObjects
{
    private const uint AllContexts = 0x17;

    private static readonly StrategyBasedComWrappers Wrappers = new();

    public static T Create<T>(in Guid classId) where T : class
    {
        var hr = CoCreateInstance(in classId, 0, AllContexts, typeof(T).GUID, out var instance);
        Marshal.ThrowExceptionForHR(hr);
        return Take<T>(instance).Value;
    }

    public static Owned<T> Take<T>(nint instance) where T : class
    {
        if (instance == 0)
        {
            return default;
        }

        var value = (T)Wrappers.GetOrCreateObjectForComInstance(instance, CreateObjectFlags.UniqueInstance);
        // The wrapper takes its own reference, so releasing the incoming one here hands ownership
        // to the returned Owned; a zero pointer instead gives a default Owned whose Value is null.
        Marshal.Release(instance);
        return new Owned<T>(value);
    }

    [LibraryImport("ole32.dll")]
    private static partial int CoCreateInstance(
        in Guid classId,
        nint outer,
        uint context,
        in Guid interfaceId,
        out nint instance);
}
