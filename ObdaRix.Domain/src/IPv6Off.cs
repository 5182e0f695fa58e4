namespace ObdaRix.Domain;

/// <summary>
/// Where IPv6 is to be switched off for the link.
/// </summary>
public abstract record IPv6Off
{
    /// <summary>
    /// Private constructor closes the hierarchy: only OnDisplay and OnAdapter can derive, so
    /// matches over IPv6Off stay exhaustive.
    /// </summary>
    private IPv6Off()
    {
    }

    /// <summary>Switch IPv6 off on the display's side.</summary>
    public sealed record OnDisplay : IPv6Off;

    /// <summary>Switch IPv6 off on the named adapter.</summary>
    public sealed record OnAdapter(string Adapter) : IPv6Off;
}
