namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// What a signed entitlement snapshot must carry to be believed: the environment it was issued for, and
/// the public keys (P-256, base64 SubjectPublicKeyInfo, by key id) its ES256 signature may be made with.
/// </summary>
/// <remarks>
/// The keys are the vendor's backend's, embedded in a released build like the backend's address; they
/// are not in this source tree, so until they are filled in here no snapshot verifies and none is used.
/// </remarks>
public sealed record SnapshotTrust(string Environment, IReadOnlyDictionary<string, string> Keys)
{
    public static SnapshotTrust Production { get; } = new("production", new Dictionary<string, string>());

    public static SnapshotTrust Sandbox { get; } = new("sandbox", new Dictionary<string, string>());
}
