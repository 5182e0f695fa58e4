/*
 * Declares the native WinSparkle entry points the updater calls; every call goes straight to
 * WinSparkle.dll, with no state kept on the managed side.
 */
#pragma warning disable SYSLIB1054

using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Updates;

/// <summary>
/// Thin P/Invoke wrapper for WinSparkle's documented C API.
/// </summary>
internal static partial class WinSparkleNative
{
    /// <summary>
    /// The library is located only when one of these methods is first called, so a missing file
    /// appears as a DllNotFoundException at that call and not when the class loads.
    /// </summary>
    private const string Library = "WinSparkle.dll";

    /// <summary>
    /// ExactSpelling stops the runtime from also looking for A- or W-suffixed export names.
    /// </summary>
    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_init();

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_cleanup();

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_set_automatic_check_for_updates(int enabled);

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_set_update_check_interval(int seconds);

    /// <summary>
    /// Takes a raw unmanaged function pointer, not a delegate, so the target must be a static
    /// UnmanagedCallersOnly method, and nothing needs to be kept alive against garbage collection.
    /// </summary>
    [DllImport(Library, ExactSpelling = true)]
    public static unsafe extern void win_sparkle_set_shutdown_request_callback(
        delegate* unmanaged[Cdecl]<void> callback);

    [DllImport(Library, ExactSpelling = true)]
    public static unsafe extern void win_sparkle_set_did_find_update_callback(
        delegate* unmanaged[Cdecl]<void> callback);

    [DllImport(Library, ExactSpelling = true)]
    public static unsafe extern void win_sparkle_set_did_not_find_update_callback(
        delegate* unmanaged[Cdecl]<void> callback);

    [DllImport(Library, ExactSpelling = true)]
    public static unsafe extern void win_sparkle_set_error_callback(
        delegate* unmanaged[Cdecl]<void> callback);

    [DllImport(Library, ExactSpelling = true)]
    public static unsafe extern void win_sparkle_set_update_cancelled_callback(
        delegate* unmanaged[Cdecl]<void> callback);

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_check_update_with_ui();

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_check_update_with_ui_and_install();

    [DllImport(Library, ExactSpelling = true)]
    public static extern void win_sparkle_check_update_without_ui();

    /// <summary>
    /// LibraryImport generates the marshalling code at compile time, which is why the class is
    /// partial; the string is converted to UTF-8 for this call.
    /// </summary>
    [LibraryImport(Library, StringMarshalling = StringMarshalling.Utf8)]
    public static partial void win_sparkle_set_appcast_url(string url);

    /// <summary>
    /// The int result reports whether the key was accepted; the caller treats zero as a refusal.
    /// </summary>
    [LibraryImport(Library, StringMarshalling = StringMarshalling.Utf8)]
    public static partial int win_sparkle_set_eddsa_public_key(string publicKey);

    [LibraryImport(Library, StringMarshalling = StringMarshalling.Utf8)]
    public static partial void win_sparkle_set_registry_path(string path);

    /// <summary>
    /// These three strings are marshalled as UTF-16, unlike the UTF-8 strings in the calls above.
    /// </summary>
    [LibraryImport(Library, StringMarshalling = StringMarshalling.Utf16)]
    public static partial void win_sparkle_set_app_details(
        string company, string application, string version);
}
