using ObdaRix.Domain;
using System.Text.Json;

namespace ObdaRix.Application;

/// <summary>
/// What is trusted, per display: the identity each display was pinned with, and whether it
/// may only connect encrypted. The pins are kept as one record in the secure store.
/// </summary>
internal sealed class TrustedDisplays
{
    public const string RecordName = "connection.pins";

    /// <summary>The synchronisation object for the record and its cache.</summary>
    private readonly object gate = new();

    /// <summary>
    /// Loaded lazily and only under gate; null until the first read.
    /// </summary>
    private Dictionary<string, Pin>? pins;

    /// <summary>
    /// Whether the record is there but cannot be read or decoded. Such a record is never
    /// written over, so any change to what is trusted is refused while it stands.
    /// </summary>
    private bool isUnreadable;

    private readonly ISecureStore store;
    private readonly ILog log;

    public TrustedDisplays(ISecureStore store, ILog log)
    {
        this.store = store;
        this.log = log;
    }

    /// <summary>Whether the stored record cannot be read or decoded.</summary>
    public bool IsUnreadable
    {
        get { lock (gate) { Pins(); return isUnreadable; } }
    }

    /// <summary>The identity a display was trusted with, if it is pinned.</summary>
    public ConnectionIdentity? Identity(InstallationId display)
    {
        lock (gate)
        {
            // A pin that only requires encryption has no identity and answers null.
            return Pins().TryGetValue(Key(display), out Pin? pin)
                && pin.Identity is { } identity
                ? ConnectionIdentity.FromBase64(identity)
                : null;
        }
    }

    /// <summary>Whether an encrypted connection is the only kind this display is trusted to make.</summary>
    public bool RequiresEncryption(InstallationId display)
    {
        lock (gate) { return Pins().TryGetValue(Key(display), out Pin? pin) && pin.RequiresEncryption; }
    }

    /// <summary>
    /// The requirement that applies to this dialling: the computer's encrypt-all option, or
    /// what this display's pin already requires.
    /// </summary>
    public bool EncryptsAll(InstallationId display, ISettingsStore settings) =>
        settings.Read(ComputerSettings.EncryptConnections) || RequiresEncryption(display);

    /// <summary>
    /// Records a display's identity if none is pinned yet; a pin that differs is never
    /// overwritten here.
    /// </summary>
    public void PinIfNew(InstallationId display, ConnectionIdentity identity)
    {
        lock (gate)
        {
            Pin pin = Pins().GetValueOrDefault(Key(display)) ?? new Pin(null, false);
            if (pin.Identity is null)
            {
                Write(display, pin with { Identity = identity.ToBase64() });
            }
        }
    }

    /// <summary>
    /// Marks a display as one whose connections are only ever encrypted, without disturbing a
    /// recorded identity.
    /// </summary>
    public void RequireEncryption(InstallationId display)
    {
        lock (gate)
        {
            Pin pin = Pins().GetValueOrDefault(Key(display)) ?? new Pin(null, false);
            if (!pin.RequiresEncryption)
            {
                Write(display, pin with { RequiresEncryption = true });
            }
        }
    }

    /// <summary>
    /// Removes a display's pin outright, recorded identity and requirement both.
    /// </summary>
    public bool Untrust(InstallationId display)
    {
        lock (gate)
        {
            Dictionary<string, Pin> updated = new(Pins());
            // Removing an absent pin changes nothing, so it reports success unless the record is
            // unreadable.
            return updated.Remove(Key(display)) ? Save(updated) : !isUnreadable;
        }
    }

    public void ForgetAll()
    {
        lock (gate)
        {
            // Deleting outright is the one way past an unreadable record, so the flag is cleared
            // here.
            store.Delete(RecordName);
            pins = [];
            isUnreadable = false;
        }
    }

    /// <summary>
    /// The record's bytes for the given pinned identities, none of them requiring encryption.
    /// </summary>
    public static byte[] Record(IEnumerable<(InstallationId Display, string Identity)> pinned) =>
        JsonSerializer.SerializeToUtf8Bytes(
            pinned.ToDictionary(pin => Key(pin.Display), pin => new Pin(pin.Identity, false)));

    private void Write(InstallationId display, Pin pin) =>
        Save(new Dictionary<string, Pin>(Pins()) { [Key(display)] = pin });

    /// <summary>Writes the record, or refuses over an unreadable one.</summary>
    private bool Save(Dictionary<string, Pin> updated)
    {
        if (isUnreadable)
        {
            log.Write(LogLevel.Warning, "trust", "The pins record is unreadable and is never written over; the change stays unpinned");
            return false;
        }

        if (!store.Write(RecordName, JsonSerializer.SerializeToUtf8Bytes(updated)))
        {
            log.Write(LogLevel.Error, "trust", "The secure store refused the pins; the change stays unpinned");
            return false;
        }

        // The cache is replaced only after the store accepts the write, so a refused write leaves
        // the cache matching the store.
        pins = updated;
        return true;
    }

    private Dictionary<string, Pin> Pins()
    {
        if (pins is not null)
        {
            return pins;
        }

        SecureRead stored = store.Read(RecordName);
        // An unreadable record yields an empty cache, yet Save still refuses, so the empty cache
        // never overwrites the stored bytes.
        if (stored.Status is SecureReadStatus.Unreadable)
        {
            log.Write(LogLevel.Error, "trust", "The secure store cannot read the pins record; it is left as it is");
            isUnreadable = true;
        }

        return pins = stored.Value is null ? [] : Decode(stored.Value);
    }

    /// <summary>The record's pins, or empty — marking the record unreadable — where it does not decode.</summary>
    private Dictionary<string, Pin> Decode(byte[] bytes)
    {
        try
        {
            // JSON that decodes to null is read as an empty record and is not marked unreadable.
            return JsonSerializer.Deserialize<Dictionary<string, Pin>>(bytes) ?? [];
        }
        catch (JsonException error)
        {
            log.Write(LogLevel.Error, "trust", "The pins record does not decode and is left as it is: " + error.Message);
            isUnreadable = true;
            return [];
        }
    }

    private static string Key(InstallationId display) => display.ToString();

    private sealed record Pin(string? Identity, bool RequiresEncryption);
}
