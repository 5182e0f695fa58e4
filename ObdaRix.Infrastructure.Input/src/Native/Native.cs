using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Input.Native;

#if false // declared in IUIAutomationTextPattern2.cs
[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("506a921a-fcc9-409f-b23b-37eb74106872")]
internal partial interface IUIAutomationTextPattern2 : IUIAutomationTextPattern
{
    /// <summary>
    /// Inherits every text pattern slot first; this placeholder only keeps later slots at their
    /// positions.
    /// </summary>
    void RangeFromAnnotation();
}
#endif

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("ce4ae76a-e717-4c98-81ea-47371d028eb6")]
internal partial interface IUIAutomationTextRangeArray
{
    /// <summary>get_Length.</summary>
    int Length();

    /// <summary>An IUIAutomationTextRange.</summary>
    nint GetElement(int index);
}

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("a543cc6a-f4ae-494b-8239-c814481187a8")]
internal partial interface IUIAutomationTextRange
{
    /// <summary>
    /// These placeholders exist only to hold method table slots in order, so GetBoundingRectangles
    /// is dispatched through its real index; removing or reordering any of them shifts that call to
    /// the wrong method.
    /// </summary>
    void Clone();
    void Compare();
    void CompareEndpoints();
    void ExpandToEnclosingUnit();
    void FindAttribute();
    void FindText();
    void GetAttributeValue();
    nint GetBoundingRectangles();
    void GetEnclosingElement();
    void GetText();
    void Move();

    /// <summary>Endpoint is a TextPatternRangeEndpoint and unit a TextUnit; the units actually moved come back.</summary>
    int MoveEndpointByUnit(int endpoint, int unit, int count);
}

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("146c3c17-f12e-4e22-8c27-f894b9b79c69")]
internal partial interface IUIAutomationEventHandler
{
    /// <summary>
    /// Called by UI Automation with a raw sender pointer; the event id tells which registered event
    /// fired.
    /// </summary>
    void HandleAutomationEvent(nint sender, int eventId);
}

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("c270f6b5-5c69-4290-9745-7a7f97169468")]
internal partial interface IUIAutomationFocusChangedEventHandler
{
    void HandleFocusChangedEvent(nint sender);
}
