using System.Collections.Generic;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Domain;

/// <summary>One page of the node's answer, with the cursor for the next.</summary>
public sealed record ScalewayPage<T>(IReadOnlyList<T> Items, string? NextCursor);
