/*
 * Reduces free text to a short string of allowed characters with single spaces, or null when
 * nothing is left.
 */
namespace ObdaRix.Domain;

using System;
using System.Text;

public static class ShareableText
{
    public const int Longest = 64;

    // Keeps letters, digits and a small punctuation set, collapses spaces,
    // caps the length.
    public static string? Clean( string? text )
    {
        if ( text is null )
            return null;

        var cleaned = new StringBuilder(text.Length);

        foreach ( var character in text )
        {
            var kept = char.IsAsciiLetterOrDigit(character) || " ,._()+/-".Contains(character) ? character : ' ';

            // A space is added only after a non-space, so leading spaces are dropped and runs
            // shrink to one; "  a!!b" becomes "a b".
            if ( kept is not ' ' || cleaned.Length > 0 && cleaned[^1] is not ' ' )
                cleaned.Append(kept);
        }

        // The cut at Longest can end on a space, so trimming comes after it.
        var shortened = cleaned.ToString(0, Math.Min(cleaned.Length, Longest)).TrimEnd();
        return shortened.Length > 0 ? shortened : null;
    }
}
