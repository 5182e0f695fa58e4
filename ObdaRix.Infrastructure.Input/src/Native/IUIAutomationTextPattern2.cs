/*
 * Extends the text pattern COM binding with two more methods; the second returns a native pointer
 * and an out flag.
 */
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Input.Native;

[GeneratedComInterface]
[Guid("506A921A-FCC9-409F-B23B-37EB74106872")]
internal partial interface IUIAutomationTextPattern2 : IUIAutomationTextPattern
{
    /// <summary>
    /// Declared first so GetCaretRange lands in the next vtable slot.
    /// </summary>
    void RangeFromAnnotation();
    nint GetCaretRange(out int isActive);
}
