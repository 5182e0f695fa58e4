using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Input.Native;

// UI Automation's client interfaces (uiautomationclient.h) in their method table order. Interfaces
// come back as raw pointers for ComObjects.Take, BSTRs as raw pointers for the caller to free, and
// each interface is declared up to the last method called on it; IUIAutomation whole, since
// IUIAutomation2 continues its table. POINT and RECT are Injection's: a struct of another assembly
// (WindowApi's) cannot be marshalled by value.

/// <summary>IUIAutomation.</summary>
[GeneratedComInterface, Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE")]
internal partial interface IUIAutomation
{
    [return: MarshalAs(UnmanagedType.Bool)]
    bool CompareElements(IUIAutomationElement element1, IUIAutomationElement element2);

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CompareRuntimeIds(nint runtimeId1, nint runtimeId2);

    nint GetRootElement();
    nint ElementFromHandle(nint window);
    nint ElementFromPoint(Injection.Point point);
    nint GetFocusedElement();
    nint GetRootElementBuildCache(nint cacheRequest);
    nint ElementFromHandleBuildCache(nint window, nint cacheRequest);
    nint ElementFromPointBuildCache(Injection.Point point, nint cacheRequest);
    nint GetFocusedElementBuildCache(nint cacheRequest);
    nint CreateTreeWalker(nint condition);
    nint ControlViewWalker();
    nint ContentViewWalker();
    nint RawViewWalker();
    nint RawViewCondition();
    nint ControlViewCondition();
    nint ContentViewCondition();
    nint CreateCacheRequest();
    nint CreateTrueCondition();
    nint CreateFalseCondition();
    nint CreatePropertyCondition(int propertyId, Variant value);
    nint CreatePropertyConditionEx(int propertyId, Variant value, int flags);
    nint CreateAndCondition(nint condition1, nint condition2);
    nint CreateAndConditionFromArray(nint conditions);
    nint CreateAndConditionFromNativeArray(nint conditions, int conditionCount);
    nint CreateOrCondition(nint condition1, nint condition2);
    nint CreateOrConditionFromArray(nint conditions);
    nint CreateOrConditionFromNativeArray(nint conditions, int conditionCount);
    nint CreateNotCondition(nint condition);

    /// <summary>Scope is a TreeScope.</summary>
    void AddAutomationEventHandler(int eventId, IUIAutomationElement element, int scope, nint cacheRequest,
        IUIAutomationEventHandler handler);

    void RemoveAutomationEventHandler(int eventId, IUIAutomationElement element, IUIAutomationEventHandler handler);
    void AddPropertyChangedEventHandlerNativeArray(IUIAutomationElement element, int scope, nint cacheRequest, nint handler,
        nint propertyArray, int propertyCount);
    void AddPropertyChangedEventHandler(IUIAutomationElement element, int scope, nint cacheRequest, nint handler,
        nint propertyArray);
    void RemovePropertyChangedEventHandler(IUIAutomationElement element, nint handler);
    void AddStructureChangedEventHandler(IUIAutomationElement element, int scope, nint cacheRequest, nint handler);
    void RemoveStructureChangedEventHandler(IUIAutomationElement element, nint handler);
    void AddFocusChangedEventHandler(nint cacheRequest, IUIAutomationFocusChangedEventHandler handler);
    void RemoveFocusChangedEventHandler(IUIAutomationFocusChangedEventHandler handler);
    void RemoveAllEventHandlers();
    nint IntNativeArrayToSafeArray(nint array, int arrayCount);
    int IntSafeArrayToNativeArray(nint intArray, out nint array);
    Variant RectToVariant(Injection.Rect rect);
    Injection.Rect VariantToRect(Variant value);
    int SafeArrayToRectNativeArray(nint rects, out nint rectArray);
    nint CreateProxyFactoryEntry(nint factory);
    nint ProxyFactoryMapping();
    nint GetPropertyProgrammaticName(int property);
    nint GetPatternProgrammaticName(int pattern);
    void PollForPotentialSupportedPatterns(IUIAutomationElement element, out nint patternIds, out nint patternNames);
    void PollForPotentialSupportedProperties(IUIAutomationElement element, out nint propertyIds, out nint propertyNames);

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CheckNotSupported(Variant value);

    nint ReservedNotSupportedValue();
    nint ReservedMixedAttributeValue();
    nint ElementFromIAccessible(nint accessible, int childId);
    nint ElementFromIAccessibleBuildCache(nint accessible, int childId, nint cacheRequest);
}

/// <summary>IUIAutomationElement, up to CurrentBoundingRectangle.</summary>
[GeneratedComInterface, Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E")]
internal partial interface IUIAutomationElement
{
    void SetFocus();
    nint GetRuntimeId();
    nint FindFirst(int scope, nint condition);
    nint FindAll(int scope, nint condition);
    nint FindFirstBuildCache(int scope, nint condition, nint cacheRequest);
    nint FindAllBuildCache(int scope, nint condition, nint cacheRequest);
    nint BuildUpdatedCache(nint cacheRequest);
    Variant GetCurrentPropertyValue(int propertyId);
    Variant GetCurrentPropertyValueEx(int propertyId, [MarshalAs(UnmanagedType.Bool)] bool ignoreDefaultValue);
    Variant GetCachedPropertyValue(int propertyId);
    Variant GetCachedPropertyValueEx(int propertyId, [MarshalAs(UnmanagedType.Bool)] bool ignoreDefaultValue);
    nint GetCurrentPatternAs(int patternId, in Guid interfaceId);
    nint GetCachedPatternAs(int patternId, in Guid interfaceId);
    nint GetCurrentPattern(int patternId);
    nint GetCachedPattern(int patternId);
    nint GetCachedParent();
    nint GetCachedChildren();
    int CurrentProcessId();

    /// <summary>A control type id, such as UIA_EditControlTypeId (50004).</summary>
    int CurrentControlType();

    nint CurrentLocalizedControlType();
    nint CurrentName();
    nint CurrentAcceleratorKey();
    nint CurrentAccessKey();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentHasKeyboardFocus();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsKeyboardFocusable();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsEnabled();

    nint CurrentAutomationId();
    nint CurrentClassName();
    nint CurrentHelpText();
    int CurrentCulture();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsControlElement();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsContentElement();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsPassword();

    nint CurrentNativeWindowHandle();
    nint CurrentItemType();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsOffscreen();

    int CurrentOrientation();
    nint CurrentFrameworkId();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsRequiredForForm();

    nint CurrentItemStatus();

    /// <summary>In desktop pixels.</summary>
    Injection.Rect CurrentBoundingRectangle();
}

/// <summary>IUIAutomationTextPattern, whole, since IUIAutomationTextPattern2 continues its table.</summary>
[GeneratedComInterface, Guid("32EBA289-3583-42C9-9C59-3B6D9A1E9B6A")]
internal partial interface IUIAutomationTextPattern
{
    nint RangeFromPoint(Injection.Point point);
    nint RangeFromChild(IUIAutomationElement child);

    /// <summary>An IUIAutomationTextRangeArray of the selected ranges.</summary>
    nint GetSelection();

    nint GetVisibleRanges();
    nint DocumentRange();

    /// <summary>A SupportedTextSelection value.</summary>
    int SupportedTextSelection();
}

/// <summary>IUIAutomationValuePattern, up to CurrentIsReadOnly.</summary>
[GeneratedComInterface, Guid("A94CD8B1-0844-4CD6-9D2D-640537AB39E9")]
internal partial interface IUIAutomationValuePattern
{
    void SetValue([MarshalAs(UnmanagedType.BStr)] string value);
    nint CurrentValue();

    [return: MarshalAs(UnmanagedType.Bool)]
    bool CurrentIsReadOnly();
}

/// <summary>VARIANT: the type, three reserved words, then the value's union, two pointers wide.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Variant
{
    public ushort Type;
    private ushort reserved1, reserved2, reserved3;
    public nint Value;
    private nint rest;
}
