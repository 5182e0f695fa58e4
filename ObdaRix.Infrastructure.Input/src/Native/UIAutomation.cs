/*
 * Gathers UI Automation interop: numeric identifiers for patterns, events, control types, scopes
 * and text units, creation of the automation object, typed pattern lookup wrapped in Owned<T>,
 * copying of native SAFEARRAYs of doubles, and joining the calling thread to the multithreaded COM
 * apartment.
 */
using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input.Native;

internal static partial class UIAutomation
{
    public const int ValuePattern = 10002;
    public const int TextPattern = 10014;
    public const int TextPattern2 = 10024;
    public const int TextEditPattern = 10032;
    public const int TextSelectionChangedEvent = 20014;
    public const int ComboBoxControl = 50003;
    public const int EditControl = 50004;
    public const int DocumentControl = 50030;
    public const int SubtreeScope = 7;
    public const int StartEndpoint = 0;
    public const int EndEndpoint = 1;
    public const int CharacterUnit = 0;

    /// <summary>
    /// The concurrency model passed to CoInitializeEx; COINIT_MULTITHREADED is 0.
    /// </summary>
    private const uint MultithreadedApartment = 0;

    private static readonly Guid AutomationClass = new("E22AD333-B25F-460C-83D0-0581107395C9");

    public static IUIAutomation2 Create() => ComObjects.Create<IUIAutomation2>(AutomationClass);

    /// <summary>
    /// typeof(T).GUID reads the Guid attribute on T, so T must be a COM interface that carries one.
    /// </summary>
    public static Owned<T> Pattern<T>(IUIAutomationElement element, int patternId)
        where T : class =>
        ComObjects.Take<T>(element.GetCurrentPatternAs(patternId, typeof(T).GUID));

    /// <summary>
    /// Copies a one-dimensional SAFEARRAY of doubles into a new managed array and always destroys
    /// the native array, so callers must not reuse the pointer. A zero pointer or a failing call
    /// yields an empty array.
    /// </summary>
    public static unsafe double[] TakeDoubles(nint array)
    {
        if (array == 0)
        {
            return [];
        }

        try
        {
            // Negative HRESULTs mean failure; the finally block still destroys the array.
            if (SafeArrayGetLBound(array, 1, out var lower) < 0 ||
                SafeArrayGetUBound(array, 1, out var upper) < 0 ||
                SafeArrayAccessData(array, out var data) < 0)
            {
                return [];
            }

            // Bounds are inclusive, so lower 0 and upper 3 give 4 elements.
            var values = new ReadOnlySpan<double>(data, upper - lower + 1).ToArray();
            // Unlocks the data first, since a locked SAFEARRAY cannot be destroyed.
            SafeArrayUnaccessData(array);

            return values;
        }
        finally
        {
            SafeArrayDestroy(array);
        }
    }

    [LibraryImport("ole32.dll")]
    private static partial int CoInitializeEx(nint reserved, uint model);

    [LibraryImport("oleaut32.dll")]
    private static partial int SafeArrayGetLBound(nint array, uint dimension, out int bound);

    [LibraryImport("oleaut32.dll")]
    private static partial int SafeArrayGetUBound(nint array, uint dimension, out int bound);

    [LibraryImport("oleaut32.dll")]
    private static unsafe partial int SafeArrayAccessData(nint array, out void* data);

    [LibraryImport("oleaut32.dll")]
    private static partial int SafeArrayUnaccessData(nint array);

    [LibraryImport("oleaut32.dll")]
    private static partial int SafeArrayDestroy(nint array);

    /// <summary>
    /// Returns the raw HRESULT so the caller decides how to treat failure.
    /// </summary>
    public static int JoinMultithreadedApartment() =>
        CoInitializeEx(0, MultithreadedApartment);
}
