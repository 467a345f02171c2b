using System.Diagnostics.CodeAnalysis;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The canonical form of a Scaleway resource identifier: five dash-delimited groups of
/// lowercase hexadecimal. The same canonical set applies to projects, servers, images,
/// snapshots, IP addresses and volumes.
/// </summary>
public static class ScalewayIds
{
    /// <summary>The length of one identifier, dashes included.</summary>
    public const int Length = 36;

    /// <summary>Decides whether text is one identifier.</summary>
    /// <param name="text">The candidate.</param>
    /// <returns>True when the text is canonical.</returns>
    public static bool IsValid([NotNullWhen(true)] string? text)
    {
        // The length check comes before indexing, so every text[index] below is in range.
        if (text == null || text.Length != Length)
        {
            return false;
        }

        for (int index = 0; index < text.Length; index++)
        {
            // Dashes at 8, 13, 18 and 23 split the text into hex groups of 8-4-4-4-12.
            bool dash = index is 8 or 13 or 18 or 23;
            char character = text[index];
            if (dash ? character != '-' : !IsLowerHex(character))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uppercase hex is rejected and nothing is normalized, so "A" fails.
    /// </summary>
    private static bool IsLowerHex(char character) =>
        character is (>= '0' and <= '9') or (>= 'a' and <= 'f');
}
