using System;
using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>
/// How far to read a paginated answer from the node. The cursor is the
/// page number itself, so it round-trips through a request the panel makes
/// and comes back unchanged, and comparing it is comparing a number rather
/// than reading something opaque the panel did not choose.
/// </summary>
public static class ScalewayPaging
{
    /// <summary>How many answers one of the node's pages holds.</summary>
    public const int PageSize = 100;

    /// <summary>The first page, which is what no cursor means.</summary>
    public const int FirstPage = 1;

    /// <summary>The most pages to follow one question through, so no cursor is followed forever.</summary>
    public const int MaxPages = 200;

    /// <summary>Whether a cursor is one this plugin could have produced.</summary>
    public static bool IsValidCursor(string? cursor)
        => cursor is not null && TryReadPage(cursor, out _);

    /// <summary>Reads the page a cursor names, which is the first page when there is none.</summary>
    public static bool TryReadPage(string? cursor, out int page)
    {
        // This default keeps the out value set when there is no cursor. After a false return, page
        // may hold 0 or an out-of-range number and must not be used.
        page = FirstPage;
        // A missing cursor means reading from the first page, so it counts as readable here even
        // though IsValidCursor refuses it.
        if (cursor is null)
        {
            return true;
        }

        // NumberStyles.None refuses signs, spaces and group separators. The round-trip comparison
        // also refuses leading zeros: "007" parses as 7, but Format gives "7", so the cursor is
        // refused. The page must also lie between 1 and 200.
        return int.TryParse(
                   cursor,
                   NumberStyles.None,
                   CultureInfo.InvariantCulture,
                   out page)
            && page >= FirstPage
            && page <= MaxPages
            && string.Equals(cursor, Format(page), StringComparison.Ordinal);
    }

    /// <summary>
    /// The cursor for the page after one that held this many answers, which
    /// is none when the page was not full or the limit is reached.
    /// </summary>
    public static string? NextCursor(int page, int itemsOnPage)
        => itemsOnPage >= PageSize && page < MaxPages ? Format(page + 1) : null;

    /// <summary>One page number, written the way a cursor is.</summary>
    private static string Format(int page) => page.ToString(CultureInfo.InvariantCulture);
}
