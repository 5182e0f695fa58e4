/*
 * Pairs a device control call's error code with the number of bytes it returned.
 */
namespace ObdaRix.Infrastructure.Driver;

internal readonly record struct ControlResult(int Error, int BytesReturned)
{
    /// <summary>
    /// Success is judged by the error alone; the byte count is never checked.
    /// </summary>
    public bool Succeeded => Error == 0;
}
