using System;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// The rules an instance name has to meet before Scaleway will take it.
/// A name must start with a lowercase letter, contain only lowercase
/// letters, digits, and separators, never hold two separators in a row,
/// and not end with a separator; its length must be between 3 and 63
/// characters.
/// </summary>
public static class ScalewayNames
{
    /// <summary>The shortest name Scaleway accepts.</summary>
    public const int MinLength = 3;

    /// <summary>The longest name Scaleway accepts.</summary>
    public const int MaxLength = 63;

    /// <summary>The characters that may join two of a name's letters and numbers.</summary>
    private const string Separators = "-";

    /// <summary>Whether a name is one Scaleway will take.</summary>
    public static bool IsValid(string? name)
    {
        // A null name is refused before it is indexed. The minimum length keeps name[0] and
        // name[^1] in range.
        if (name is null || name.Length < MinLength || name.Length > MaxLength)
        {
            return false;
        }

        // These two checks mean a name can neither start nor end with a separator.
        if (!IsLetter(name[0]) || !IsAlphanumeric(name[^1]))
        {
            return false;
        }

        // The loop starts at 1 because the first character was checked above, and that also keeps
        // name[index - 1] in range.
        for (var index = 1; index < name.Length; index++)
        {
            var character = name[index];
            if (!IsAlphanumeric(character) && !IsSeparator(character))
            {
                return false;
            }

            // A doubled separator is refused, so "ab--c" fails while "ab-c" passes.
            if (IsSeparator(character) && IsSeparator(name[index - 1]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>Whether a character is a lowercase ASCII letter.</summary>
    private static bool IsLetter(char character) => character is >= 'a' and <= 'z';

    /// <summary>Whether a character is a lowercase ASCII letter or an ASCII digit.</summary>
    private static bool IsAlphanumeric(char character) => IsLetter(character) || character is >= '0' and <= '9';

    /// <summary>Whether a character joins two of a name's letters and numbers.</summary>
    private static bool IsSeparator(char character) => Separators.Contains(character, StringComparison.Ordinal);
}
