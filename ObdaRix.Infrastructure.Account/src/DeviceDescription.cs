using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Security;
using Microsoft.Win32;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>What is said about this computer the moment its user is signed in.</summary>
/// <remarks>
///   That is when the name is ineffective and the two identities are learned: what the machine and the board are. The identities are
///   sent only as the digests defined in the contract — the directory's form at rest and in its log, so the raw firmware value never
///   leaves the machine. What is in the fingerprint is the fingerprint's business.
/// </remarks>
public sealed record DeviceDescription(string Name, string? HardwareHash, string? BoardHash, string AppVersion, string AppBuild,
    string OsVersion, string Platform) {
    /// <summary>Prefixes are part of the contract: a change here creates a new set of fingerprints.</summary>
    const string HashPrefix = "obdarix-device:";

    /// <remarks>Apart from the prefix, the directory computes this form on both sides and refuses anything else: a rule changed here unchanged there turns every sign-in into a refusal.</remarks>
    const string BoardHashPrefix = "obdarix-board:";

    /// <summary>The directory's ceiling for a computer's name.</summary>
    const int LongestName = 200;

    /// <summary>What a computer is called before it answers to a name: the directory requires one and never accepts an empty string.</summary>
    const string FallbackName = "Computer";

    public static DeviceDescription Of(ComputerIdentity computer, ILog log) {
        // When the machine identifier cannot be read, the board UUID is never even read, so a
        // board hash is only ever sent alongside a hardware hash.
        var hardwareHash = MachineGuid(log) is { } identifier ? HardwareHashOf(identifier) : null;
        // Asymmetric by the contract: the backend refuses a board without a hardware hash but tolerates a hardware hash without a board.
        if (hardwareHash is null)
            log.Write(LogLevel.Warning, "account", "Signing in without a hardware hash: this PC has no readable machine identifier");
        // The SMBIOS UUID is read only after a hardware hash exists; a failed or empty read leaves
        // the board hash null rather than failing the sign-in.
        var boardHash = hardwareHash is null ? null
            : SmbiosSystemUuid.Read() is { } uuid ? BoardHashOf(uuid)
            : null;
        // A missing board hash is logged only when the hardware hash is present, because the
        // earlier warning already covers the case where both are missing.
        if (hardwareHash is not null && boardHash is null)
            log.Write(LogLevel.Warning, "account", "Signing in without a board hash: this PC's firmware gives no usable system UUID");
        return new(computer.Name, hardwareHash, boardHash, computer.AppVersion, computer.Build.ToString(CultureInfo.InvariantCulture),
            computer.SystemVersion, "windows");
    }

    /// <summary>SHA-256 of the prefixed machine identifier: what is sent — and thereafter the directory's form of it — instead of the identifier itself.</summary>
    public static string HardwareHashOf(string identifier) => Digest(HashPrefix + identifier);

    /// <summary>
    /// Uses its own prefix, so the same string hashed as a machine identifier and as a board UUID
    /// yields two different digests.
    /// </summary>
    public static string BoardHashOf(string uuid) => Digest(BoardHashPrefix + uuid);

    /// <summary>The name a computer is called by, in the form the directory accepts: at most 200 characters once trimmed.</summary>
    /// <remarks>
    ///   The limit is on visible characters, not on the cuts having made one: a cut between two bytes of a character, or before a
    ///   combining character that then stands alone in its place, would travel as something the directory refuses to read — so
    ///   the cut falls on a text element's boundary. A name that is empty once cleaned up is no poorer a description than one that is
    ///   absent, and the directory's rules say it should be able to be believed too: it is given one.
    /// </remarks>
    public static string Label(string computerName) {
        // Control characters are dropped before trimming, so a name made of nothing but line
        // breaks or tabs ends up empty and gets the fallback.
        var visible = new string(computerName.Where(character => !char.IsControl(character)).ToArray()).Trim();
        var builder = new StringBuilder();
        var elements = StringInfo.GetTextElementEnumerator(visible);
        // The loop stops at the first text element that would cross 200 UTF-16 units, so a
        // surrogate pair or a base letter with its combining marks is either kept whole or dropped
        // whole.
        while (elements.MoveNext() && builder.Length + elements.GetTextElement().Length <= LongestName)
            builder.Append(elements.GetTextElement());
        // A second trim is needed because the cut may leave a trailing space that sat inside the
        // visible name.
        var label = builder.ToString().Trim();
        return label.Length == 0 ? FallbackName : label;
    }

    /// <summary>
    /// Lowercase hex of SHA-256 is always 64 characters, and the directory compares it as exactly
    /// this form.
    /// </summary>
    static string Digest(string text) => Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

    /// <summary>The stable anonymous identifier Windows generated when this PC was installed, or nothing when it cannot be read.</summary>
    static string? MachineGuid(ILog log) {
        try {
            // The 64-bit view is forced so that a 32-bit process reads the same MachineGuid as a
            // 64-bit one, instead of the redirected WOW6432Node copy.
            using var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A value that is missing, not a string, or only whitespace all count as no
            // identifier.
            return key?.GetValue("MachineGuid") is string guid && guid.Trim() is { Length: > 0 } value ? value : null;
        } catch (Exception failure) when (failure is SecurityException or UnauthorizedAccessException or IOException or PlatformNotSupportedException) {
            log.Write(LogLevel.Warning, "account", $"The machine identifier could not be read ({failure.GetType().Name})");
            return null;
        }
    }
}
