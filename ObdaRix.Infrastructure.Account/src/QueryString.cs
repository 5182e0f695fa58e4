namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Builds the query part of an address from name and value pairs, each escaped.
/// </summary>
internal static class QueryString
{
    public static string Of(params (string Name, string Value)[] pairs) =>
        string.Join('&', pairs.Select(pair => $"{Uri.EscapeDataString(pair.Name)}={Uri.EscapeDataString(pair.Value)}"));
}
