using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;

namespace Renrelia.Hostpanel.Plugins.Scaleway.Infrastructure.Configuration;

/// <summary>How large one request may get and how long it may take.</summary>
[SuppressMessage("Design", "CA1054:URI-like parameters should not be strings", Justification = "An argument list, not an address.")]
[SuppressMessage("Major Code Smell", "S2094:Remove this empty class", Justification = "DTO convention: Scaleway payload types stay empty marker records (AGENTS.md).")]
internal sealed record ScalewayLimits(TimeSpan Deadline, int MaxBodyBytes)
{
    /// <summary>Seconds before a request with no deadline of its own is abandoned.</summary>
    private const int DeadlineSeconds = 30;

    /// <summary>The largest request body the plugin sends. No request is near it; the cap bounds a bug or a bad input.</summary>
    private const int BodyBytes = 4 * 1024 * 1024;

    /// <summary>Gets the limits every client is built with.</summary>
    public static ScalewayLimits Default { get; } = new(TimeSpan.FromSeconds(DeadlineSeconds), BodyBytes);
}
